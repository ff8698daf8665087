/*
 * Feeds one real-time bar, the weight reading of the active H2 grain gage, into the base view
 * model's datasource list. CreateDatasources subscribes again to navigation and setting events,
 * clears the cached heat-map range and colors, refreshes the bar and hooks the gage's weight
 * property; Cleanup undoes the hooks. Incoming weights, range setting changes and collector moves
 * update the bar's value, color, markers and plot position. Styling is applied on the UI thread.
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
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.Plugin.H2.ViewModels
{
    public class RealTimeWeightDataViewModel : RealTimeDataViewModel
    {
        private readonly ILogger _logger;
        private readonly INavigator _navigator;
        private readonly IPluginHost _pluginHost;
        private readonly IMapStorageAccess _storageAccess;
        private readonly RealTimeDatasource _weightDatasource;
        /// <summary>
        /// _min, _max and _colors are lazy caches; setting them to null makes the next read reload
        /// the saved range and rebuild the color table.
        /// </summary>
        private SortedDictionary<double, Color> _colors;
        /// <summary>
        /// The gage whose weight event is subscribed, kept so Unhook detaches from that same
        /// instance even if the active collector changes.
        /// </summary>
        private IH2GrainGage _hooked;
        private double? _min;
        private double? _max;

        public RealTimeWeightDataViewModel(IPluginHost pluginHost, IMapStorageAccess storageAccess, INavigator navigator, ILogger logger)
        {
            _pluginHost = pluginHost;
            _storageAccess = storageAccess;
            _navigator = navigator;
            _logger = logger;

            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _storageAccess.SettingChanged += WhenSettingChanges;
            var converter = new DisplayConverter(H2?.WeightDataSource);
            _weightDatasource = new RealTimeDatasource(converter);
        }

        /// <summary>
        /// Evaluated on each access, so it follows the collector the host currently has active, and
        /// it is null for non-H2 collectors.
        /// </summary>
        private IH2GrainGage H2 => _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IH2GrainGage;

        /// <summary>
        /// Loaded once from storage for the weight trait and cached until a range setting changes
        /// or CreateDatasources runs.
        /// </summary>
        protected double Min => _min
            ?? (_min = HeatMapSpatialSettingsViewModel.GetSavedMinimum(ReservedTraits.WeightTrait, _storageAccess.Storage)).Value;

        protected double Max => _max
            ?? (_max = HeatMapSpatialSettingsViewModel.GetSavedMaximum(ReservedTraits.WeightTrait, _storageAccess.Storage)).Value;

        protected double TripWeightThreshold
        {
            get
            {
                var h2 = H2;
                // && binds tighter than ||, so 0 is returned unless the gage is ASD or is SI in
                // Auto mode; an SI gage in Manual mode, for example, gets 0.
                if (h2 == null || ((h2.GrainGageType != GrainGageType.SI) || (h2.CollectionMode != CollectionMode.Auto)) &&
                    h2.GrainGageType != GrainGageType.ASD)
                    return 0;
                return h2.TripWeightThreshold;
            }
        }

        protected double FullBucketThreshold
        {
            get
            {
                var h2 = H2;
                return h2?.Commands.WeightSensor.FullBucketWeight.Value ?? 0;
            }
        }

        protected double MinWeightThreshold => H2?.MinimumWeightThreshold ?? 0;

        protected SortedDictionary<double, Color> Colors => _colors ?? (_colors = HeatMapColorProvider.CreateColors(Min, Max, HeatMapColorProvider.DEFAULT_COLOR_RANGES));

        private void WhenCollectorPieceMoves(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            // A null piece keeps the previous plot position on the bar; otherwise only its first
            // collector is shown.
            if (e.Current == null)
                return;
            var plotPosition = e.Current.Collectors.First();
            _weightDatasource.DisplayPlotPosition = plotPosition.ToDisplay(_storageAccess);
        }

        private void WhenSettingChanges(object sender, SettingChangedEventArgs e)
        {
            // Only changes to the weight trait's minimum or maximum key invalidate the range;
            // other settings are ignored.
            if(e.Name.Equals(HeatMapSpatialSettingsViewModel.GetMaximumKey(ReservedTraits.WeightTrait))
                || e.Name.Equals(HeatMapSpatialSettingsViewModel.GetMinimumKey(ReservedTraits.WeightTrait)))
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
        }

        protected override IList<RealTimeDatasource> CreateDatasources()
        {
            // Each handler is removed before it is added, so repeated calls, including calls after
            // Cleanup, do not stack duplicate subscriptions.
            Unhook();
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceMoves;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _storageAccess.SettingChanged -= WhenSettingChanges;
            _storageAccess.SettingChanged += WhenSettingChanges;
            _min = null;
            _max = null;
            _colors = null;
            UpdateView();

            var result = new List<RealTimeDatasource>();
            result.Add(_weightDatasource);
            Hook();
            return result;
        }

        private void UpdateView()
        {
            // Without an enabled H2 gage there is nothing to style, so the update is skipped and a
            // warning logged.
            if (H2 == null || !H2.IsEnabled)
            {
                _logger.Warn("Real time data view was not cleaned up and HM800 device was not available");
                return;
            }
            // ref: http://stackoverflow.com/questions/6955091/how-to-solve-an-application-that-has-multiple-dispatchers-error-when-varying-th
            Application.Current.BeginInvokeOnUI(() =>
            {
                // Runs later on the UI thread, so Min, Max and H2 are read when the callback
                // executes, not when UpdateView was called.
                _weightDatasource.BarColor = GetColor(_weightDatasource.Value);
                _weightDatasource.TextBrush = HeatMapSpatialStyleMaker.GetTextBrush(
                    _weightDatasource.Value, Min, Max);
                _weightDatasource.MinValue = Min;
                _weightDatasource.MaxValue = Max;
                _weightDatasource.MidMarkerValue = TripWeightThreshold;
                _weightDatasource.MaxMarkerValue = FullBucketThreshold;
                _weightDatasource.MinMarkerValue = MinWeightThreshold;
                // Manual collection hides the full-bucket marker; every other mode shows it.
                _weightDatasource.MaxMarkerVisibility = H2.CollectionMode ==
                                                        CollectionMode.Manual
                    ? Visibility.Hidden
                    : Visibility.Visible;

                if (_navigator.CurrentCollectorPiece != null)
                {
                    var plotPosition = _navigator.CurrentCollectorPiece.Collectors.First();
                    _weightDatasource.DisplayPlotPosition = plotPosition.ToDisplay(_storageAccess);
                }
            });
        }

        /// <summary>
        /// Builds a new brush on each update by looking the value up against the current range and
        /// cached color table.
        /// </summary>
        private Brush GetColor(double value)
            => new SolidColorBrush(
                    HeatMapColorProvider.GetColor(value, Min, Max, Colors, true, HeatMapColorProvider.DEFAULT_COLOR_RANGES));

        private void Hook()
        {
            if (H2 == null)
                return;
            // Hooking twice would leave the older gage subscribed, so an existing hook is dropped
            // first and a warning logged.
            if (_hooked != null)
            {
                _logger.WarnFormatted("Already attached to {0}.  Unhooking and attaching to {1}", _hooked, H2);
                Unhook();
            }

            _hooked = H2;
            _hooked.DiagnosticModule.Weight.ValueReceived += WhenWeightDataReceived;
        }

        private void WhenWeightDataReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            var weight = Convert.ToDouble(e.Value);
            // Changes of 0.1 or less are ignored: a reading of 10.05 after 10.0 neither updates
            // the value nor redraws the bar.
            if (Math.Abs(weight - _weightDatasource.Value) > .1)
            {
                _weightDatasource.Value = weight;
                UpdateView();
            }
        }

        private void Unhook()
        {
            if (_hooked == null)
                return;

            _hooked.DiagnosticModule.Weight.ValueReceived -= WhenWeightDataReceived;
            // Clearing the field lets Unhook run again harmlessly and lets Hook attach anew.
            _hooked = null;
        }
    }
}
