/*
 * Supplies a yield heat-map layer for the plot map. Each plot's yield becomes a fill colour from a
 * style maker bounded by the configured minimum and maximum yield, and a text label in display
 * units. Yield values come from a lazily built YieldProvider whose settings combine the stored
 * yield settings with whether the Weight trait is repetitive, which marks forage yield. Storage
 * events either rebuild the provider and invalidate the whole map, or invalidate single plots.
 * Dispose must run to detach the handlers, including the one on the static settings-changed event.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Media;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Spatial {
	public class YieldSpatialProvider: ViewModelBase, ISpatialProvider {
		private readonly ILoggerFactory _loggerFactory;
		private readonly IMapStorageAccess _storageAccess;
		private readonly ISettings _settings;
		private readonly IAsyncDispatcher _dispatcher;
		/// <summary>
		/// Set only by Load; until then it stays false, so settings built earlier carry no
		/// RepetitiveId and have IsForageYield false.
		/// </summary>
		private bool _weightIsRepetitive;
		private HeatMapSpatialStyleMaker StyleMaker {
			get;
			set;
		}
		private ISpatialLegendViewModel? _legend;
		private YieldSpatialSettingsViewModel _settingsViewModel;
		private YieldProvider? _yieldProvider;
		/// <summary>
		/// The setter calls RefreshLegend, so the constructor's first assignment is what gives
		/// StyleMaker a value before any plot is styled.
		/// </summary>
		private YieldSettings YieldSettings {
			get => _yieldSettings;
			set {
				_yieldSettings = value;
				RefreshLegend();
			}
		}
		/// <inheritdoc />
		public ISpatialLegendViewModel? Legend {
			get {
				// No legend is offered while the style maker is missing or its colour dictionary
				// is empty.
				if (StyleMaker?.ColorDictionary?.Count is null or 0)
					return null;
				// Built once per style maker, because RefreshLegend clears it. Metric units show
				// tonnes per hectare, English forage yield shows tons per acre, and other English
				// yield shows bushels per acre.
				if (_legend == null)
					SetProperty(ref _legend, new HeatMapLegendViewModel(_storageAccess.MapContext, StyleMaker,
						new DevicePropertyUnits(DevicePropertyFormatter.DisplayUnits == Units.Metric ? Unit.MetricTonsPerHectare : (YieldSettings.IsForageYield ? Unit.TonsPerAcre : Unit.BushelsPerAcre)), _dispatcher));
				return _legend;
			}
		}
		/// <inheritdoc />
		public ISpatialSettingsViewModel Settings
			=> _settingsViewModel ??= new YieldSpatialSettingsViewModel(_storageAccess, _settings, _dispatcher, _loggerFactory);
		/// <inheritdoc />
		public event EventHandler<SpatialPlotInvalidatedEventArgs>? PlotInvalidated;
		private YieldSettings _yieldSettings;

		public YieldSpatialProvider(IMapStorageAccess storageAccess, ISettings settings, IAsyncDispatcher dispatcher,
			ILoggerFactory loggerFactory) {
			_storageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
			_loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
			_storageAccess.SettingChanged += WhenSettingChanges;
			_storageAccess.PlotDeleted += WhenPlotIsDeleted;
			_storageAccess.PlotSaved += WhenPlotIsSaved;
			_storageAccess.TraitDataChanged += WhenTraitDataChanges;
			_storageAccess.MapInfoUpdated += WhenMapInfoChanges;
			_settingsViewModel = new YieldSpatialSettingsViewModel(storageAccess, settings, dispatcher, _loggerFactory);
			YieldSettings = YieldSpatialSettingsViewModel.GetYieldSettings(settings);
			// The event is static, so this subscription holds the instance until Dispose removes
			// it.
			YieldSpatialSettingsViewModel.YieldSettingsChanged += OnYieldSettingsChanged;
		}
		/// <inheritdoc />
		public async Task Load() {
			var weightTrait = await _storageAccess.CachedStorage.GetTrait(ReservedTraits.Weight);
			// A missing Weight trait counts as non-repetitive.
			_weightIsRepetitive = weightTrait != null && weightTrait.Repetitive;
			// A repetitive weight switches to forage yield and takes the repetition currently
			// shown in the settings view model.
			YieldSettings = YieldSpatialSettingsViewModel.GetYieldSettings(_settings) with {
				RepetitiveId = !_weightIsRepetitive ? null : _settingsViewModel.RepetitiveIds.DisplayValue,
				IsForageYield = _weightIsRepetitive
			};
		}
		/// <inheritdoc />
		public event EventHandler<SpatialMapInvalidatedEventArgs>? MapInvalidated;
		/// <inheritdoc />
		public void NotifyMapInvalidated()
			=> MapInvalidated?.Invoke(this, new SpatialMapInvalidatedEventArgs());
		/// <inheritdoc />
		public async ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey) {
			// Plots outside the active sub-map get their style before any yield lookup, so no
			// provider is built for them.
			if (GridSpatial.IsOutSideSubMap(plotKey, _storageAccess.MapContext.SubMapContext))
				return SpatialStyle.OutsideSubmap;
			// The provider is null at first and after OnYieldSettingsChanged. Settings are re-read
			// before it is built, so the provider and the style maker's bounds come from the same
			// values.
			if (_yieldProvider is null) {
				YieldSettings = YieldSpatialSettingsViewModel.GetYieldSettings(_settings) with {
					RepetitiveId = !_weightIsRepetitive ? null : _settingsViewModel.RepetitiveIds.DisplayValue,
					IsForageYield = _weightIsRepetitive
				};
				_yieldProvider = new YieldProvider(_storageAccess.Storage, DevicePropertyFormatter.DisplayUnits, YieldSettings);
			}
			var displayYield = await _yieldProvider.GetDisplayYield(plotKey);
			// A plot with no display yield is drawn white rather than given a heat-map colour.
			return displayYield is null ? new SpatialStyle(Brushes.White, Colors.White) : StyleMaker.GetSpatialStyle(displayYield.Value);
		}
		/// <inheritdoc />
		public async ValueTask<string?> GetPlotText(PlotKey plotKey) {
			if (_yieldProvider is null) {
				YieldSettings = YieldSpatialSettingsViewModel.GetYieldSettings(_settings) with {
					RepetitiveId = !_weightIsRepetitive ? null : _settingsViewModel.RepetitiveIds.DisplayValue,
					IsForageYield = _weightIsRepetitive
				};
				_yieldProvider = new YieldProvider(_storageAccess.Storage, DevicePropertyFormatter.DisplayUnits, YieldSettings);
			}
			// Labels use GetYield, while colours use GetDisplayYield.
			var plotYield = await _yieldProvider.GetYield(plotKey);
			// A missing yield gives an empty label rather than null.
			if (plotYield is null)
				return string.Empty;
			// Metric and English non-forage yields are rounded to whole numbers with group
			// separators, e.g. 1234.6 becomes "1,235" under an en-US culture. English forage yield
			// is treated as pounds per acre, converted to tons per acre and shown with up to three
			// decimals, e.g. 1.23456 becomes "1.235".
			return DevicePropertyFormatter.DisplayUnits == Units.Metric
				? Math.Round(plotYield.Value, 0).ToString("N0", CultureInfo.CurrentCulture) :
				YieldSettings.IsForageYield
					? UnitConverter.ConvertValue(plotYield.Value, Unit.PoundsPerAcre, Unit.TonsPerAcre).ToString("0.###", CultureInfo.CurrentCulture)
					: Math.Round(plotYield.Value, 0).ToString("N0", CultureInfo.CurrentCulture);
		}
		/// <inheritdoc />
		public Tuple<string?, string?> GetDisplayPlot(PlotKey plotKey) {
			return SpatialProvider.GetDisplayPlot(plotKey, _storageAccess.MapContext, _storageAccess.PlotDisplayConverter);
		}
		/// <inheritdoc />
		public void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots) {
			PlotInvalidated?.Invoke(this, new SpatialPlotInvalidatedEventArgs(invalidatedPlots));
		}
		/// <inheritdoc />
		protected override void Dispose(bool disposing) {
			// The base dispose runs first, then every handler attached in the constructor is
			// detached.
			base.Dispose(disposing);
			YieldSpatialSettingsViewModel.YieldSettingsChanged -= OnYieldSettingsChanged;
			_storageAccess.SettingChanged -= WhenSettingChanges;
			_storageAccess.PlotDeleted -= WhenPlotIsDeleted;
			_storageAccess.PlotSaved -= WhenPlotIsSaved;
			_storageAccess.TraitDataChanged -= WhenTraitDataChanges;
			_storageAccess.MapInfoUpdated -= WhenMapInfoChanges;
		}
		private void OnYieldSettingsChanged(object? sender, EventArgs e) {
			// Refresh yield provider.
			_yieldProvider = null;
			// Invalidate Map.
			NotifyMapInvalidated();
		}
		private void RefreshLegend() {
			// Any unit system other than English uses the metric bounds.
			StyleMaker = DevicePropertyFormatter.DisplayUnits == Units.English
				? new HeatMapSpatialStyleMaker(YieldSettings.EnglishMinimumYield, YieldSettings.EnglishMaximumYield)
				: new HeatMapSpatialStyleMaker(YieldSettings.MetricMinimumYield, YieldSettings.MetricMaximumYield);
			_legend = null;
			// Raising the change makes bindings re-read Legend, whose getter rebuilds the cleared
			// legend from the new style maker.
			OnPropertyChanged(nameof(Legend));
		}
		private void WhenMapInfoChanges(object? sender, MapInfoUpdatedEventArgs e) {
			YieldSettings = YieldSpatialSettingsViewModel.GetYieldSettings(_settings) with {
				RepetitiveId = !_weightIsRepetitive ? null : _settingsViewModel.RepetitiveIds.DisplayValue,
				IsForageYield = _weightIsRepetitive
			};
			// Unlike OnYieldSettingsChanged, this rebuilds the provider at once rather than on the
			// next plot request.
			_yieldProvider = new YieldProvider(_storageAccess.Storage, DevicePropertyFormatter.DisplayUnits, YieldSettings);
			NotifyMapInvalidated();
		}
		private void WhenPlotIsDeleted(object? sender, PlotDeletedEventArgs e) {
			// Only the cached yield for that plot is dropped; no redraw event is raised here.
			_yieldProvider?.Invalidate(e.PlotKey);
		}
		private void WhenPlotIsSaved(object? sender, PlotSavedEventArgs e) {
			_yieldProvider?.Invalidate(e.Plot.Key);
		}
		private void WhenSettingChanges(object? sender, SettingChangedEventArgs e) {
			// Only the standard yield and standard moisture settings trigger a rebuild; other
			// setting names are ignored.
			if (ReservedSettings.StandardYield.Equals(e.Name) || ReservedSettings.StandardMoisture.Equals(e.Name)) {
				YieldSettings = YieldSpatialSettingsViewModel.GetYieldSettings(_settings) with {
					RepetitiveId = !_weightIsRepetitive ? null : _settingsViewModel.RepetitiveIds.DisplayValue,
					IsForageYield = _weightIsRepetitive
				};
				_yieldProvider = new YieldProvider(_storageAccess.Storage, DevicePropertyFormatter.DisplayUnits, YieldSettings);
				NotifyMapInvalidated();
			}
		}
		private void WhenTraitDataChanges(object? sender, PlotDataChangedEventArgs<TraitDataKey> e) {
			// With no provider there is no cache to clear, and the next plot request builds a
			// fresh one.
			if (_yieldProvider is not null)
				if ("Moisture".Equals(e.DataKey.TraitName) || "Weight".Equals(e.DataKey.TraitName)) {
					_yieldProvider.Invalidate(e.DataKey.PlotKey);
					NotifyPlotsInvalidated(e.DataKey.PlotKey);
				}
		}
	}
}
