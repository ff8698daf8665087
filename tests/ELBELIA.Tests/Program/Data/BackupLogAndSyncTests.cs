/*
 * Tests two parts of the harvest session. The backup-log tests build a real two-by-two range-row
 * map in a temporary folder. FakeItEasy fakes name the active collector C2, give the harvest
 * navigation order, answer the BackupLog feature and point at a log folder. The tests then read
 * back Trial-C2.csv, map name and collector name joined. The sync test runs the controller against
 * a faked cloud storage and expects a Cancelled session with no sync, save or delete call on it.
 * Dispose clears the SQLite pools before disposing the project manager, so pooled connections let
 * go of the map database.
 */
using System.Globalization;
using DorneBex.Licensing.Subscription;
using ELBELIA.Alta;
using ELBELIA.Alta.Cloud;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Alta.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Tests.Program.Maps;
using FakeItEasy;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Data;

/// <summary>The harvest session's backup log, and cloud sync refused by the account stand-in.</summary>
public sealed class BackupLogAndSyncTests : IDisposable
{
    private readonly FileMapProjectManager _projects = new();
    private readonly string _logFolder;

    public BackupLogAndSyncTests()
    {
        // The project folder must exist before maps are created. The log folder is only a path,
        // left to the logger.
        Directory.CreateDirectory(_projects.Folder);
        _logFolder = Path.Combine(_projects.Folder, "Backlogs");
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        _projects.Dispose();
    }

    private async Task<(BackupLogManager Manager, IMapStorageAccess Access)> CreateBackupLogManager(bool licensed)
    {
        var id = await _projects.CreateNewMap(new CreateMapRequest(new MapInfo("Trial", new MapSize(2, 2), new PlotPosition(1, 1)) { MapType = MapType.RangeRow }));
        var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);

