/*
 * Builds a small field map from CSV text and checks it on the way in and out. For each test, the
 * constructor writes five CSV lines (a header and four plots), runs the CSV analysis to choose the
 * range and row columns and the map size, creates a SQLite map file in its own temporary folder
 * and imports the lines into it. The tests then read that map back or export it to CSV. Other
 * tests build their own analysis, map or workbook to cover a skipped row, a long file, a file with
 * no range or row column, an empty map and the Excel cell writer. Dispose closes the map and then
 * deletes the folder.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Map.Excel;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using JS.Common.Csv;
using Microsoft.Extensions.Logging.Abstractions;
using OfficeOpenXml;
using Xunit;

namespace ELBELIA.Tests.AltaCore;

/// <summary>A CSV map imported into a SQLite map file and exported again, as the import and export screens do.</summary>
public sealed class MapImportExportTests : IDisposable
{
    /// <summary>
    /// A new folder name for each test instance, so tests never share a map file.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-csv-" + Guid.NewGuid().ToString("N"));
    private readonly JS.Common.Logging.ILogger _logger = new JS.Common.DebugLogger();
    private readonly IMapStorage _map;

    public MapImportExportTests()
    {
        Directory.CreateDirectory(_folder);
        // Two ranges by two rows; Height holds only whole numbers, while Weight has 10.5 and 13.5.
        var lines = new[] { "Range,Row,Entry,Weight,Height", "1,1,A,10.5,20", "1,2,B,11,21", "2,1,C,12,22", "2,2,D,13.5,23" };
        var payload = new CsvPayload(lines[0].Split(','), lines.Skip(1).Select(l => (IList<string>)l.Split(',')).ToList());
        var analysis = new CsvImportAnalysis(payload, NullLogger<CsvImportAnalysis>.Instance);
        analysis.RunAnalysis();
        // Item1 is used as the range column and Item2 as the row column throughout.
        var rangeRow = analysis.FindBestRangeRowCandidates();

        var factory = new MapFactory();
        factory.RegisterExtension(".hmf", new SQLiteMapFactory());
        // Each column's size is its count of plots, 2 here, which makes a 2 by 2 map.
        var size = new MapSize(analysis.DetermineSize(rangeRow.Item1), analysis.DetermineSize(rangeRow.Item2));
        _map = factory.CreateMap(new MapInfo("Field", size, new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        // Only Weight and Height are named here, yet Entry is still read back below as an
        // identifier.
        new CsvMapImporter(analysis, NullLogger<CsvMapImporter>.Instance).Import(_map, rangeRow.Item1, rangeRow.Item2, CancellationToken.None, new List<string> { "Weight", "Height" });
    }

    public void Dispose()
    {
        // The map is closed first so that its file inside the folder is released before the folder
        // is deleted.
        _map.Dispose();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void Import_makes_a_plot_per_line_with_its_identifiers_and_traits()
    {
        Assert.Equal(new MapSize(2, 2), _map.GetMapInfo().MapSize);
        Assert.All(new[] { new PlotKey(1, 1), new PlotKey(1, 2), new PlotKey(2, 1), new PlotKey(2, 2) }, key => Assert.NotNull(_map.GetPlot(key)));
        Assert.Equal("B", _map.GetIdentifierData(new IdentifierDataKey("Entry", new PlotKey(1, 2))).Value);
        // Every Height value is whole (20 to 23), so the trait is typed Int.
        Assert.Equal(DataType.Int, _map.GetTrait("Height").DataType);
        Assert.Equal(22, _map.GetTraitData(new TraitDataKey("Height", new PlotKey(2, 1))).NumericValue);
        // Weight is read in pounds and stored in grams.
        Assert.Equal(11 * 453.59237, _map.GetWeightData(new PlotKey(1, 2)).Value, 3);
    }

    [Fact]
    public void A_row_whose_plot_cannot_be_placed_is_skipped_with_its_line_and_values()
    {
        // The second data line has "?" as its range, so its plot cannot be placed on the map.
        var payload = new CsvPayload(new[] { "Range", "Row" }, new List<IList<string>> { new[] { "1", "1" }, new[] { "?", "1" } });
        var analysis = new CsvImportAnalysis(payload, NullLogger<CsvImportAnalysis>.Instance);
        analysis.RunAnalysis();
        var importer = new CsvMapImporter(analysis, NullLogger<CsvMapImporter>.Instance);
        var errors = new List<string>();
        importer.ImportError += (s, e) => errors.Add(e.ErrorMessage);

        var small = new MapInfo("Small", new MapSize(1, 1), new PlotPosition(1, 1));
        using (var map = new SQLiteMapFactory().CreateMap(small, Path.Combine(_folder, "Small.hmf")))
            importer.Import(map, small, "Range", "Row", CancellationToken.None, new List<string>());

        Assert.Equal(new[] { "Failed to import plot row at line 3 (range ?, row 1)." }, errors);
    }

    [Fact]
    public void A_long_file_counts_a_column_stepping_by_two_by_its_values()
    {
        // More lines than the analysis reads, so the size comes from the span: rows 1, 3 and 5.
        var lines = Enumerable.Range(0, 20010).Select(i => (IList<string>)new[] { (i / 3 + 1).ToString(), (i % 3 * 2 + 1).ToString() }).ToList();
        var analysis = new CsvImportAnalysis(new CsvPayload(new[] { "Range", "Row" }, lines), NullLogger<CsvImportAnalysis>.Instance);

        analysis.RunAnalysis();

        // More lines were given than the analysis reads, so it reports that it saw only part of
        // the file.
        Assert.True(analysis.IsPartial);
        // Rows take the values 1, 3 and 5: three rows, not the span of five.
        Assert.Equal(3, analysis.DetermineSize("Row"));
    }

    [Fact]
    public void A_file_without_whole_numbers_offers_no_range_or_row_column()
    {
        var payload = new CsvPayload(new[] { "Entry", "Weight" }, new List<IList<string>> { new[] { "A", "10.5" }, new[] { "B", "11.5" } });
        var analysis = new CsvImportAnalysis(payload, NullLogger<CsvImportAnalysis>.Instance);
        analysis.RunAnalysis();

        // Neither column holds only whole numbers, so both candidates come back null.
        Assert.Equal(new Tuple<string, string>(null!, null!), analysis.FindBestRangeRowCandidates());
    }

    [Fact]
    public void A_four_row_export_of_a_map_without_data_ends_at_once()
    {
        // The proxy returned is an EmptyMap, so the cast below can set the map information it
        // answers with.
        var map = System.Reflection.DispatchProxy.Create<IMapStorage, EmptyMap>();
        ((EmptyMap)map).Info = new MapInfo("Empty", new MapSize(2, 2), new PlotPosition(1, 1));
        var lines = new MapDataEnumerable(map, null, new List<SpatialAttribute>(), _logger, ExportType.FourRowData);

        // MoveNext runs on another task so that, if it never returns, the timed wait fails the
        // test instead of hanging it.
        var moved = Task.Run(() => lines.GetEnumerator().MoveNext());

        Assert.True(moved.Wait(TimeSpan.FromSeconds(10)), "MoveNext did not return");
        // False means the export produced no line at all for the empty map.
        Assert.False(moved.Result);
    }

    /// <summary>A map with no plots, notes or trait data, that answers only its map information.</summary>
    public class EmptyMap : System.Reflection.DispatchProxy
    {
        public MapInfo Info { get; set; }

        /// <summary>
        /// Calls other than GetMapInfo get null, or the default of a value return type (0, false).
        /// </summary>
        protected override object Invoke(System.Reflection.MethodInfo method, object[] args) =>
            method.Name == nameof(IMapStorage.GetMapInfo) ? Info
            : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    [Fact]
    public void Export_writes_the_range_and_row_the_identifiers_and_the_traits_of_every_plot()
    {
        // The RangeRow identifier is written as two columns, Range and Row.
        var attributes = new List<SpatialAttribute>
        {
            new SpatialAttribute(_map.GetIdentifier("RangeRow")),
            new SpatialAttribute(_map.GetIdentifier("Entry")),
            new SpatialAttribute(_map.GetTrait("Weight")),
            new SpatialAttribute(_map.GetTrait("Height"))
        };
        var file = Path.Combine(_folder, "Field.csv");

        new MapExporter(_map, null, attributes, _logger).Export(file);

        // Lines run by row, then by range; Weight is converted back to kilograms with two
        // decimals, e.g. 10.5 × 453.59237 g ≈ 4762.7 g → 4.76.
        Assert.Equal(new[] { "Range,Row,Entry,Weight (kg),Height", "1,1,A,4.76,20", "2,1,C,5.44,22", "1,2,B,4.99,21", "2,2,D,6.12,23" },
            File.ReadAllLines(file));
    }

    /// <summary>
    /// The heat and yield map exports colour their cells through System.Windows.Media.Color, which cannot load
    /// here; this follows the worksheet writer they fill the workbook with.
    /// </summary>
    [Fact]
    public void Excel_export_cells_keep_their_value_style_and_colour_in_the_saved_workbook()
    {
        var file = Path.Combine(_folder, "Field.xlsx");
        using (var package = new ExcelPackage(new FileInfo(file)))
        {
            var sheet = new Worksheet(package.Workbook.Worksheets.Add("Height"));
            // The setters chain on the same cell; Range gives its address, here row 5, column 4.
            var address = sheet.Cells[5, 4].SetValue("2", bold: true).SetAlignment(System.Drawing.ContentAlignment.MiddleRight)
                .SetBackground(System.Drawing.Color.FromArgb(255, 0, 128, 0)).Range;
            // The next row in the same column is cell (6, 4), which is checked below.
            sheet.Cells[address.NextRow, address.From.Column].SetValue(20.5);
            package.Save();
        }

        using var saved = new ExcelPackage(new FileInfo(file));
        var cells = saved.Workbook.Worksheets["Height"].Cells;
        Assert.Equal("2", cells[5, 4].Text);
        Assert.True(cells[5, 4].Style.Font.Bold);
        // MiddleRight is saved as right horizontal alignment with centred vertical alignment.
        Assert.Equal(OfficeOpenXml.Style.ExcelHorizontalAlignment.Right, cells[5, 4].Style.HorizontalAlignment);
        Assert.Equal(OfficeOpenXml.Style.ExcelVerticalAlignment.Center, cells[5, 4].Style.VerticalAlignment);
        // ARGB 255, 0, 128, 0 is saved as the hex string FF008000.
        Assert.Equal("FF008000", cells[5, 4].Style.Fill.BackgroundColor.Rgb);
        Assert.Equal(20.5, cells[6, 4].Value);
    }
}
