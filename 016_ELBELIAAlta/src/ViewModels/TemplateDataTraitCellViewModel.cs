/*
 * Backs one grid cell that shows a trait's value for a plot and whether that trait is selected.
 * Update reads the trait data for the plot from cached storage and builds the display string. The
 * format depends on whether the trait is reserved, on its data source and on its data type.
 * IsSelected comes from the template context. The handlers subscribed in the constructor keep the
 * cell in step: saves and data changes for this trait and plot rerun Update, palette changes drop
 * the cached icon, and selection or harvest-visibility changes recompute IsSelected. Dispose
 * removes every subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using DevicePropertyFormatter = ELBELIA.Devices.DeviceProperties.DevicePropertyFormatter;

namespace ELBELIA.Alta.ViewModels
{
    [Injectable(InjectAs.Transient)]
    public sealed partial class TemplateDataTraitCellViewModel : ScreenViewModel<TemplateDataTraitCellMessage>, IScreenChangeMessageDefaultProvider
    {
        private readonly IMapStorageAccess _mapStorageAccess;
        private readonly IPluginAccessor _pluginAccessor;
        private readonly ITemplateContext _templateContext;

        [ObservableProperty]
        private string _displayValue;
        /// <summary>
        /// Cached icon with no change notification of its own. It is set to null whenever the trait
        /// or the palette changes, so the next read of Icon builds a new one.
        /// </summary>
        private object _icon;
        [ObservableProperty]
        private bool _isSelected;
        [ObservableProperty]
        private PlotPosition _plot;
        /// <summary>
        /// Setting Trait also raises a change for Icon, so a view rebinds to the icon of the new
        /// trait.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Icon))]
        private Trait _trait;
        [ObservableProperty]
        private TraitData _traitData;

        public TemplateDataTraitCellViewModel(
            IMapStorageAccess mapStorageAccess,
            ITemplateContext templateContext,
            IPluginAccessor pluginAccessor)
        {
            _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
            _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
            _templateContext = templateContext ?? throw new ArgumentNullException(nameof(templateContext));

            // ColorPaletteChanged is reached through the type name, so it is a static event that
            // outlives this instance. Dispose must remove this handler along with the others.
            CustomTraitColorsSettingsViewModel.ColorPaletteChanged += OnColorPaletteChanged;
            _templateContext.SelectedTraitChanged += OnSelectedTraitChanged;
            _mapStorageAccess.TraitSaved += OnTraitSaved;
            _mapStorageAccess.TraitDataChanged += OnTraitDataChanged;
            _templateContext.ShowHarvestTraitChanged += OnShowHarvestTraitChanged;
        }

        /// <summary>
        /// Not cached: each read asks the template context again, and OnColorPaletteChanged raises
        /// its change notification.
        /// </summary>
        public Color Color => _templateContext.GetTraitColor(Trait);
        /// <summary>
        /// The icon is created on first read after Trait is set and kept until the trait or the
        /// palette changes. With no trait, the settings icon is shown.
        /// </summary>
        public object Icon => Trait is not null ? _icon ??= _templateContext.CreateIcon(Trait.Name) : ButtonIcons.SettingsSystem;

        public IScreenChangeMessage CreateScreenMessage()
        {
            return new TemplateDataTraitCellMessage();
        }

        public async Task Update(
            Trait trait,
            PlotPosition plot)
        {
            // Before storage is loaded or after disposal, the cell keeps whatever values it
            // already had.
            if (IsDisposed || _mapStorageAccess.IsLoaded is false)
            {
                return;
            }

            // This must run before Trait is assigned, because that assignment notifies Icon and
            // the next read must not return the old trait's icon.
            if (Equals(Trait, trait) is false)
            {
                _icon = null;
            }

            Trait = trait;
            Plot = plot;

            // This early exit leaves the display empty rather than showing the N/A text used
            // further down.
            if (Trait is null || Plot is null)
            {
                DisplayValue = string.Empty;
                IsSelected = false;
                return;
            }

            // Repetitive traits read today's entry and others read the single entry. Both combine
            // with the trait name and plot into the storage key.
            RepetitiveId repetitiveId = Trait.Repetitive ? RepetitiveId.Today : RepetitiveId.None;
            PlotKey plotKey = new(Plot);
            TraitDataKey key = new(Trait.Name, repetitiveId, plotKey);
            TraitData = await _mapStorageAccess.CachedStorage.GetPlotData(key);

            // Reserved traits are formatted by the extractor with no format argument. The weight,
            // moisture and test-weight cells take their selection from the context's show flags,
            // not from SelectedTrait.
            if (ReservedTraits.IsReservedTraitName(Trait.Name))
            {
                DisplayValue = await _mapStorageAccess.DataExtractor.GetTraitValue(key);

                if (Trait.Name.Equals(ReservedTraits.Weight))
                {
                    IsSelected = _templateContext.ShowWeight;
                }
                else if (Trait.Name.Equals(ReservedTraits.Moisture))
                {
                    IsSelected = _templateContext.ShowMoisture;
                }
                else if (Trait.Name.Equals(ReservedTraits.TestWeight))
                {
                    IsSelected = _templateContext.ShowTestWeight;
                }
                else if (TraitData?.Value is not null)
                {
                    IsSelected = true;

                    if (Trait.Name.Equals(ReservedTraits.HopperWeight) ||
                        Trait.Name.Equals(ReservedTraits.SubSampleWeight))
                    {
                        string unitsSuffix = DevicePropertyFormatter.ConvertToDisplayUnitsShort(GrainGageDataUnits.WeightDataSourceUnits);
                        DisplayValue += " " + unitsSuffix;
                    }
                }
            }
            else if (TraitData?.Value is not null)
            {
                IsSelected = true;

                // For monitor data sources, a device data source with the trait's name supplies
                // its own formatter and units. Without one, a numeric format is built from the
                // trait's precision: Precision 2 gives "N2", and 0 or less falls back to "N3".
                switch (Trait.DataSource)
                {
                    case TraitDataSource.MonitorX:
                    case TraitDataSource.MonitorZ:
                        IDeviceProperty? datasource = FindMatchingDatasource();
                        if (datasource?.Formatter is not null)
                        {
                            DisplayValue = await _mapStorageAccess.DataExtractor.GetTraitValue(key, datasource.Formatter)
                                                + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(datasource.DevicePropertyUnits);
                        }
                        else
                        {
                            string traitFormat = "N" + (Trait.Precision > 0 ? Trait.Precision : 3);
                            DisplayValue = await _mapStorageAccess.DataExtractor.GetTraitValue(key, format: traitFormat);
                        }
                        break;
                    default:
                        // Only numeric traits get an "N" format. Other data types pass an empty
                        // format to the extractor.
                        string traitPrecision = Trait.DataType is DataType.Numeric ? "N" + (Trait.Precision > 0 ? Trait.Precision : 3) : string.Empty;
                        DisplayValue = await _mapStorageAccess.DataExtractor.GetTraitValue(key, format: traitPrecision);
                        break;
                }
            }
            else
            {
                // No stored value: null here is replaced by the N/A text below.
                DisplayValue = null;
            }

            // Both null and empty results show the N/A resource string, so the cell never renders
            // blank once a trait and plot are set.
            if (string.IsNullOrEmpty(DisplayValue))
            {
                DisplayValue = Resource.DiagnosticPropertyViewModel_NotifyDisconnected_N_A;
            }

            // For non-reserved traits this overrides the true set above: the cell is selected only
            // if it holds the context's selected trait.
            if (ReservedTraits.IsReservedTraitName(Trait.Name) is false)
            {
                IsSelected = Trait.Equals(_templateContext.SelectedTrait);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches all five handlers so storage and context events no longer reach a disposed
            // cell.
            base.Dispose(disposing);

            CustomTraitColorsSettingsViewModel.ColorPaletteChanged -= OnColorPaletteChanged;
            _templateContext.SelectedTraitChanged -= OnSelectedTraitChanged;
            _mapStorageAccess.TraitSaved -= OnTraitSaved;
            _mapStorageAccess.TraitDataChanged -= OnTraitDataChanged;
            _templateContext.ShowHarvestTraitChanged -= OnShowHarvestTraitChanged;
        }

        /// <summary>
        /// Searches the data sources of every device attached to the active plot collector and
        /// returns the first whose name exactly equals the trait name, or null if none match.
        /// </summary>
        private IDeviceProperty? FindMatchingDatasource()
        {
            return _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.AttachedDevices
                .SelectMany(device => device.DataSources)
                .FirstOrDefault(dataSource => dataSource.Name == Trait.Name);
        }

        /// <summary>
        /// Clears the icon before notifying, so the Icon getter builds it again with the new
        /// palette.
        /// </summary>
        private void OnColorPaletteChanged(object sender, EventArgs e)
        {
            _icon = null;
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(Icon));
        }

        /// <summary>
        /// Reserved traits are skipped because their selection follows the show flags, not
        /// SelectedTrait.
        /// </summary>
        private void OnSelectedTraitChanged(object sender, EventArgs e)
        {
            if (Trait is null)
            {
                IsSelected = false;
                return;
            }

            if (ReservedTraits.IsReservedTraitName(Trait.Name) is false)
            {
                IsSelected = _templateContext.SelectedTrait == Trait;
            }
        }

        /// <summary>
        /// Only the weight, moisture and test-weight cells react to the flags. Other reserved
        /// traits keep their current IsSelected, and non-reserved cells recompute it from
        /// SelectedTrait.
        /// </summary>
        private void OnShowHarvestTraitChanged(object sender, EventArgs e)
        {
            if (Trait is not null && ReservedTraits.IsReservedTraitName(Trait.Name))
            {
                if (Trait.Name.Equals(ReservedTraits.Weight))
                {
                    IsSelected = _templateContext.ShowWeight;
                }
                else if (Trait.Name.Equals(ReservedTraits.Moisture))
                {
                    IsSelected = _templateContext.ShowMoisture;
                }
                else if (Trait.Name.Equals(ReservedTraits.TestWeight))
                {
                    IsSelected = _templateContext.ShowTestWeight;
                }
            }
            else
            {
                IsSelected = Trait is not null && Trait.Equals(_templateContext.SelectedTrait);
            }
        }

        /// <summary>
        /// Reacts only when the key's trait name, plot range and plot row all match this cell. It
        /// then reloads through the event's HandleAsync.
        /// </summary>
        private async void OnTraitDataChanged(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
        {
            if (Trait is null || Plot is null ||
                e.DataKey.TraitName.Equals(Trait.Name) is false ||
                Plot.Range.Equals(e.DataKey.PlotKey.PlotRange) is false ||
                Plot.Row.Equals(e.DataKey.PlotKey.PlotRow) is false)
            {
                return;
            }

            await e.HandleAsync(async () => await Update(Trait, Plot));
        }

        /// <summary>
        /// If the cell has no trait, Equals receives null and returns false, so the handler exits.
        /// </summary>
        private async void OnTraitSaved(object sender, TraitSavedEventArgs e)
        {
            if (e.Trait.Equals(Trait) is false)
            {
                return;
            }

            await e.HandleAsync(async () => await Update(Trait, Plot));
        }

        /// <summary>
        /// Toggles the cell. For weight, moisture and test weight the new state is written to the
        /// matching show flag. Other reserved traits change only this cell. For a non-reserved
        /// trait, selecting makes it the context's SelectedTrait and deselecting clears it.
        /// </summary>
        [RelayCommand]
        private void Select()
        {
            if (Trait is null)
            {
                return;
            }

            IsSelected = !IsSelected;

            if (ReservedTraits.IsReservedTraitName(Trait.Name))
            {
                if (Trait.Name.Equals(ReservedTraits.Weight))
                {
                    _templateContext.ShowWeight = IsSelected;
                }
                else if (Trait.Name.Equals(ReservedTraits.Moisture))
                {
                    _templateContext.ShowMoisture = IsSelected;
                }
                else if (Trait.Name.Equals(ReservedTraits.TestWeight))
                {
                    _templateContext.ShowTestWeight = IsSelected;
                }
            }
            else
            {
                if (IsSelected)
                {
                    _templateContext.SelectedTrait = Trait;
                }
                else if (_templateContext.SelectedTrait is not null)
                {
                    _templateContext.SelectedTrait = null;
                }
            }
        }
    }
}