        var host = A.Fake<IPluginHost>();
        var collector = A.Fake<IPlotCollector>();
        A.CallTo(() => collector.Name).Returns("C2");
        // The faked chained property makes C2 the active collector, and that name becomes part of
        // the log file name.
        A.CallTo(() => host.PlotCollectorPlugins.ActivePlotCollectorInterface).Returns(collector);
        A.CallTo(() => host.NavigationServices.NavigationOrder).Returns(NavigationOrder.Harvest);
        var accessor = A.Fake<IPluginAccessor>();
        // A real PluginFacades over the faked host, so the manager reaches the host through its
        // usual facade.
        A.CallTo(() => accessor.Plugins).Returns(new PluginFacades(host));
        var mapProjects = A.Fake<IMapProjectManager>();
        A.CallTo(() => mapProjects.MapAccess).Returns(access);
        var licenses = A.Fake<IPluginLicenseManager>();
        // This answer is the only difference between the licensed and unlicensed tests.
        A.CallTo(() => licenses.IsFeatureEnabled("BackupLog")).Returns(licensed);
        var settings = A.Fake<ISettings>();
        A.CallTo(() => settings.BackupLogDirectory).Returns(_logFolder);
        return (new BackupLogManager(accessor, mapProjects, licenses, settings, NullLoggerFactory.Instance), access);
    }

    [Fact]
    public async Task BackupLogWritesALineForEachCycleAndTraitValueSaved()
    {
        var (manager, access) = await CreateBackupLogManager(licensed: true);
        using var _ = access;
        var identifiers = A.Fake<IIdentifierContext>();
        // Any plot key yields ID-7.
        A.CallTo(() => identifiers.GetId2Value(A<PlotKey>._)).Returns("ID-7");
        var units = DevicePropertyUnits.None;

        var log = manager.Logger;
        // Two cycles and one trait value, all at plot position (2, 1), should give three data
        // rows.
        log.LogCycle(DateTime.Now, new CycleData(new GrainGageCycleValue(4.25, units), null, null, 1, false, null), 1, new PlotPosition(2, 1), access.PlotDisplayConverter, "ID-7");
        log.LogCycle(DateTime.Now, new CycleData(new GrainGageCycleValue(6.5, units), null, null, 2, false, null), 2, new PlotPosition(2, 1), access.PlotDisplayConverter, "ID-7");
        await log.LogTraitData(access, identifiers, new TraitDataKey("Height", new PlotKey(2, 1)), "42");

        var lines = File.ReadAllLines(Path.Combine(_logFolder, "Trial-C2.csv")).Select(l => l.Split(',')).ToList();
        // The columns are the log's default header; a header line is written only when a cycle adds columns.
        var header = log.SortHeader(null).ToList();
        // Header lines are dropped by comparing whole rows with it, so the count of 3 holds
        // however often a header was written.
        var rows = lines.Where(l => !l.SequenceEqual(header)).ToList();
        Assert.Equal(3, rows.Count);
        Assert.Equal(new[] { "1", "2" }, rows.Take(2).Select(r => r[header.IndexOf("Cycle")]));
        // The test expects Range to read 2 in every row, from the 2 in PlotPosition(2, 1) and
        // PlotKey(2, 1).
        Assert.All(rows, r => Assert.Equal("2", r[header.IndexOf("Range")]));
        Assert.Equal("42", rows[2][header.IndexOf("Trait Data")]);
        Assert.Equal("Height", rows[2][header.IndexOf("Trait Name")]);
        Assert.Equal("ID-7", rows[2][header.IndexOf("ID2")]);
    }

    [Fact]
    public async Task BackupLogWritesACycleWhoseWeightAndMoistureShareADependency()
    {
        var (manager, access) = await CreateBackupLogManager(licensed: true);
        using var _ = access;
        var units = DevicePropertyUnits.None;
        var temperature = new DeviceProperty<double>("Temperature", "Temperature");
        var weight = new GrainGageCycleValue(4.25, units);
        // Weight and moisture carry the same temperature dependency with the same value. The test
        // only requires that such a row is written with its ID.
        weight.DependencyValues.Add(temperature, 21.5);
        var moisture = new GrainGageCycleValue(12.5, units);
        moisture.DependencyValues.Add(temperature, 21.5);

        var log = manager.Logger;
        log.LogCycle(DateTime.Now, new CycleData(weight, moisture, null, 1, false, null), 1, new PlotPosition(2, 1), access.PlotDisplayConverter, "ID-7");

        var lines = File.ReadAllLines(Path.Combine(_logFolder, "Trial-C2.csv"));
        Assert.Contains(lines, l => l.Split(',').Contains("ID-7"));
    }

    [Fact]
    public async Task BackupLogWithoutItsLicenceWritesNothing()
    {
        var (manager, access) = await CreateBackupLogManager(licensed: false);
        using var _ = access;

        // An empty CycleData is enough, since without the feature nothing should be written.
        manager.Logger.LogCycle(DateTime.Now, new CycleData(), 1, new PlotPosition(1, 1), access.PlotDisplayConverter, "x");

        // Passes if the folder is absent or has no files, so creating the folder alone would not
        // fail the test.
        Assert.False(Directory.Exists(_logFolder) && Directory.EnumerateFiles(_logFolder).Any());
    }

    [Fact]
    public async Task SyncRefusedByTheCloudLeavesTheProjectAsItWasAndReportsIt()
    {
        var id = new MapProjectIdentifier("Cloud", "p-1");
        var storage = A.Fake<ICloudMapStorage>();
        A.CallTo(() => storage.MapProjectIdentifier).Returns(id);
        var access = A.Fake<IMapStorageAccess>();
        A.CallTo(() => access.Storage).Returns(storage);
        var projects = A.Fake<IMapProjectManager>();
        A.CallTo(() => projects.OpenMapProject(id, A<SubMapIdentifier>._)).Returns(access);
        // A new AccountManager, with nothing set up by the test, is expected to make the
        // controller cancel.
        using var controller = new SynchronizationController(projects, A.Fake<IMapProjectImportService>(), new AccountManager(),
            A.Fake<DorneBex.DataSync.IAnalytics>(), NullLoggerFactory.Instance);

        var session = await controller.Synchronize(id);

        // The session is expected non-null, and the refusal is reported as Cancelled.
        Assert.Equal(SynchronizationStatus.Cancelled, session!.Status);
        A.CallTo(() => storage.Sync(A<DorneBex.DataSync.CloudSync.SynchronizeOptions>._, A<CancellationToken>._)).MustNotHaveHappened();
        // Any storage member whose name starts with Save or Delete, compared ordinally, counts as
        // a change, so the project must be left untouched.
        A.CallTo(storage).Where(c => c.Method.Name.StartsWith("Save", StringComparison.Ordinal) || c.Method.Name.StartsWith("Delete", StringComparison.Ordinal)).MustNotHaveHappened();
    }
}
