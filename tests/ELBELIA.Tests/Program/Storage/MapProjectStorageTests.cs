/*
 * Integration tests for map project storage, run under a fresh temporary root that holds a project
 * registry and two sets of program paths, current and previous. CreateManager builds a local map
 * project manager whose synchronization controller throws if it is ever resolved. The tests cover
 * creating, listing, opening and deleting a local project, refusing a cloud project, and moving
 * traits out of an older system store. They also cover handing the active map to a plugin's data
 * consumer and keeping the invite dialog's selected users. Dispose clears the SQLite connection
 * pools before deleting the root, because pooled connections can keep database files open.
 */
using Xunit;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.Licensing.Subscription;
using DorneBex.Mvvm;
using ELBELIA.Alta;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.Storage.System.SqlCe;
using ELBELIA.Tests.AltaCore;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Managers;
using ELBELIA.Plugins.Services;
using ELBELIA.Tests.Plugins;
using JS.Common.IO;
using Microsoft.Extensions.Logging.Abstractions;

namespace ELBELIA.Tests.Program.Storage;

public sealed class MapProjectStorageTests : IDisposable
{
    private readonly DirectoryPath _root = new(Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N")));
    private readonly Paths _paths;
    private readonly ProjectRegistry _registry;

    public MapProjectStorageTests()
    {
        _paths = new Paths(_root);
        // Projects are registered under a Projects subfolder of the same root.
        _registry = new ProjectRegistry(_root.Combine("Projects"));
        // The loose map folders of both versions are listed with the projects.
        _paths.Current.GetSpecialPath(MelbevoPaths.SpecialPath.CommonDocumentsMelbevoMaps).Touch();
        _paths.PreviousVersion.GetSpecialPath(MelbevoPaths.SpecialPath.CommonDocumentsMelbevoMaps).Touch();
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { _root.DeleteRecursive(); } catch (IOException) { }
    }

    [Fact]
    public async Task MapProjectIsCreatedListedOpenedAndDeleted()
    {
        using var manager = CreateManager(out _);
        var mapInfo = new MapInfo("Trial 7", new MapSize(4, 3), new PlotPosition(1, 1)) { MapType = MapType.RangeRow };

        // A plain CreateMapRequest creates a local project; the no-op notifier supplies progress
        // reporting that does nothing.
        var id = await manager.CreateNewMap(new CreateMapRequest(mapInfo) { ProgressNotifier = new NoOpProgressNotifier() });

        Assert.Contains(await ToList(manager.GetAllMaps()), m => m.MapProjectIdentifier.Id == id.Id && m.Name == "Trial 7");
        // The using block closes the opened project before the file checks and the deletion below.
        using (var access = await manager.OpenMapProject(id, SubMapIdentifier.None))
        {
            Assert.Equal(new MapSize(4, 3), (await access.Storage.GetMapInfo()).MapSize);
            Assert.Equal(id, access.MapContext.Identifier);
        }

        // The registry gives the project's file path; after deletion, the file's whole parent
        // folder is expected to be gone, not just the file.
        var file = await _registry.GetProjectFilePath(id);
        Assert.True(file.Exists);

        await manager.DeleteMap(id);

        Assert.DoesNotContain(await ToList(manager.GetAllMaps()), m => m.MapProjectIdentifier.Id == id.Id);
        Assert.False(file.Parent.Exists);
    }

    [Fact]
    public async Task CloudProjectIsRefusedWithoutAnAccount()
    {
        using var manager = CreateManager(out _);
        var mapInfo = new MapInfo("Cloud", new MapSize(2, 2), new PlotPosition(1, 1)) { MapType = MapType.RangeRow };

        // The account manager was created with no account, so cloud creation must throw and leave
        // nothing registered.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            manager.CreateNewMap(new CreateCloudMapRequest(mapInfo) { ProgressNotifier = new NoOpProgressNotifier() }));
        Assert.Empty(await _registry.GetProjects());
    }

    [Fact]
    public async Task LegacySystemTraitsMoveIntoTheNewStore()
    {
        // The older store is a SQL Server Compact file placed in the previous version's migration
        // folder, where Migrate is expected to find it.
        var legacyFile = _paths.PreviousVersion.GetSpecialPath(MelbevoPaths.SpecialPath.AppDataMelbevoMigrationV4).Touch().CombineWithFilePath("system.sdf");
        // Disposed before migration, so the file is closed when the new storage reads it.
        using (var legacy = new SqlCeSystemFactory().CreateSystemData(legacyFile))
        {
            legacy.SaveTrait(new Trait("Height", DataType.Integer));
        }

        Recorder<DorneBex.DataSync.IAuthorizationTokenProvider>.Create(out var tokens);
        Recorder<ISettings>.Create(out var settings);
        using var storage = new HybridSystemStorage(_registry, tokens, settings, _paths, NullLoggerFactory.Instance);

        // Migration is expected both to copy the traits into the new store and to empty the old
        // one, as the two asserts check.
        await storage.Migrate();

        Assert.Equal("Height", Assert.Single(await storage.GetAllTraits()).Name);
        Assert.Empty(await storage.PreviousLegacySystemStorage.GetAllTraits());
    }

    [Fact]
    public async Task MapDataConsumersStartWithNoMapAndGetTheActivatedMapsContext()
    {
        using var manager = CreateManager(out _);
        // The storage manager sits between the project manager and the consumer manager created
        // below.
        using var storageManager = new MapProjectStorageManager(manager, new SQLiteMapFactory());
        var logger = new JS.Common.DebugLogger();
        using var host = new PluginHost(new PluginRegistry(logger), logger);
        var consumer = new MapDataConsumer();
        var configuration = new PluginConfiguration(new PluginManifest { PluginName = "Consumer" },
            new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()), new Version(3, 5), Fake<IApplicationServiceProvider>.Create());
        // The lambda returns true for the IsEnabled getter and null for any other member; the
        // registration callback publishes the test's consumer as the plugin's map data consumer
        // service.
        var plugin = new Plugin<IPlotCollector>(configuration, Fake<IPlotCollector>.Create((m, _) => m.Name == "get_IsEnabled" ? true : null),
            registrar => registrar.RegisterService<IMapDataConsumer>(consumer), logger);
        // The plugin is loaded and registered with the host before the consumer manager is
        // created.
        await plugin.Load();
        host.Registry.RegisterPlugin(plugin);

        // No map is active at the program's start.
        using var consumerManager = new MapDataConsumerManager(host.MapDataConsumerServices, storageManager, logger);
        Assert.Null(consumer.MapContext);

        var id = await manager.CreateNewMap(new CreateMapRequest(new MapInfo("Trial 8", new MapSize(2, 2), new PlotPosition(1, 1)) { MapType = MapType.RangeRow })
            { ProgressNotifier = new NoOpProgressNotifier() });
        // Creating the map is not enough; activating it is what should give the consumer its
        // context and extractor.
        await manager.ActivateMap(id, SubMapIdentifier.None);

        Assert.Equal(id, ((MapProjectContext)consumer.MapContext).Identifier);
        Assert.NotNull(consumer.Extractor);
    }

