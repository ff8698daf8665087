/*
 * Drives two real-time weight bars, one for the left and one for the right gauge of the active
 * DoubleGrainGage, and colours each on the heat-map scale saved for the weight trait.
 * CreateDatasources first detaches from any earlier device. It then re-subscribes the navigator
 * and setting events once, clears the cached scale, queues a redraw and subscribes to both gauges'
 * weight sources. A weight event stores its value only when it differs from the stored one by more
 * than 0.1, then queues a UI-thread redraw of that side. A change to the saved weight minimum or
 * maximum clears the cache and redraws both bars.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta.Navigation;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    public class RealTimeDoubleDataViewModel : RealTimeDataViewModel
    {
        private readonly DisplayConverter _displayConverter;

        private readonly RealTimeDatasource _leftDatasource;
        private readonly INavigator _navigator;
        private readonly IPluginHost _pluginHost;
        private readonly RealTimeDatasource _rightDatasource;
        private readonly IMapStorageAccess _storageAccess;
        /// <summary>
        /// Lazily built colour scale; it is cleared together with the cached minimum and maximum
        /// whenever the scale may have changed.
        /// </summary>
        private SortedDictionary<double, Color> _colors;
        /// <summary>
        /// The device whose gauge sources were subscribed, kept so Unhook detaches from that same
        /// instance even after the active plot collector changes; null when nothing is subscribed.
        /// </summary>
        private DoubleGrainGage _hooked;
        /// <summary>
        /// Cached saved maximum and minimum; null means they are read from storage again on the
        /// next Min or Max access.
        /// </summary>
        private double? _max;
        private double? _min;

        public RealTimeDoubleDataViewModel(IPluginHost pluginHost, IMapStorageAccess storageAccess, INavigator navigator)
        {
            _pluginHost = pluginHost;
            _storageAccess = storageAccess;
            _navigator = navigator;

            // CreateDatasources removes and re-adds these same handlers, so each stays attached
            // once.
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _storageAccess.SettingChanged += WhenSettingChanges;
            // The shared converter is built from the left unit only, so both bars format values
            // the same way; without an active DoubleGrainGage it has no property and shows values
            // as they are.
            _displayConverter = new DisplayConverter(((HMGrainGage) DoubleDevice?.LeftGrainGage)?.WeightDataSource);
            _leftDatasource = new RealTimeDatasource(_displayConverter);
            _rightDatasource = new RealTimeDatasource(_displayConverter);
        }

        /// <summary>
        /// Looked up on every access; null when the active plot collector is not a DoubleGrainGage.
        /// </summary>
        private DoubleGrainGage DoubleDevice => _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as DoubleGrainGage;

        /// <summary>
        /// The assignment inside the null-coalescing expression stores the saved minimum on first
        /// use, so later calls skip storage until _min is cleared.
        /// </summary>
        protected double Min => _min ?? (_min = HeatMapSpatialSettingsViewModel.GetSavedMinimum(ReservedTraits.WeightTrait, _storageAccess.Storage)).Value;

        protected double Max => _max ?? (_max = HeatMapSpatialSettingsViewModel.GetSavedMaximum(ReservedTraits.WeightTrait, _storageAccess.Storage)).Value;

        /// <summary>
        /// Built from the current Min and Max with the default colour ranges, so it must be cleared
        /// whenever either of them is cleared.
        /// </summary>
        protected SortedDictionary<double, Color> Colors => _colors ?? (_colors = HeatMapColorProvider.CreateColors(Min, Max, HeatMapColorProvider.DEFAULT_COLOR_RANGES));

        private void WhenSettingChanges(object sender, SettingChangedEventArgs e)
        {
            // Only the weight trait's maximum and minimum keys matter; any other setting leaves
            // the caches and bars untouched.
            if (e.Name.Equals(HeatMapSpatialSettingsViewModel.GetMaximumKey(ReservedTraits.WeightTrait)) ||
                e.Name.Equals(HeatMapSpatialSettingsViewModel.GetMinimumKey(ReservedTraits.WeightTrait)))
            {
                _min = null;
                _max = null;
                _colors = null;
                UpdateDatasources();
            }
        }

        private void UpdateDatasources()
        {
            UpdateLeft();
            UpdateRight();
        }

        private void UpdateRight()
        {
            // Posted to the UI thread because weight events may arrive on another thread; Min, Max
            // and Colors are read there, after any cache reset made before posting.
            Application.Current.BeginInvokeOnUI(() =>
            {
                if (_rightDatasource != null)
                {
                    _rightDatasource.BarColor = GetColor(_rightDatasource.Value);
                    _rightDatasource.TextBrush = HeatMapSpatialStyleMaker.GetTextBrush(_rightDatasource.Value, Min, Max);
                    _rightDatasource.MinValue = Min;
                    _rightDatasource.MaxValue = Max;

                    if (_navigator.CurrentCollectorPiece != null)
                    {
                        // The right bar follows the last collector of the current piece and the
                        // left bar the first; with a one-collector piece both show the same
                        // position.
                        _rightDatasource.DisplayPlotPosition = _navigator.CurrentCollectorPiece.Collectors.Last().ToDisplay(_storageAccess);
                    }
                }
            });
        }

        private void UpdateLeft()
        {
            Application.Current.BeginInvokeOnUI(() =>
            {
                if (_leftDatasource != null)
                {
                    _leftDatasource.BarColor = GetColor(_leftDatasource.Value);
                    _leftDatasource.TextBrush = HeatMapSpatialStyleMaker.GetTextBrush(_leftDatasource.Value, Min, Max);
                    _leftDatasource.MinValue = Min;
                    _leftDatasource.MaxValue = Max;

                    if (_navigator.CurrentCollectorPiece != null)
                    {
                        _leftDatasource.DisplayPlotPosition = _navigator.CurrentCollectorPiece.Collectors.First().ToDisplay(_storageAccess);
                    }
                }
            });
        }

        private void WhenCollectorPieceMoves(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            // With no current piece the bars keep their previous positions.
            if (e.Current == null)
            {
                return;
            }

            // Unlike UpdateLeft and UpdateRight, this sets positions directly on the thread that
            // raised the event.
            if (_leftDatasource != null)
            {
                var firstPosition = e.Current.Collectors.First();
                _leftDatasource.DisplayPlotPosition = firstPosition.ToDisplay(_storageAccess);
            }

            if (_rightDatasource != null)
            {
                var firstPosition = e.Current.Collectors.Last();
                _rightDatasource.DisplayPlotPosition = firstPosition.ToDisplay(_storageAccess);
            }
        }

        private Brush GetColor(double value)
        {
            // Returns a new brush on each call.
            return new SolidColorBrush(HeatMapColorProvider.GetColor(value, Min, Max, Colors, true, HeatMapColorProvider.DEFAULT_COLOR_RANGES));
        }

        protected override IList<RealTimeDatasource> CreateDatasources()
        {
            // Detaching first means a repeated call leaves no handlers on a previously active
            // device.
            Unhook();

            // Removing before adding keeps exactly one subscription, whether or not the
            // constructor's subscriptions are still attached.
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceMoves;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _storageAccess.SettingChanged -= WhenSettingChanges;
            _storageAccess.SettingChanged += WhenSettingChanges;
            // Clearing the caches makes the redraw below reread the saved scale.
            _min = null;
            _max = null;
            _colors = null;

            UpdateDatasources();

            // Always the same two instances, left first and right second.
            var result = new List<RealTimeDatasource>();
            result.Add(_leftDatasource);
            result.Add(_rightDatasource);

            // If no DoubleGrainGage is active, Hook does nothing and the bars get no live values
            // until CreateDatasources runs again.
            Hook();

            return result;
        }

        private void Hook()
        {
            // Both gauges must be HMGrainGage instances, or the casts below throw.
            if (DoubleDevice != null)
            {
                _hooked = DoubleDevice;
                ((HMGrainGage) DoubleDevice.LeftGrainGage).WeightDataSource.ValueReceived += WhenLeftWeightDataReceived;
                ((HMGrainGage) DoubleDevice.RightGrainGage).WeightDataSource.ValueReceived += WhenRightWeightDataReceived;
            }
        }

        private void Unhook()
        {
            // Uses the stored device rather than DoubleDevice, which may by now be a different
            // collector or null.
            if (_hooked != null)
            {
                ((HMGrainGage) _hooked.LeftGrainGage).WeightDataSource.ValueReceived -= WhenLeftWeightDataReceived;
                ((HMGrainGage) _hooked.RightGrainGage).WeightDataSource.ValueReceived -= WhenRightWeightDataReceived;
                _hooked = null;
            }
        }

        private void WhenRightWeightDataReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            if (_rightDatasource != null)
            {
                var value = Convert.ToDouble(e.Value);
                // Changes of 0.1 or less are dropped; with 10.0 stored, 10.05 is ignored and 10.15
                // is stored and redrawn, and small steps are always measured against the stored
                // value, so they add up until one exceeds 0.1.
                if (Math.Abs(value - _rightDatasource.Value) > 0.1)
                {
                    _rightDatasource.Value = value;
                    UpdateRight();
                }
            }
        }

        private void WhenLeftWeightDataReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            if (_leftDatasource != null)
            {
                var value = Convert.ToDouble(e.Value);
                // Same 0.1 filter as the right side, measured against the left bar's stored value.
                if (Math.Abs(value - _leftDatasource.Value) > 0.1)
                {
                    _leftDatasource.Value = value;
                    UpdateLeft();
                }
            }
        }

        public override void Cleanup()
        {
            // The gauge, navigator and setting subscriptions are removed afterwards, so none of
            // them call into this instance any more.
            base.Cleanup();

            Unhook();

            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceMoves;
            _storageAccess.SettingChanged -= WhenSettingChanges;
            
        }
    }
}
