/*
 * Runs a whole completed-plot save through PlotDataManager into a real SQLite map file, with each
 * collaborator except the map built by callback from method names. The constructor wires the chain
 * the manager walks: plugin accessor, then plugin host, then collector facade, then the active
 * collector. That collector reports a total weight of 12.5 for observer 1, and the navigator
 * places observer 1 on plot (1,2). The collector's PlotCompleted subscription is captured so the
 * test can raise the event. The map access reports not loaded until the manager has been built.
 */
using System.Reflection;
using ELBELIA.Alta;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using ELBELIA.Tests.Plugins;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Session;

/// <summary>A completed plot's readings go through PlotDataManager into a SQLite map file.</summary>
public sealed class PlotDataManagerTests : IDisposable
{
    /// <summary>A grain gauge collector, for the test's stand-in.</summary>
    public interface IGrainCollector : IPlotCollector, IGrainMeasurer
    {
    }

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-plotdata-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    private readonly IGrainCollector _collector;
    private readonly IBackupLog _backupLog = Fake<IBackupLog>.Create();
    private readonly INavigator _navigator;
    private readonly PlotDataManager _manager;
    /// <summary>
    /// Holds the handler the manager attaches to the collector's PlotCompleted event; invoking it
    /// starts the save.
    /// </summary>
    private EventHandler<CollectionEventArgs>? _plotCompleted;
    /// <summary>
    /// Read by the access fake on every IsLoaded call, so changing it after construction changes
    /// what the manager sees from then on.
    /// </summary>
    private bool _loaded;

    public PlotDataManagerTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SaveTrait(ReservedTraits.WeightTrait);
        _map.SaveTrait(new Trait("Height", DataType.Int));
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2) }, () => { });
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);

        // Every string-returning extractor member answers with an empty string, and every other
        // member answers null.
        var extractor = Fake<IMapDataExtractor>.Create((m, _) => m.ReturnType == typeof(string) ? string.Empty : null);
        var access = Fake<IMapStorageAccess>.Create((m, _) => m.Name switch
        {
            "get_IsLoaded" => _loaded,
            "get_Storage" or "get_CachedStorage" => storage,
            "get_DataExtractor" => extractor,
            _ => null,
        });
        var projects = Fake<IMapProjectManager>.Create((m, _) => m.Name == "get_MapAccess" ? access : null);

        var weight = Fake<IDataSourceProperty>.Create((m, _) => m.Name == "get_IsEnabled" ? true : null);
        // Only observer 1 gets a total weight; a call for any other observer gets null.
        var aggregator = Fake<IGrainMeasurementAggregator>.Create((m, a) =>
            m.Name == "GetTotalWeight" && (int)a[0] == 1 ? new GrainGagePlotValue(12.5, DevicePropertyUnits.None) : null);
        _collector = Fake<IGrainCollector>.Create((m, a) => m.Name switch
        {
            "get_WeightDataSource" => weight,
            "get_GrainMeasurementAggregator" => aggregator,
            "get_DataSources" => new List<IDataSourceProperty>(),
            "get_AttachedDevices" => new List<IPlotCollectorAttachment>(),
            "add_PlotCompleted" => Keep(ref _plotCompleted, a[0]),
            _ => null,
        });

        var facade = Fake<IPlotCollectorPluginFacade>.Create((m, _) => m.Name == "get_ActivePlotCollectorInterface" ? _collector : null);
        var host = Fake<IPluginHost>.Create((m, _) => m.Name == "get_PlotCollectorPlugins" ? facade : null);
        var accessor = Fake<IPluginAccessor>.Create((m, _) => m.Name switch
        {
            "get_Plugins" => new PluginFacades(host),
            "get_AllEnabledDeviceInterfaces" => new List<IDevice>(),
            _ => null,
        });

        // Observer 1 maps to plot (1,2), which is the key the assertions read the weight from.
        _navigator = Fake<INavigator>.Create((m, a) => m.Name == "GetPlotForObserver" && (int)a[0] == 1 ? new PlotPosition(1, 2) : null);
        var navigators = Fake<INavigatorActivator>.Create((m, _) => m.Name == "get_Navigator" ? _navigator : null);
        var backupLogs = Fake<IBackupLogManager>.Create((m, _) => m.Name == "get_Logger" ? _backupLog : null);
        var identifiers = Fake<IIdentifierContext>.Create((m, _) => m.ReturnType == typeof(Task<string>) ? Task.FromResult(string.Empty) : null);

        // The template context reads colours (WPF types, which cannot load here); with the map not yet loaded the
        // manager reads no template, and a plot with only grain readings needs none.
        _manager = new PlotDataManager(accessor, navigators, projects, identifiers, null!, backupLogs,
            Fake<IHarvestSessionProvider>.Create(), NullLoggerFactory.Instance);
        // Flipped only after construction, so the save that follows finds the map loaded.
        _loaded = true;
    }

    /// <summary>
    /// Gives the switch arm a value to return for the void add accessor while still storing the
    /// subscribed handler in the field.
    /// </summary>
    private static object? Keep(ref EventHandler<CollectionEventArgs>? handler, object added)
    {
        handler += (EventHandler<CollectionEventArgs>)added;
        return null;
    }

    public void Dispose()
    {
        _manager.Dispose();
        _map.Dispose();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task Completed_plot_weight_is_saved_sequenced_logged_and_announced()
    {
        PlotDataSavedEventArgs? saved = null;
        _manager.PlotDataSaved += (_, e) => saved = e;

        var completed = new CollectionEventArgs(1, 3, 3);
        _plotCompleted!(_collector, completed);
        // Waits for the manager's asynchronous handling, so the assertions see the finished save.
        await completed.WhenHandled();

        var key = new PlotKey(1, 2);
        Assert.Equal(12.5, _map.GetTraitData(new TraitDataKey("Weight", key)).DecimalValue);
        // Saving is also expected to give the plot a harvest sequence number.
        Assert.NotNull(_map.GetSequenceNumber(key, NavigationOrder.Harvest));
        Assert.Contains(nameof(IBackupLog.LogPlotTotal), Fake<IBackupLog>.Of(_backupLog).Calls);
        Assert.Equal(12.5, saved!.PlotData.Weight.GrainGageValue);
        Assert.Equal(1, saved.Observer);
        Assert.False(saved.Overwrite);
        // After the save, the manager is expected to advance the navigator to the next location.
        Assert.Contains(nameof(INavigator.MoveToNextLocation), Fake<INavigator>.Of(_navigator).Calls);
    }
}
