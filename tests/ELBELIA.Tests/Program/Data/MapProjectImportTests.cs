using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.Licensing.Subscription;
using DorneBex.Mvvm;
using ELBELIA.Alta;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Tests.AltaCore;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace ELBELIA.Tests.Program.Data;

/// <summary>A map project file imported into the local projects, with no account (the stand-in has none).</summary>
public sealed class MapProjectImportTests : IDisposable
{
    /// <summary>
    /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each test instance its own
    /// folder, so tests never share files or a registry.
    /// </summary>
    private readonly DirectoryPath _root = new(Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N")));
    private readonly ProjectRegistry _registry;
    private readonly MapProjectManager _manager;
    private readonly MapProjectImportService _import;

    public MapProjectImportTests()
    {
        // The program's paths of the previous version lie under this root.
        Locations.Root = _root.FullPath;
        _registry = new ProjectRegistry(_root.Combine("Projects"));
        // Services that these tests never drive come from Recorder<T>.Create as out variables.
        // They are passed only to satisfy the constructors below.
        Recorder<IAuthorizationTokenProvider>.Create(out var tokens);
        Recorder<IAnalytics>.Create(out var analytics);
        Recorder<IApplication>.Create(out var application);
        Recorder<ISettings>.Create(out var settings);
        Recorder<IMelbevoAnalytics>.Create(out var melbevoAnalytics);
        var accounts = new AccountManager();
        var cloudProjects = new CloudMapProjectManager(tokens, NullLogger<CloudProjectManager>.Instance);
        _import = new MapProjectImportService(accounts, tokens, cloudProjects, _registry, Options.Create(new BackendSettings()), analytics, NullLoggerFactory.Instance);
        // The synchronization controller is a Lazy that throws when first resolved. Any import or
        // open path that reaches synchronization fails with "no sync in these tests" instead of
        // running a sync.
        _manager = new MapProjectManager(accounts, tokens, _registry, cloudProjects, _import,
            new Lazy<ISynchronizationController>(() => throw new InvalidOperationException("no sync in these tests")),
            application, settings, new Paths(_root), melbevoAnalytics, NullLoggerFactory.Instance);
    }

    /// <summary>
    /// The order matters: the manager is disposed first, then pooled SQLite connections are cleared
    /// so they no longer hold the map files, then the root is deleted. Only an IOException from the
    /// delete is swallowed.
    /// </summary>
    public void Dispose()
    {
        _manager.Dispose();
        SqliteConnection.ClearAllPools();
        try { _root.DeleteRecursive(); } catch (IOException) { }
    }

    [Fact]
    public async Task ProjectFileImportedGivesTheMapAndItsTraits()
    {
        // A project file from another device: a map file with its (not yet complete) operations queue.
        var file = _root.Combine("Shared").Touch().CombineWithFilePath("Trial 9.db");
        // The using block disposes the map before Execute opens the same file on its own
        // connection.
        using (var map = new SQLiteMapFactory().CreateMap(new MapInfo("Trial 9", new MapSize(3, 2), new PlotPosition(1, 1)), file))
        {
            map.UpdateMapInfo(new MapInfo("Trial 9", new MapSize(3, 2), new PlotPosition(1, 1)) { MapType = MapType.RangeRow });
            map.SaveTrait(new Trait("Height", DataType.Integer));
            map.SaveTrait(new Trait("Lodging", DataType.String));
        }

        // A table shaped like an operations queue is added to the map file, so the import has to
        // accept a map that carries this table.
        Execute(file, "CREATE TABLE __operations (id TEXT PRIMARY KEY, kind INTEGER, state INTEGER, tableName TEXT, itemId TEXT, item TEXT, sequence INTEGER, version INTEGER)");

        // The id is nullable; a null result means the file was not taken as a project (see the CSV
        // case below).
        var id = await _import.ImportProjectFromFile(file, new NoOpProgressNotifier());

        Assert.NotNull(id);
        using var access = await _manager.OpenMapProject(id!, SubMapIdentifier.None);
        var mapInfo = await access.Storage.GetMapInfo();
        Assert.Equal("Trial 9", mapInfo.Name);
        Assert.Equal(new MapSize(3, 2), mapInfo.MapSize);
        // Trait names are sorted before comparing, so the check does not depend on the order
        // storage returns them in.
        Assert.Equal(new[] { "Height", "Lodging" }, (await access.Storage.GetAllTraits()).Select(t => t.Name).OrderBy(n => n));
    }

    [Fact]
    public async Task FileThatIsNoProjectIsRefused()
    {
        var folder = _root.Combine("Shared").Touch();
        var database = folder.CombineWithFilePath("notes.db");
        Execute(database, "CREATE TABLE notes (id INTEGER PRIMARY KEY, text TEXT)");
        var text = folder.CombineWithFilePath("notes.csv");
        File.WriteAllText(text, "Range,Row\n1,1\n");

        // A SQLite file without map tables is rejected with an exception, while the text file
        // below yields null instead.
        await Assert.ThrowsAsync<NotSupportedException>(() => _import.ImportProjectFromFile(database, new NoOpProgressNotifier()));
        Assert.Null(await _import.ImportProjectFromFile(text, new NoOpProgressNotifier()));
        // Neither refused file leaves an entry in the registry.
        Assert.Empty(await _registry.GetProjects());
    }

    /// <summary>
    /// Each call opens its own connection for one statement. The pooled connection it leaves behind
    /// is what Dispose clears with ClearAllPools.
    /// </summary>
    private static void Execute(string file, string sql)
    {
        using var connection = new SqliteConnection("Data Source=" + file);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Current puts its Maps folder beside AppData under the root, while PreviousVersion nests its
    /// Maps folder inside OldAppData.
    /// </summary>
    private sealed class Paths(DirectoryPath root) : IMelbevoPathsProvider
    {
        public MelbevoPaths Current { get; } = new(root.Combine("AppData"), root.Combine("Maps"), "MigrationV4");

        public MelbevoPaths PreviousVersion { get; } = new(root.Combine("OldAppData"), root.Combine("OldAppData").Combine("Maps"), "System");
    }
}
