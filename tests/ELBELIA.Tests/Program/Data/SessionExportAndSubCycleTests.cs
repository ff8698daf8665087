/*
 * Tests the maps export screen and sub-cycle storage against real SQLite map files created by
 * FileMapProjectManager in a temporary folder. CreateMap builds a 2x2 range/row map with a float
 * Height trait, a string SessionId trait and the range/row identifier. Each test then opens the
 * map, writes plots and values, and disposes the access before reading anything back. The export
 * tests drive ExportMapViewModel with an ImportServiceRegistry holding SessionDataMapService and
 * parse the CSV it writes. The sub-cycle test reads the SubCycleData table straight from the file.
 */
using System.Globalization;
using DorneBex.Core.IO;
using ELBELIA.Alta;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Tests.Program.Maps;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Data;

/// <summary>A harvest session's data exported from the maps screen, and sub-cycle values kept in the map file.</summary>
public sealed class SessionExportAndSubCycleTests : IDisposable
{
    /// <summary>
    /// The folder is created in the constructor. Dispose clears the SQLite pools before the manager
    /// deletes the folder, so no pooled connection keeps a map file open.
    /// </summary>
    private readonly FileMapProjectManager _projects = new();

    public SessionExportAndSubCycleTests() => Directory.CreateDirectory(_projects.Folder);

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        _projects.Dispose();
    }

    private async Task<MapProjectIdentifier> CreateMap()
    {
        // The map name "Trial" fixes the file location: FileMapProjectManager stores it at
        // Trial/Trial.hmf, the path the sub-cycle test opens directly.
        var id = await _projects.CreateNewMap(new CreateMapRequest(new MapInfo("Trial", new MapSize(2, 2), new PlotPosition(1, 1)) { MapType = MapType.RangeRow }));
        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        await access.Storage.SaveTrait(new Trait("Height", DataType.Float));
        await access.Storage.SaveTrait(new Trait("SessionId", DataType.String));
        await access.Storage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier);
        return id;
    }

    [Fact]
    public async Task SessionDataExportedToCsvReadsBackWithPlotsCyclesAndValues()
    {
        var id = await CreateMap();
        using (var access = await _projects.OpenMapProject(id, SubMapIdentifier.None))
        {
            var storage = access.Storage;
            // Plot (1,1) has two cycles, which lets it hold the cycle values 1 and 2 saved below.
            // Plot (2,1) has one cycle and only plot-level data.
            await storage.SavePlot(new Plot(new PlotKey(1, 1)) { Cycles = 2 });
            await storage.SavePlot(new Plot(new PlotKey(2, 1)) { Cycles = 1 });
            await storage.SavePlotData(10.5, new TraitDataKey("Height", new PlotKey(1, 1)));
            await storage.SaveCycleData(4.25, new TraitDataKey("Height", new PlotKey(1, 1)), 1);
            await storage.SaveCycleData(6.25, new TraitDataKey("Height", new PlotKey(1, 1)), 2);
            await storage.SavePlotData("S1", new TraitDataKey("SessionId", new PlotKey(1, 1)));
            await storage.SavePlotData(7.5, new TraitDataKey("Height", new PlotKey(2, 1)));
            await storage.SavePlotData("S2", new TraitDataKey("SessionId", new PlotKey(2, 1)));
            // Session details are stored as a setting keyed by the session id that the SessionId
            // trait holds. S1 has Operator and Field, S2 has only Operator, so plot (2,1)'s Field
            // cell is expected to be empty.
            await storage.SaveSetting("S1", "{\"Operator\":\"Ann\",\"Field\":\"North\"}");
            await storage.SaveSetting("S2", "{\"Operator\":\"Bob\"}");
        }

        // Of the two registries passed, only the third argument holds a service, the session data
        // service whose columns the assertions look for.
        var screen = new ExportMapViewModel(_projects, new ImportServiceRegistry(), new ImportServiceRegistry(new SessionDataMapService()), NullLoggerFactory.Instance);
        await screen.Load(await _projects.GetMap(id), null);
        // Every selectable trait is selected, SessionId included. Without SessionId the session
        // columns are left out (see the next test).
        foreach (var trait in screen.Options.SelectableTraits.ToList())
        {
            screen.Options.SelectedTraits.Add(trait);
        }

        screen.Options.IncludeCycleData = true;
        var file = new FilePath(Path.Combine(_projects.Folder, "export.csv"));
        await screen.ExportTo(file);

        // Lines are split on plain commas, so this parse holds only while no exported value
        // contains a comma. The stored session values here contain none.
        var lines = File.ReadAllLines(file).Select(l => l.Split(',')).ToList();
        var header = lines[0].ToList();
        Assert.Contains("Operator", header);
        Assert.Contains("Field", header);
        // Each data row becomes a header-to-cell dictionary. Zip stops at the shorter of header
        // and row.
        var rows = lines.Skip(1).Select(r => header.Zip(r).ToDictionary(p => p.First, p => p.Second)).ToList();
        // The cycle and height columns are found by substring and by prefix, so the test does not
        // fix their exact header text.
        var cycleColumn = header.First(h => h.Contains("Cycle", StringComparison.Ordinal));
        var heightColumn = header.First(h => h.StartsWith("Height", StringComparison.Ordinal));
        // Cells are parsed with the current culture.
        double Height(Dictionary<string, string> row) => double.Parse(row[heightColumn], CultureInfo.CurrentCulture);

        // Plot (1,1) appears in several rows: one carries the plot value 10.5 with its session
        // columns, and one more row per cycle carries 4.25 for cycle 1 and 6.25 for cycle 2.
        var plot11 = rows.Where(r => r["Range"] == "1" && r["Row"] == "1").ToList();
        Assert.Contains(plot11, r => Height(r) == 10.5 && r["Operator"] == "Ann" && r["Field"] == "North");
        Assert.Contains(plot11, r => r[cycleColumn] == "1" && Height(r) == 4.25);
        Assert.Contains(plot11, r => r[cycleColumn] == "2" && Height(r) == 6.25);
        Assert.Contains(rows, r => r["Range"] == "2" && Height(r) == 7.5 && r["Operator"] == "Bob" && r["Field"] == "");
    }

    [Fact]
    public async Task ExportWithoutSessionIdColumnLeavesTheSessionServiceOut()
    {
        var id = await CreateMap();
        using (var access = await _projects.OpenMapProject(id, SubMapIdentifier.None))
        {
            await access.Storage.SavePlotData(7.5, new TraitDataKey("Height", new PlotKey(1, 1)));
            await access.Storage.SavePlotData("S1", new TraitDataKey("SessionId", new PlotKey(1, 1)));
            await access.Storage.SaveSetting("S1", "{\"Operator\":\"Ann\"}");
        }

        var screen = new ExportMapViewModel(_projects, new ImportServiceRegistry(), new ImportServiceRegistry(new SessionDataMapService()), NullLoggerFactory.Instance);
        await screen.Load(await _projects.GetMap(id), null);
        screen.Options.SelectedTraits.Add(screen.Options.SelectableTraits.Single(t => t.Name == "Height"));
        var file = new FilePath(Path.Combine(_projects.Folder, "plain.csv"));
        await screen.ExportTo(file);

        var header = File.ReadLines(file).First().Split(',');
        Assert.Contains(header, h => h.StartsWith("Height", StringComparison.Ordinal));
        Assert.DoesNotContain("Operator", header);
    }

    [Fact]
    public async Task SavedSubCycleValueIsInTheMapFile()
    {
        var id = await CreateMap();
        using (var access = await _projects.OpenMapProject(id, SubMapIdentifier.None))
        {
            await access.Storage.SavePlot(new Plot(new PlotKey(2, 1)));
            // Cycle 1, sub-cycle 2 is saved twice, first 3.5 and then 4.5. Sub-cycle 1 gets 1.5.
            // Ordered by SubCycle, the expected rows are (1, 1.5) and then (2, 4.5).
            await access.Storage.SaveSubCycleData(3.5, new TraitDataKey("Height", new PlotKey(2, 1)), 1, 2);
            await access.Storage.SaveSubCycleData(4.5, new TraitDataKey("Height", new PlotKey(2, 1)), 1, 2);
            await access.Storage.SaveSubCycleData(1.5, new TraitDataKey("Height", new PlotKey(2, 1)), 1, 1);
        }

        // Pooled connections from the storage are dropped before the file is opened directly with
        // a new connection.
        SqliteConnection.ClearAllPools();
        var mapFile = Path.Combine(_projects.Folder, "Trial", "Trial.hmf");
        using var connection = new SqliteConnection("Data Source=" + mapFile);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT TraitName, Cycle, SubCycle, Value FROM SubCycleData ORDER BY SubCycle";
        using var reader = command.ExecuteReader();
        var rows = new List<(string, long, long, double)>();
        while (reader.Read())
        {
            rows.Add((reader.GetString(0), reader.GetInt64(1), reader.GetInt64(2), reader.GetDouble(3)));
        }

        // The second save of a sub-cycle replaces its value.
        Assert.Equal(new[] { ("Height", 1L, 1L, 1.5), ("Height", 1L, 2L, 4.5) }, rows);
    }
}
