/*
 * Plots weight, moisture and test weight per plot, combining recently stored plots with live
 * saves. When the screen appears, it passes the lifecycle calls on to an identifier selector. In
 * sequential navigation order it also builds the statistics panel. It then sets the twin-layout
 * widths from the active plot collector's observer count, builds the dataset list from the
 * template and backfills it from storage. Later saves arrive through PlotDataSaved and add points,
 * a template change rebuilds the list, and a harvest-trait visibility change shows or hides
 * datasets. Datasets are always found by name in GraphDatasets, so that list must be built before
 * any points can land, and the graph type and zoom are kept in application settings.
 */
using System.ComponentModel;
using System.Windows;
using com.quinncurtis.chart2dwpf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Graphing;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using HMColorPalette = ELBELIA.Alta.MelbevoMaterialTheme;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class GraphContainerViewModel : StorageWatchingScreenViewModel<GraphContainerMessage>, IScreenChangeMessageDefaultProvider
{
    private readonly IAsyncDispatcher _dispatcher;
    private readonly ILoggerFactory _loggerFactory;
    private readonly INavigator _navigator;
    private readonly IPlotDataPersistenceNotifier _persistenceNotifier;
    private readonly IPluginAccessor _pluginAccessor;
    private readonly ITemplateContext _templateContext;
    private readonly ISettings _settings;

    [ObservableProperty]
    private IReadOnlyList<GraphDataset> _graphDatasets;
    
    [ObservableProperty]
    private GridLength _graphInfoPanelWidth;
    
    [ObservableProperty]
    private GraphTypes _graphType;

    /// <summary>
    /// Set to true only when SetupTraitsList creates a new Moisture dataset; it gates moisture
    /// points in both the backfill and the live save handler.
    /// </summary>
    [ObservableProperty]
    private bool _moistureEnabled;
    
    [ObservableProperty]
    private string _rangeRow;
    
    [ObservableProperty]
    private string _rangeRow2;
    
    [ObservableProperty]
    private MapStatisticsViewModel _statisticsViewModel;
    
    [ObservableProperty]
    private bool _testWeightEnabled;

    /// <summary>
    /// Set only when SetupTraitsList creates a new Weight dataset, from that trait's Repetitive
    /// flag; AddPreviousGraphData reads it to take today's repetitive readings instead of the
    /// stored grain gage values.
    /// </summary>
    private bool _weightIsRepetitive;

    /// <summary>
    /// Starts from the saved setting, and the change hooks at the end of the class write each new
    /// value back.
    /// </summary>
    [ObservableProperty]
    private double _zoomValue = Properties.Settings.Default.GraphZoomValue;

    public GraphContainerViewModel(IPluginAccessor pluginAccessor,
                                   IAsyncDispatcher dispatcher,
                                   IMapStorageAccess mapStorageAccess,
                                   IPlotDataPersistenceNotifier persistenceNotifier,
                                   INavigator navigator,
                                   IIdentifierContext identifierContext,
                                   ITemplateContext templateContext,
                                   IViewModelLocator viewModelLocator,
                                   IViewFactory viewFactory,
                                   ISettings settings,
                                   ILoggerFactory loggerFactory) : base(mapStorageAccess, loggerFactory)
    {
        // These four are only checked here and handed to the child view models or the base class,
        // not stored in fields.
        ArgumentNullException.ThrowIfNull(identifierContext);
        ArgumentNullException.ThrowIfNull(viewModelLocator);
        ArgumentNullException.ThrowIfNull(viewFactory);
        ArgumentNullException.ThrowIfNull(mapStorageAccess);
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _persistenceNotifier = persistenceNotifier ?? throw new ArgumentNullException(nameof(persistenceNotifier));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _templateContext = templateContext ?? throw new ArgumentNullException(nameof(templateContext));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _loggerFactory = loggerFactory;
        TemplateViewModel = new TemplateDataFormViewModel(navigator, templateContext, viewModelLocator, viewFactory,
                                                          _loggerFactory.CreateLogger<TemplateDataFormViewModel>());
        TemplateEditor = _templateContext;
        // Removed again in Dispose, so the template context does not keep this view model
        // reachable through the handler.
        TemplateEditor.ShowHarvestTraitChanged += OnShowHarvestTraitChanged;

        IdentifierSelector = new IdentifierSelectionViewModel(identifierContext,
                                                              StorageAccess,
                                                              _navigator,
                                                              _loggerFactory);

        // Only a stored value equal to "Range" changes the graph type; an empty, whitespace or any
        // other stored string leaves GraphType as it is.
        if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.GraphType))
        {
            if (Properties.Settings.Default.GraphType == GraphTypes.Range.ToString())
            {
                GraphType = GraphTypes.Range;
            }
        }
    }

    public IdentifierSelectionViewModel IdentifierSelector { get; }
    public bool IsTwin { get; private set; }

    /// <summary>
    /// The editable settings which determine display on main view.
    /// </summary>
    public TemplateDataFormViewModel TemplateViewModel { get; }

    public GridLength TwinColumnWidth { get; private set; }

    protected ITemplateContext TemplateEditor { get; }

    /// <summary>
    /// Supplies the default message when navigation switches to this screen without one; the
    /// message carries no data.
    /// </summary>
    public IScreenChangeMessage CreateScreenMessage()
    {
        return new GraphContainerMessage();
    }

    /// <summary>
    /// Updates top level UI components when harvest trait visibility has changed.
    /// </summary>
    private void OnShowHarvestTraitChanged(object sender, EventArgs e)
    {
        // Routes the visibility update through the dispatcher, so the dataset Visibility
        // properties are changed on the dispatcher's thread whichever thread raised the event.
        _dispatcher.Invoke(UpdateDatasetVisibility);
    }

    [RelayCommand]
    private void ToggleGraphType()
    {
        // Average becomes Range and every other value becomes Average; the name is saved so the
        // constructor can restore Range on the next start.
        GraphType = GraphType is GraphTypes.Average ? GraphTypes.Range : GraphTypes.Average;
        Properties.Settings.Default.GraphType = GraphType.ToString();
    }

    /// <summary>
    /// Each dataset that is absent from GraphDatasets is skipped; the others follow the template's
    /// Show flags, with Collapsed rather than Hidden so they take no space.
    /// </summary>
    private void UpdateDatasetVisibility()
    {
        GraphDataset weightDataset = GetWeightDataset();
        if (weightDataset is not null)
        {
            weightDataset.Visibility = TemplateEditor.ShowWeight ? Visibility.Visible : Visibility.Collapsed;
        }

        GraphDataset moistureDataset = GetMoistureDataset();
        if (moistureDataset is not null)
        {
            moistureDataset.Visibility = TemplateEditor.ShowMoisture ? Visibility.Visible : Visibility.Collapsed;
        }

        GraphDataset testWeightDataset = GetTestWeightDataset();
        if (testWeightDataset is not null)
        {
            testWeightDataset.Visibility = TemplateEditor.ShowTestWeight ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void SetTwinSettings(bool inTwinMode)
    {
        IsTwin = inTwinMode;
        // Twin mode gives the twin column one star share and widens the info panel to 0.4 star;
        // single mode collapses the twin column to zero pixels and narrows the panel to 0.25 star.
        if (inTwinMode)
        {
            TwinColumnWidth = new GridLength(1, GridUnitType.Star);
            GraphInfoPanelWidth = new GridLength(0.4, GridUnitType.Star);
        }
        else
        {
            TwinColumnWidth = new GridLength(0);
            GraphInfoPanelWidth = new GridLength(0.25, GridUnitType.Star);
        }
    }

    /// <summary>
    /// Builds the list always in the order Weight, Moisture, TestWeight, including a trait only
    /// when a data-source key has that name. An existing dataset with the same name is reused, so
    /// points already plotted survive a rebuild. Chart objects are created through the dispatcher.
    /// </summary>
    private void SetupTraitsList()
    {
        Template template = _templateContext.Template;

        List<GraphDataset> datasets = [];
        if (template.DataSourcesAndDependencies.Keys.Any(trait => trait.Name == "Weight"))
        {
            GraphDataset weightDataset = GetWeightDataset();
            if (weightDataset is not null)
            {
                datasets.Add(weightDataset);
            }
            else
            {
                ChartAttribute attribute = _dispatcher.Invoke(() => new ChartAttribute(HMColorPalette.WeightBrush.Color, 3));

                // First throws InvalidOperationException if AllTraits lacks a trait named Weight,
                // even though a data-source key had that name.
                _weightIsRepetitive = template.AllTraits.First(trait => trait.Name == "Weight").Repetitive;
                datasets.Add(_dispatcher.Invoke(() => new GraphDataset("Weight",
                                                                   [],
                                                                   [],
                                                                   attribute,
                                                                   _loggerFactory.CreateLogger<GraphDataset>())));
            }
        }

        if (template.DataSourcesAndDependencies.Keys.Any(trait => trait.Name == "Moisture"))
        {
            GraphDataset moistureDataset = GetMoistureDataset();
            if (moistureDataset is not null)
            {
                datasets.Add(moistureDataset);
            }
            else
            {
                ChartAttribute attribute = _dispatcher.Invoke(() => new ChartAttribute(HMColorPalette.MoistureBrush.Color, 3));

                MoistureEnabled = true;
                datasets.Add(_dispatcher.Invoke(() => new GraphDataset("Moisture",
                                                                   [],
                                                                   [],
                                                                   attribute,
                                                                   _loggerFactory.CreateLogger<GraphDataset>())));
            }
        }

        if (template.DataSourcesAndDependencies.Keys.Any(trait => trait.Name == "TestWeight"))
        {
            GraphDataset testWeightDataset = GetTestWeightDataset();
            if (testWeightDataset is not null)
            {
                datasets.Add(testWeightDataset);
            }
            else
            {
                ChartAttribute attribute = _dispatcher.Invoke(() => new ChartAttribute(HMColorPalette.TestWeightBrush.Color, 3));

                TestWeightEnabled = true;
                datasets.Add(_dispatcher.Invoke(() => new GraphDataset("TestWeight",
                                                                   [],
                                                                   [],
                                                                   attribute,
                                                                   _loggerFactory.CreateLogger<GraphDataset>())));
            }
        }

        // An empty list is still assigned, so every later lookup returns null and all point
        // additions are skipped.
        if (datasets.Count == 0)
        {
            Logger.LogDebug("The Graph view does not have Weight, Moisture or TestWeight traits.");
        }

        GraphDatasets = datasets;
    }

    public override async Task OnAppearing(GraphContainerMessage message)
    {
        // The base class runs first, then the identifier selector gets a fresh message.
        await base.OnAppearing(message);
        await IdentifierSelector.OnAppearing(new IdentifierSelectionMessage());
    }

    public override async Task OnAppeared(GraphContainerMessage message)
    {
        await base.OnAppeared(message);
        await IdentifierSelector.OnAppeared(IdentifierSelector.Message);

        // Live updates and statistics exist only in sequential order; in other orders no save
        // handler is attached here and StatisticsViewModel is not created.
        if (_navigator.NavigationOrder == NavigationOrder.Sequential)
        {
            _persistenceNotifier.PlotDataSaved += DataAggregatorPlotDataReceived;

            AverageProvider avgProvider = await AverageProvider.Create(DevicePropertyFormatter.DisplayUnits, StorageAccess, YieldSpatialSettingsViewModel.GetYieldSettings(_settings));

            StatisticsViewModel = new MapStatisticsViewModel(avgProvider, _settings);
            if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IGrainMeasurer grainMeasurer)
            {
                // A missing data source counts as disabled, and a collector that is not an
                // IGrainMeasurer leaves both flags as the new view model set them.
                StatisticsViewModel.ShowAverageMoisture = grainMeasurer.MoistureDataSource?.IsEnabled ?? false;
                StatisticsViewModel.ShowAverageTestWeight = grainMeasurer.TestWeightDataSource?.IsEnabled ?? false;
            }
            StatisticsViewModel.RecalculateAll();
        }

        // Any total other than 1 selects twin layout; for example 2 observers give the 0.4 star
        // info panel, and so does 0.
        int observerId = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.TotalObservers;
        SetTwinSettings(observerId != 1);

        // Datasets must exist before the backfill, because AddPreviousGraphData finds them by name
        // and skips any that are missing.
        SetupTraitsList();
        await AddPreviousGraphData();
    }

    public override async Task OnDisappearing(GraphContainerMessage message, CancelEventArgs cancelEventArgs)
    {
        // The selector is asked first; if it cancels, the base class is not told and the screen
        // stays.
        await IdentifierSelector.OnDisappearing(IdentifierSelector.Message, cancelEventArgs);
        if (cancelEventArgs.Cancel)
        {
            return;
        }

        await base.OnDisappearing(message, cancelEventArgs);
    }

    public override async Task OnDisappeared(GraphContainerMessage message)
    {
        // Teardown runs in the reverse of the appearing order, selector before base.
        await IdentifierSelector.OnDisappeared(IdentifierSelector.Message);
        await base.OnDisappeared(message);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // On the finalizer path (disposing false) only the base class cleans up, and no other
        // objects are touched.
        if (!disposing)
        {
            return;
        }

        _persistenceNotifier.PlotDataSaved -= DataAggregatorPlotDataReceived;
        StatisticsViewModel?.Dispose();
        TemplateViewModel?.Dispose();
        IdentifierSelector?.Dispose();
        if (TemplateEditor is not null)
        {
            TemplateEditor.ShowHarvestTraitChanged -= OnShowHarvestTraitChanged;
        }
    }

    /// <summary>
    /// Update the UI in response to a Template change.
    /// </summary>
    protected override Task OnTemplateChanged(TemplateChangedEventArgs e)
    {
        // Rebuilds the dataset list without backfilling; datasets that keep their name keep their
        // points, and new ones start empty.
        SetupTraitsList();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Fill the graph with the most recently harvested plots.
    /// </summary>
    private async Task AddPreviousGraphData()
    {
        // Plots come in the sequence defined by the current navigation order, so the graph's x
        // axis follows harvest order.
        IReadOnlyList<PlotKey> previousHarvest =
        await StorageAccess.CachedStorage.GetPlotsInSequenceOrder(_navigator.NavigationOrder);

        GraphDataset weightData = GetWeightDataset();
        GraphDataset moistureData = GetMoistureDataset();
        GraphDataset testWeightData = GetTestWeightDataset();

        SubMapInfo subMapInfo = null;
        //Cache sub maps
        if (StorageAccess.MapContext.SubMapContext is not null)
        {
        subMapInfo = await StorageAccess.CachedStorage.GetSubMapInfo(StorageAccess.MapContext.SubMapContext.Identifier);
        } 
        
        // Reverse, Take, Reverse keeps the last 1000 plots in their original order; for example
        // 1500 plots yield plots 501 to 1500, oldest first.
        foreach (PlotKey plotKey in previousHarvest.Reverse().Take(1000).Reverse())
        {
            // When there is no sub-map context, or its info could not be loaded, every plot is
            // kept.
            if (StorageAccess.MapContext.SubMapContext is not null && subMapInfo is not null)
            {
                if (subMapInfo.IsOutSideSubMap(plotKey) == true) continue;
            }
            GrainGageData ggData = await StorageAccess.CachedStorage.GetAllGrainGageData(plotKey);
            // For repetitive weight, today's weight and moisture readings replace the stored
            // values, while test weight still comes from the grain gage data.
            if (_weightIsRepetitive)
            {
                double? weight = await StorageAccess.CachedStorage.GetWeightData(plotKey, RepetitiveId.Today);
                double? moisture = await StorageAccess.CachedStorage.GetMoistureData(plotKey, RepetitiveId.Today);
                ggData = new GrainGageData(weight, moisture, ggData.TestWeightData);
            }

            // The x label is built from the plot's range and row, the same form the live handler
            // gets from e.Plot.
            string plot = new PlotPosition(plotKey.PlotRange, plotKey.PlotRow).ToString();

            // Writes to the Weight dataset, if the template has one. A plot with no weight
            // still gets a blank point, so later plots keep their place along the x axis.
            if (weightData is not null)
            {
                if (ggData.WeightData is not null)
                {
                    weightData.AddDataPoint(plot,
                                                  DevicePropertyFormatter.GetConvertedValueInDisplayUnits(
                                                      GrainGageDataUnits.WeightDataSourceUnits,
                                                      ggData.WeightData.Value));
                }
                else
                {
                    weightData.AddBlankDataPoint();
                }
            }

            // Moisture and test weight are also gated by their enabled flags, which
            // SetupTraitsList sets only when it creates those datasets.
            if (MoistureEnabled && moistureData is not null)
            {
                if (ggData.MoistureData is not null)
                {
                    double moistureData1 = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(
                                                                                                GrainGageDataUnits
                                                                                                   .MoistureDataSourceUnits,
                                                                                                ggData.MoistureData
                                                                                                    .Value);

                    moistureData.AddDataPoint(plot, moistureData1);
                }
                else
                {
                    moistureData.AddBlankDataPoint();
                }
            }

            if (TestWeightEnabled && testWeightData is not null)
            {
                if (ggData.TestWeightData is not null)
                {
                    double testWeightData1 = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(
                                                                                                    GrainGageDataUnits
                                                                                                       .TestWeightDataSourceUnits,
                                                                                                    ggData.TestWeightData
                                                                                                        .Value);

                    testWeightData.AddDataPoint(plot, testWeightData1);
                }
                else
                {
                    testWeightData.AddBlankDataPoint();
                }
            }
        }
    }

    /// <summary>
    /// Update UI in response to new plot data received.
    /// </summary>
    private void DataAggregatorPlotDataReceived(object sender, PlotDataSavedEventArgs e)
    {
        // A trait object that is missing from the saved plot yields null here, which is treated
        // the same as a missing reading.
        double? weightGrainGageValue = e.PlotData.Weight?.GrainGageValue;
        double? moistureGrainGageValue = e.PlotData.Moisture?.GrainGageValue;
        double? testWeightGrainGageValue = e.PlotData.TestWeight?.GrainGageValue;

        // The warning is logged only for an IHMGrainGage collector, and points are still added
        // below either way.
        if (weightGrainGageValue is null || (moistureGrainGageValue is null && MoistureEnabled)
            ||
            (testWeightGrainGageValue is null && TestWeightEnabled))
        {
            if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IHMGrainGage)
            {
                Logger.LogWarning("GraphContainerViewModel received incomplete plotData. W: {Weight} M: {Moisture} TW: {TestWeight}",
                                 weightGrainGageValue,
                                 moistureGrainGageValue,
                                 testWeightGrainGageValue);
            }
        }

        // A plot with no weight gets a blank point, so its x position still lines up with the
        // other datasets; for example a plot with moisture but no weight gets a moisture point
        // beside a weight gap.
        if (weightGrainGageValue is not null)
        {
            double data = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(
                                                                                  GrainGageDataUnits
                                                                                     .WeightDataSourceUnits,
                                                                                  weightGrainGageValue.Value);

            GetWeightDataset()?.AddDataPoint(e.Plot.ToString(), data);
        }
        else
        {
            GetWeightDataset()?.AddBlankDataPoint();
        }

        // When MoistureEnabled is false, neither a point nor a blank is added, so the moisture
        // series is left unchanged.
        if (moistureGrainGageValue is not null && MoistureEnabled)
        {
            double data = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(
                                                                                  GrainGageDataUnits
                                                                                     .MoistureDataSourceUnits,
                                                                                  moistureGrainGageValue.Value);

            GraphDataset weightData = GetMoistureDataset();
            weightData?.AddDataPoint(e.Plot.ToString(), data);
        }
        else if (moistureGrainGageValue is null && MoistureEnabled)
        {
            GraphDataset moistureData = GetMoistureDataset();
            moistureData?.AddBlankDataPoint();
        }

        if (testWeightGrainGageValue is not null && TestWeightEnabled)
        {
            double data = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(
                                                                                  GrainGageDataUnits
                                                                                     .TestWeightDataSourceUnits,
                                                                                  testWeightGrainGageValue.Value);

            GraphDataset weightData = GetTestWeightDataset();
            weightData?.AddDataPoint(e.Plot.ToString(), data);
        }
        else if (testWeightGrainGageValue is null && TestWeightEnabled)
        {
            GetTestWeightDataset()?.AddBlankDataPoint();
        }

        // Statistics are recalculated only when a save overwrote earlier data. This handler is
        // attached only in the branch of OnAppeared that also creates StatisticsViewModel.
        if (e.Overwrite)
        {
            StatisticsViewModel.RecalculateAll();
        }
    }

    /// <summary>
    /// Each lookup returns the first dataset with that name, or null if the list is unset or has
    /// none.
    /// </summary>
    private GraphDataset GetMoistureDataset()
    {
        return GraphDatasets?.FirstOrDefault(dataSet => dataSet.DataName == "Moisture");
    }

    private GraphDataset GetTestWeightDataset()
    {
        return GraphDatasets?.FirstOrDefault(dataSet => dataSet.DataName == "TestWeight");
    }

    private GraphDataset GetWeightDataset()
    {
        return GraphDatasets?.FirstOrDefault(dataSet => dataSet.DataName == "Weight");
    }

    /// <summary>
    /// Both the changing and the changed hooks store the value; the epsilon test skips writing the
    /// setting when old and new values are equal.
    /// </summary>
    partial void OnZoomValueChanging(double oldValue, double newValue)
    {
        if (Math.Abs(oldValue - newValue) > double.Epsilon)
        {
            Properties.Settings.Default.GraphZoomValue = newValue;
        }
    }

    partial void OnZoomValueChanged(double oldValue, double newValue)
    {
        if (Math.Abs(oldValue - newValue) > double.Epsilon)
        {
            Properties.Settings.Default.GraphZoomValue = newValue;
        }
    }
}
