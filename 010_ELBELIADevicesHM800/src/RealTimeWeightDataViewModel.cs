/*
 * Drives a single real-time weight bar for the active HM800 device, coloured on the heat-map scale
 * saved for the weight trait and marked with the device's trip and minimum weight thresholds.
 * CreateDatasources detaches from any earlier device, re-subscribes navigator and setting events
 * once, clears the cached scale and queues a redraw. It then subscribes to the device's weight
 * source and collection-enable event. Hook turns real-time streaming on when it is not already
 * requested, and Unhook turns it off only if this instance turned it on. A weight event updates
 * the bar only when its value differs from the stored one by more than 0.1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    public class RealTimeWeightDataViewModel : RealTimeDataViewModel
    {
        private SortedDictionary<double, Color> _colors;
        /// <summary>
        /// The device subscribed by Hook, kept so Unhook detaches from that instance even if the
        /// active collector changes.
        /// </summary>
        private IHM800Device _hooked;
        private double? _min;
        private double? _max;
        private readonly INavigator _navigator;
        private readonly ILogger _logger;
        private readonly IPluginHost _pluginHost;
        private readonly IMapStorageAccess _storageAccess;
        private readonly RealTimeDatasource _weightDatasource;
        /// <summary>
        /// True only while this instance is the one that switched real-time streaming on; Unhook
        /// switches it off again only in that case.
        /// </summary>
        private bool _enabledRealTimeData;

        public RealTimeWeightDataViewModel(IPluginHost pluginHost, IMapStorageAccess storageAccess, INavigator navigator, ILogger logger)
        {
            _pluginHost = pluginHost;
            _storageAccess = storageAccess;
            _navigator = navigator;
            _logger = logger;

            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _storageAccess.SettingChanged += WhenSettingChanges;
            // Without an active IHM800Device the converter has no property and shows values as
            // they are.
            var leftWeightConverter = new DisplayConverter(HM800Device?.WeightDataSource);
            _weightDatasource = new RealTimeDatasource(leftWeightConverter);
        }

        private IHM800Device HM800Device => _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IHM800Device;
        
        protected double Min => _min ?? (_min = HeatMapSpatialSettingsViewModel.GetSavedMinimum(ReservedTraits.WeightTrait, _storageAccess.Storage)).Value;
        protected double Max => _max ?? (_max = HeatMapSpatialSettingsViewModel.GetSavedMaximum(ReservedTraits.WeightTrait, _storageAccess.Storage)).Value;

        /// <summary>
        /// Zero when no device is active or the device is not an IWeightTripDevice.
        /// </summary>
        protected double TripWeightThreshold => (HM800Device as IWeightTripDevice)?.TripWeightThreshold ?? 0;
        /// <summary>
        /// Always zero, so the max marker sits at 0 whenever it is shown.
        /// </summary>
        protected double FullBucketThreshold => 0;
        protected double MinWeightThreshold => HM800Device?.MinimumWeightThreshold ?? 0;
        protected SortedDictionary<double, Color> Colors => _colors ?? (_colors = HeatMapColorProvider.CreateColors(Min, Max, HeatMapColorProvider.DEFAULT_COLOR_RANGES));

        private void WhenCollectorPieceMoves(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            // With no current piece the bar keeps its previous position; otherwise the position is
            // set on the raising thread.
            if (e.Current == null)
            {
                return;
            }
            
            if (_weightDatasource != null)
            {
                var firstPosition = e.Current.Collectors.First();
                _weightDatasource.DisplayPlotPosition = firstPosition.ToDisplay(_storageAccess);
            }
        }

        private void WhenSettingChanges(object sender, SettingChangedEventArgs e)
        {
            // Only changes to the weight trait's maximum or minimum clear the caches and redraw.
            if (e.Name.Equals(HeatMapSpatialSettingsViewModel.GetMaximumKey(ReservedTraits.WeightTrait)) ||
                e.Name.Equals(HeatMapSpatialSettingsViewModel.GetMinimumKey(ReservedTraits.WeightTrait)))
            {
                _min = null;
                _max = null;
                _colors = null;
                UpdateView();
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            Unhook();

            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceMoves;
            _storageAccess.SettingChanged -= WhenSettingChanges;

            if (_enabledRealTimeData && HM800Device != null)
            {
                HM800Device.IsRealTimeDataRequested = false;
            }
        }

        protected override IList<RealTimeDatasource> CreateDatasources()
        {
            // Detaching first removes the handlers of a previously hooked device, and its
            // streaming request if this instance made it, before a new device is attached.
            Unhook();

            // Remove-then-add keeps exactly one subscription for each event.
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceMoves;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _storageAccess.SettingChanged -= WhenSettingChanges;
            _storageAccess.SettingChanged += WhenSettingChanges;
            // Cleared so the redraw below rereads the saved scale.
            _min = null;
            _max = null;
            _colors = null;
            
            UpdateView();

            var result = new List<RealTimeDatasource>();
            result.Add(_weightDatasource);

            // Without an active HM800 device Hook does nothing, and the bar receives no live
            // weights until CreateDatasources runs again.
            Hook();

            return result;
        }

        private void UpdateView()
        {
            // A missing or disabled device only logs a warning, and the bar keeps its previous
            // look.
            if (HM800Device == null || !HM800Device.IsEnabled)
            {
                _logger.Warn("Real time data view was not cleaned up and HM800 device was not available");
                return;
            }

            // Posted to the UI thread since weight events may arrive on another thread; Min, Max
            // and Colors are read there.
            Application.Current.BeginInvokeOnUI(() =>
            {
                if (_weightDatasource != null)
                {
                    _weightDatasource.BarColor = GetColor(_weightDatasource.Value);
                    _weightDatasource.TextBrush = HeatMapSpatialStyleMaker.GetTextBrush(_weightDatasource.Value, Min,
                        Max);
                    _weightDatasource.MinValue = Min;
                    _weightDatasource.MaxValue = Max;
                    _weightDatasource.MidMarkerValue = TripWeightThreshold;
                    _weightDatasource.MaxMarkerValue = FullBucketThreshold;
                    _weightDatasource.MinMarkerValue = MinWeightThreshold;
                    // The max marker is hidden in weight collection mode and shown in every other
                    // mode.
                    _weightDatasource.MaxMarkerVisibility =
                        HM800Device.CollectionMode == CollectionMode.Weight ? Visibility.Hidden : Visibility.Visible;
                    if (_navigator.CurrentCollectorPiece != null)
                    {
                        _weightDatasource.DisplayPlotPosition = _navigator.CurrentCollectorPiece.Collectors.First().ToDisplay(_storageAccess);
                    }
                }
            });
        }

        private Brush GetColor(double value)
        {
            return new SolidColorBrush(HeatMapColorProvider.GetColor(value, Min, Max, Colors, true, HeatMapColorProvider.DEFAULT_COLOR_RANGES));
        }
        
        private void Hook()
        {
            if (HM800Device != null)
            {
                // Normally null because CreateDatasources unhooks first; otherwise the old device
                // is detached before the new one is attached.
                if (_hooked != null)
                {
                    _logger.WarnFormatted("Already attached to {0}.  Unhooking and attaching to {1}", _hooked, HM800Device);
                    Unhook();
                }

                _hooked = HM800Device;
                _hooked.WeightDataSource.ValueReceived += WhenWeightDataReceived;
                _hooked.CollectionEnabledChanged += WhenCollectionEnableChanges;

                // If streaming was already requested elsewhere, the flag stays false, so Unhook
                // leaves that request in place.
                if (!_hooked.IsRealTimeDataRequested)
                {
                    _logger.Info("Turning on real time data streaming");
                    _enabledRealTimeData = true;
                    _hooked.IsRealTimeDataRequested = true;
                }
            }
        }

        private void WhenCollectionEnableChanges(object sender, CollectionEnabledChangedArgs e)
        {
            // Only enabling collection on an H2LegacyDevice is handled; disabling, and any other
            // device type, return without change.
            if (!e.NewValue)
            {
                return;
            }

            if (!(_hooked is H2LegacyDevice))
            {
                return;
            }

            var target = (H2LegacyDevice) _hooked;
            // The comparison follows the enum's order: a rate below FiveHz is raised to FiveHz,
            // while FiveHz or a higher rate is kept.
            if (target.DspModule.CollectionWeightStreamingRate < Modules.DspStreamingRate.FiveHz)
            {
                target.DspModule.CollectionWeightStreamingRate = Modules.DspStreamingRate.FiveHz;
            }

            // The analog weight poller then streams at the DSP collection rate, whether or not it
            // was just raised.
            target.AnalogModule.WeightPoller.StreamingRate = target.DspModule.CollectionWeightStreamingRate;
        }

        private void WhenWeightDataReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            if (_weightDatasource != null)
            {
                var value = Convert.ToDouble(e.Value);
                // Changes of 0.1 or less are dropped; with 5.0 stored, 5.08 is ignored, while 5.2
                // is stored and triggers a redraw.
                if (Math.Abs(value - _weightDatasource.Value) > 0.1)
                {
                    _weightDatasource.Value = value;
                    UpdateView();
                }
            }
        }

        private void Unhook()
        {
            if (_hooked != null)
            {
                
                _hooked.WeightDataSource.ValueReceived -= WhenWeightDataReceived;
                _hooked.CollectionEnabledChanged -= WhenCollectionEnableChanges;

                if (_enabledRealTimeData)
                {
                    // The flag is reset together with the request, so a later Hook can set both
                    // again.
                    _hooked.IsRealTimeDataRequested = false;
                    _enabledRealTimeData = false;
                    _logger.Info("Turned off real time data streaming");
                }

                _hooked = null;
            }
        }
    }
}