    [Fact]
    public async Task InvitedUsersIncludeSelectedUsersTheSearchHides()
    {
        // The dispatcher fake runs each BeginInvoke action at once, so work the view model
        // dispatches finishes synchronously within the test.
        var dispatcher = Fake<IAsyncDispatcher>.Create((m, args) => { if (m.Name == "BeginInvoke") ((Action)args[0])(); return null; });
        var invite = new ELBELIA.Alta.ViewModels.InviteUsersToProjectViewModel(Fake<DorneBex.Licensing.Subscription.Interfaces.IAccountManager>.Create(),
            Fake<ICloudProjectManager>.Create(), Fake<ELBELIA.Alta.Licensing.ICloudProjectUsersManager>.Create(), dispatcher, NullLoggerFactory.Instance);
        await invite.OnAppeared(new ELBELIA.Alta.ViewModels.InviteUsersToProjectMessage(new LocalStorageInfo("Cloud", "s1", "p1", false, "", "u1", null, null)));
        // Each address is typed into the search box and added, so two users end up selected.
        foreach (var email in new[] { "ann@example.com", "bob@example.com" })
        {
            invite.SearchText = email;
            invite.AddUserByEmailCommand.Execute(null);
        }

        // The search then narrows to one address, and OK must still report both selected users,
        // including the one the filter hides.
        invite.SearchText = "ann";
        await invite.SelectOkCommand.ExecuteAsync(null);

        Assert.Equal(2, invite.NumberOfSelectedUsers);
        Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, invite.Message.SelectedUsers.Select(u => u.Email));
    }

    /// <summary>
    /// Records what the consumer manager assigns; MapContext is expected to stay null until a map
    /// is activated.
    /// </summary>
    private sealed class MapDataConsumer : IMapDataConsumer
    {
        public IMapDataExtractor Extractor { get; set; }

        public MapContext MapContext { get; set; }
    }

    /// <summary>
    /// Drains an async sequence into a list, so the listing can be searched with ordinary asserts.
    /// </summary>
    private static async Task<List<T>> ToList<T>(IAsyncEnumerable<T> items)
    {
        var list = new List<T>();
        await foreach (var item in items)
        {
            list.Add(item);
        }

        return list;
    }

    /// <summary>
    /// The out parameter hands the account manager to callers. The synchronization controller is
    /// lazy and throws when resolved, so any test path that reaches sync fails.
    /// </summary>
    private MapProjectManager CreateManager(out AccountManager accountManager)
    {
        accountManager = new AccountManager();
        Recorder<DorneBex.DataSync.IAuthorizationTokenProvider>.Create(out var tokens);
        Recorder<IMapProjectImportService>.Create(out var importService);
        Recorder<IApplication>.Create(out var application);
        Recorder<ISettings>.Create(out var settings);
        Recorder<IMelbevoAnalytics>.Create(out var analytics);
        return new MapProjectManager(accountManager, tokens, _registry,
            new CloudMapProjectManager(tokens, NullLogger<CloudProjectManager>.Instance), importService,
            new Lazy<ISynchronizationController>(() => throw new InvalidOperationException("no sync in these tests")),
            application, settings, _paths, analytics, NullLoggerFactory.Instance);
    }

    /// <summary>
    /// The current and previous versions get separate app-data and map folders under the root; the
    /// previous version's maps folder sits inside its own app-data folder.
    /// </summary>
    private sealed class Paths(DirectoryPath root) : IMelbevoPathsProvider
    {
        public MelbevoPaths Current { get; } = new(root.Combine("AppData"), root.Combine("Maps"), "MigrationV4");

        public MelbevoPaths PreviousVersion { get; } = new(root.Combine("OldAppData"), root.Combine("OldAppData").Combine("Maps"), "System");
    }
}
