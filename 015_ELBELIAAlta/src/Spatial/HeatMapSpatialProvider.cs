/*
 * Supplies heat map colors and text for each plot of a map for one trait. Plot values come from
 * cached map storage, keyed by trait name, by repetition date when the trait repeats, and by plot.
 * They are colored by a style maker built from the settings' minimum and maximum. A settings
 * change rebuilds the style maker, drops the cached legend and invalidates the whole map, while a
 * data change for this trait invalidates only the affected plot. Cleanup detaches both event
 * handlers and cleans up the settings.
 */
using System;
using System.Globalization;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Spatial
{
    public class HeatMapSpatialProvider : SpatialProvider
    {
        private readonly HeatMapSpatialSettingsViewModel _settings;
        private readonly Trait _trait;

        private SpatialLegendViewModel _legend;
        private HeatMapSpatialStyleMaker _styleMaker;

        public HeatMapSpatialProvider(IMapStorageAccess storageAccess, Trait trait)
            : base(storageAccess)
        {
            // A trait is required because every lookup, key and default below is derived from it.
            if (trait == null)
            {
                throw new ArgumentNullException("trait");
            }

            _trait = trait;
            _settings = new HeatMapSpatialSettingsViewModel(StorageAccess, trait);
            _settings.SettingsChanged += WhenSettingsChange;

            // Built before the data subscription, so GetPlotStyle has a style maker by the time
            // any change can arrive; a failure here propagates out of the constructor.
            UpdateStyleMaker();

            StorageAccess.TraitDataChanged += WhenTraitDataChanges;
        }

        /// <summary>
        /// The program's form: the settings load in the constructor, so <see cref="Load"/> has no
        /// more to do; the symbols are built on the application's UI dispatcher.
        /// </summary>
        public HeatMapSpatialProvider(IMapStorageAccess storageAccess, Trait trait, DorneBex.Mvvm.IAsyncDispatcher dispatcher, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : this(storageAccess, trait)
        {
        }

        public System.Threading.Tasks.Task Load() => System.Threading.Tasks.Task.CompletedTask;

        private void WhenTraitDataChanges(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {
            // Changes to other traits are ignored, and a matching change redraws only the one plot
            // it names.
            if (e.DataKey.TraitName.Equals(_trait.Name))
                NotifyPlotsInvalidated(new[] {e.DataKey.PlotKey});
        }

        public override SpatialLegendViewModel Legend
        {
            get
            {
                // Built lazily and cached. Passing the trait lets integer traits get whole-number
                // labels, and WhenSettingsChange clears the cache.
                return _legend ??
                       (_legend =
                        new HeatMapLegendViewModel(StorageAccess.MapContext, _styleMaker, _settings.Units, _trait));
            }
        }

        public override SpatialStyle GetPlotStyle(PlotKey plotKey)
        {
            // Plots outside the active submap get a fixed style without any storage lookup.
            if (GridSpatial.IsOutSideSubMap(plotKey, StorageAccess.MapContext.SubmapContext))
                return SpatialStyle.OutsideSubmap;

            DateTime? repId = null;
            if (_trait.Repetitive)
            {
                // Repetitive traits store one value per date, and the date selected in the
                // settings decides which value is shown.
                repId = (DateTime) _settings.RepetitiveIds.DisplayValue;
            }

            var value = StorageAccess.CachedStorage.AsMapStorage().GetTraitData(new TraitDataKey(_trait.Name, repId, plotKey));

            // A plot with no stored value keeps the default style; otherwise its value is parsed
            // with the current culture and mapped to a color bucket.
            return value == null
                       ? SpatialStyle.Default
                       : _styleMaker.GetSpatialStyle(Convert.ToDouble(value.Value, CultureInfo.CurrentCulture));
        }

        public override string GetPlotText(PlotKey plotKey)
        {
            DateTime? repId = null;
            if (_trait.Repetitive)
            {
                repId = (DateTime) _settings.RepetitiveIds.DisplayValue;
            }

            var value = StorageAccess.CachedStorage.AsMapStorage().GetTraitData(new TraitDataKey(_trait.Name, repId, plotKey));

            // Text uses the same formatter and units as the settings, so plot labels match the
            // setting values; a missing value yields empty text.
            return value == null
                       ? string.Empty
                       : DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(_settings.Formatter,
                           _settings.Units,
                           value.Value);
        }

        public override SpatialSettingsViewModel Settings
        {
            get { return _settings; }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            StorageAccess.TraitDataChanged -= WhenTraitDataChanges;
            _settings.SettingsChanged -= WhenSettingsChange;
            _settings.Cleanup();
        }

        private void WhenSettingsChange(object sender, EventArgs e)
        {
            // Cleared first, so the Legend read triggered by the property change below builds from
            // the new style maker.
            _legend = null;

            UpdateStyleMaker();
            NotifyMapInvalidated(new SpatialMapInvalidatedEventArgs());
            RaisePropertyChanged(() => Legend);
        }

        private void UpdateStyleMaker()
        {
            try
            {
                // On failure the previous style maker is kept; the exception is rethrown only when
                // none exists yet, as during construction.
                _styleMaker = new HeatMapSpatialStyleMaker(Convert.ToDouble(_settings.Minimum.Value),
                    Convert.ToDouble(_settings.Maximum.Value));
            }
            catch (InvalidCastException)
            {
                if (_styleMaker == null)
                    throw;
            }
        }
    }
}
