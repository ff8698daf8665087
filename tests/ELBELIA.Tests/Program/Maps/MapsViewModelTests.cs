/*
 * Exercises the map view models against a FileMapProjectManager whose folder holds the map files.
 * These cover the import screen with a registry of import services, the new-map wizard and its
 * steps, the copy screen, and the maps screen that answers a selection message. Each test creates
 * maps through a view model, or writes an import file into the folder first. It then reopens the
 * map with OpenMapProject and reads its size, plots, identifiers and data back from storage. The
 * import tests check both the completed-import list and the stored contents.
 */
using DorneBex.Core.Csv;
using DorneBex.Core.IO;
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Helpers;
using ELBELIA.Alta.ViewModels.Maps;
using JS.Common.Csv;
using Microsoft.Extensions.Logging.Abstractions;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Xunit;
using IMapImportServiceProvider = ELBELIA.Alta.Plugins.IMapImportServiceProvider;

namespace ELBELIA.Tests.Program.Maps;

/// <summary>The maps screens' jobs over map files: import, new map, sub-map, copy.</summary>
public sealed class MapsViewModelTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so every test has its own manager, which is disposed in
    /// Dispose.
    /// </summary>
    private readonly FileMapProjectManager _projects = new();

    public MapsViewModelTests()
    {
        // The tests write their import files into this folder before importing, so it must exist.
        Directory.CreateDirectory(_projects.Folder);
    }

    public void Dispose() => _projects.Dispose();

    private ImportMapViewModel CreateImportScreen(params IMapImportServiceProvider[] services)
    {
        // The one registry fills both registry parameters of the screen.
        var registry = new ImportServiceRegistry(services);
        return new ImportMapViewModel(_projects, registry, registry, NullLoggerFactory.Instance);
    }

    private async Task<MapInfo> ReadMapInfo(MapProjectIdentifier id)
    {
        // SubMapIdentifier.None opens the whole map, and the access is disposed once the info is
        // read.
        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        return await access.Storage.GetMapInfo();
    }

    [Fact]
    public async Task CsvFileImportedThroughTheImportScreenBecomesAMapWithItsPlotsAndColumns()
    {
        var file = Path.Combine(_projects.Folder, "Trial.csv");
        // The rows cover ranges 1 to 3 and rows 1 to 2, with entries A to F in range-then-row
        // order.
        File.WriteAllLines(file, new[] { "Range,Row,Entry", "1,1,A", "1,2,B", "2,1,C", "2,2,D", "3,1,E", "3,2,F" });
        // Both services are registered, so the screen has to pick one for the file.
        var screen = CreateImportScreen(new BuiltIn2DMapImportService(NullLoggerFactory.Instance), new BuiltInCsvImportService(NullLoggerFactory.Instance));

        await screen.Import(new[] { new FilePath(file) }, isSmartImport: true);

        var id = Assert.Single(screen.CompletedImports);
        // The map is named after the file, without its extension.
        Assert.Equal("Trial", id.Name);
        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        var mapInfo = await access.Storage.GetMapInfo();
        Assert.Equal(3, mapInfo.MapSize.RangesDeep);
        Assert.Equal(2, mapInfo.MapSize.RowsWide);
        var converter = new PhysicalToDisplayConverter(mapInfo);
        // The display position is converted to a physical one before the key is built. Range 2,
        // row 2 holds D in the file.
        var key = new PlotKey(converter.CalculatePhysicalPosition(new PlotPosition(2, 2)));
        Assert.NotNull(await access.Storage.GetPlot(key));
        Assert.Equal("D", (await access.Storage.GetIdentifierData(new IdentifierDataKey("Entry", key))).Value);
    }

    [Fact]
    public async Task CsvFileWithMoreThanFiveBadRowsIsImportedAndItsErrorCountIsShown()
    {
        var file = Path.Combine(_projects.Folder, "Trial.csv");
        // Row 9 is a third row value, so the map is three rows wide and row 9 falls outside it.
        File.WriteAllLines(file, new[] { "Range,Row,Entry", "1,1,A", "1,2,B", "2,1,C", "2,2,D" }.Concat(Enumerable.Repeat("1,9,X", 3)).Concat(Enumerable.Repeat("2,9,X", 3)));
        // Only the CSV service is registered for this file.
        var screen = CreateImportScreen(new BuiltInCsvImportService(NullLoggerFactory.Instance));
        var errors = new List<string>();
        EventHandler<NotificationEventArgs<ToastNotification>> handler = (_, e) =>
        {
            if (e.Notification.Severity == NotificationSeverity.Error) errors.Add(e.Notification.Message);
        };
        // NotificationHub's event is static. The handler is removed in finally so it does not
        // collect toasts from other tests.
        NotificationHub.ToastNotificationRequest += handler;
        try
        {
            await screen.Import(new[] { new FilePath(file) }, isSmartImport: true);
        }
        finally
        {
            NotificationHub.ToastNotificationRequest -= handler;
        }

        Assert.Single(screen.CompletedImports);
        // Three "1,9" rows and three "2,9" rows give 6 errors. They arrive in one error toast, and
        // the map is still created.
        Assert.Equal(string.Format(Resource.Import_file_contained__0__errors__Import_may_have_been_invalid_, 6), Assert.Single(errors));
    }

    [Fact]
    public async Task TwoDimensionalFileWhoseCellHoldsAnExtraValueIsStillImported()
    {
        // The last line of the file is range 1; its cells set the identifier count (two). A cell of range 2 holds three.
        var file = Path.Combine(_projects.Folder, "Grid.txt");
        File.WriteAllLines(file, new[] { "1,A,X 2,B", "3,C 4,D" });
        var screen = CreateImportScreen(new BuiltIn2DMapImportService(NullLoggerFactory.Instance));

        await screen.Import(new[] { new FilePath(file) }, isSmartImport: true);

        var id = Assert.Single(screen.CompletedImports);
        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        // Range 2's first cell "1,A,X" holds three values; its second value, A, lands under "Id 2"
        // at range 2, row 1.
        Assert.Equal("A", (await access.Storage.GetIdentifierData(new IdentifierDataKey("Id 2", new PlotKey(new PlotPosition(2, 1))))).Value);
    }

    [Fact]
    public async Task RangeRowLineWithoutARangeIsSkippedOnImportAsWhenSizingTheMap()
    {
        var file = Path.Combine(_projects.Folder, "Trial.csv");
        // The file is empty; the rows come from the CsvPayload passed to MapImport.
        File.WriteAllText(file, string.Empty);
        // The last row has no range or row, as a totals line would.
        var lines = new List<IList<string>> { new[] { "1", "1", "A" }, new[] { "1", "2", "B" }, new[] { "", "", "Total" } };
        var importer = new MapImport(new CsvExtraction(new CsvPayload(new[] { "Range", "Row", "Entry" }, lines), null), NullLogger<MapImport>.Instance)
        {
            ImportFile = file,
            MapName = "Trial",
        };
        // This sets importer.MapInfo, which CreateNewMap needs next.
        importer.GetImportFileInfo();

        // The import runs as the new map's fill step, with the storage and progress that
        // CreateNewMap passes to it.
        var id = await _projects.CreateNewMap(new CreateMapRequest(importer.MapInfo, null, (storage, progress) => importer.ImportRangeRow(storage, null!, null!, progress)));

        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        // B at range 1, row 2 being stored shows the blank row did not stop the import.
        Assert.Equal("B", (await access.Storage.GetIdentifierData(new IdentifierDataKey("Entry", new PlotKey(1, 2)))).Value);
    }

    [Fact]
    public async Task FileNoServiceTakesIsSkippedAndTheScreenGoesOn()
    {
        var screen = CreateImportScreen(new BuiltInCsvImportService(NullLoggerFactory.Instance));

        // The CSV service does not take a .shp file, so nothing is imported and no import is left
        // current.
        await screen.Import(new[] { new FilePath(Path.Combine(_projects.Folder, "field.shp")) }, isSmartImport: true);

        Assert.Empty(screen.CompletedImports);
        Assert.Null(screen.CurrentImport);
    }

    [Fact]
    public async Task ShapefileGroupImportedThroughTheImportScreenBecomesAMap()
    {
        var file = Path.Combine(_projects.Folder, "Field.shp");
        var features = new List<IFeature>();
        var geometry = new GeometryFactory();
        // Four North points form a 2 by 2 block, and one South point sits at range 5, row 5.
        foreach (var (range, row, group) in new[] { (1, 1, "North"), (1, 2, "North"), (2, 1, "North"), (2, 2, "North"), (5, 5, "South") })
        {
            // x moves with the row and y with the range, 0.001 degrees per step.
            features.Add(new Feature(geometry.CreatePoint(new Coordinate(-93.0 + row * 0.001, 42.0 + range * 0.001)),
                new AttributesTable { { "Range", range }, { "Row", row }, { "GroupName", group }, { "Entry", $"E{range}{row}" } }));
        }

        NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(features, file);
        var screen = CreateImportScreen(new BuiltInShpImportService(NullLoggerFactory.Instance));

        await screen.Import(new[] { new FilePath(file) }, isSmartImport: true);

        var mapInfo = await ReadMapInfo(Assert.Single(screen.CompletedImports));
        Assert.Equal(2, mapInfo.MapSize.RangesDeep);
        // A 2 by 2 map shows the size was not taken from the largest range and row over all five
        // features.
        Assert.Equal(2, mapInfo.MapSize.RowsWide);
    }

    private async Task<NewMapViewModel> StartNewMap(string name, NewMapType type)
    {
        var wizard = new NewMapViewModel(_projects, NullLoggerFactory.Instance);
        // The wizard must be initialized before its Selection page is filled in.
        await wizard.Initialize();
        wizard.Selection.MapName = name;
        wizard.Selection.MapType = type;
        // Next leaves the Selection page for the step that matches the chosen map type.
        await wizard.Next();
        return wizard;
    }

    [Fact]
    public async Task NewRangeRowMapIsCreatedWithItsSizeStartAndRangeRowIdentifier()
    {
        var wizard = await StartNewMap("Plots", NewMapType.RangeRow);
        Assert.Same(wizard.RangeRow, wizard.CurrentStep);
        wizard.RangeRow.RangesDeep = 4;
        wizard.RangeRow.RowsWide = 6;
        wizard.RangeRow.StartingRange = 101;
        // With a valid size, Next reaches the Create step.
        await wizard.Next();
        Assert.Same(wizard.Create, wizard.CurrentStep);

        var id = await wizard.CreateMap();

        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        var mapInfo = await access.Storage.GetMapInfo();
        Assert.Equal((4, 6, 101), (mapInfo.MapSize.RangesDeep, mapInfo.MapSize.RowsWide, mapInfo.StartPlotPosition.Range));
        // Creating a range-row map adds the reserved range-row identifier.
        Assert.Contains(await access.Storage.GetAllIdentifiers(), i => i.Name == ReservedIdentifiers.RangeRowIdentifier.Name);
    }

    [Fact]
    public async Task NewFourRowMapIsTwiceAsWideWithImaginaryRowsLabelledX()
    {
        var wizard = await StartNewMap("Four", NewMapType.FourRow);
        // Asking for 2 ranges by 3 rows must give a map 6 rows wide.
        wizard.FourRow.RangesDeep = 2;
        wizard.FourRow.RowsWide = 3;
        await wizard.Next();

        var id = await wizard.CreateMap();

        using var access = await _projects.OpenMapProject(id, SubMapIdentifier.None);
        Assert.Equal(6, (await access.Storage.GetMapInfo()).MapSize.RowsWide);
        var label = await access.Storage.GetIdentifierData(new IdentifierDataKey("RangeRow", new PlotKey(1, 2)));
        // Row 2 of range 1 is an imaginary row: its label ends in "x" and its plot is inactive.
        Assert.EndsWith("x", (string)label.Value);
        Assert.Equal(PlotStatus.Inactive, (await access.Storage.GetPlot(new PlotKey(1, 2))).Status);
    }

    [Fact]
    public async Task WizardStaysOnTheFirstPageForANameAMapHasOrAnInvalidSize()
    {
        // The first map takes the name "Taken".
        await (await StartNewMap("Taken", NewMapType.RangeRow)).CreateMap();

        var again = await StartNewMap("Taken", NewMapType.RangeRow);
        // A name already in use keeps the wizard on Selection and sets an error message.
        Assert.Same(again.Selection, again.CurrentStep);
        Assert.NotEmpty(again.Selection.ErrorMessage);

        var tooLarge = await StartNewMap("Other", NewMapType.RangeRow);
        // 1000 ranges deep is not accepted, so Next stays on the RangeRow step.
        tooLarge.RangeRow.RangesDeep = 1000;
        await tooLarge.Next();
        Assert.Same(tooLarge.RangeRow, tooLarge.CurrentStep);
    }

    [Fact]
    public async Task SubMapIsSavedInItsParentMapAndMustLieInsideIt()
    {
        var parent = await StartNewMap("Parent", NewMapType.RangeRow);
        parent.RangeRow.RangesDeep = 5;
        parent.RangeRow.RowsWide = 5;
        await parent.Next();
        var parentId = await parent.CreateMap();

        var wizard = await StartNewMap("Corner", NewMapType.Submap);
        await wizard.Next();
        Assert.Same(wizard.Submap, wizard.CurrentStep);
        // Ending range 9 lies beyond the parent's 5 ranges, so Validate fails.
        wizard.Submap.EndingRange = 9;
        Assert.False(wizard.Submap.Validate());
        // Range 2, plot 3 lies inside the 5 by 5 parent.
        wizard.Submap.EndingRange = 2;
        wizard.Submap.EndingPlot = 3;
        await wizard.Next();
        await wizard.CreateMap();

        using var access = await _projects.OpenMapProject(parentId, SubMapIdentifier.None);
        // The sub-map is stored in the parent map's own storage.
        var subMap = Assert.Single(await access.Storage.GetAllSubMapInfo());
        Assert.Equal(("Corner", 2, 3), (subMap.Name, subMap.EndPlotPosition.Range, subMap.EndPlotPosition.Row));
    }

    [Fact]
    public async Task CopiedMapHasTheSourcesSizeVisitedPlotsAndIdentifierData()
    {
        var wizard = await StartNewMap("Source", NewMapType.RangeRow);
        wizard.RangeRow.RangesDeep = 2;
        wizard.RangeRow.RowsWide = 2;
        await wizard.Next();
        var sourceId = await wizard.CreateMap();
        // The block disposes the source project before the copy reads it.
        using (var source = await _projects.OpenMapProject(sourceId, SubMapIdentifier.None))
        {
            await source.Storage.SaveIdentifier(new Identifier("Entry", DataType.String));
            // Plot 2,1 is saved as active, so the copy has a visited plot to carry over.
            await source.Storage.SavePlot(new Plot(2, 1) { Status = PlotStatus.Active });
            await source.Storage.SaveIdentifierData("B7", new IdentifierDataKey("Entry", new PlotKey(2, 1)));
        }

        var copy = new CopyMapViewModel(_projects, NullLoggerFactory.Instance);
        copy.Initialize(await _projects.GetMap(sourceId));
        // The copy uses the name and description the screen proposes after Initialize.
        var copyId = await copy.CopyMap(copy.SourceMap!, copy.NewMapName, copy.Description);

        // The proposed name differs from the source's name.
        Assert.NotEqual("Source", copyId.Name);
        using var target = await _projects.OpenMapProject(copyId, SubMapIdentifier.None);
        Assert.Equal(2, (await target.Storage.GetMapInfo()).MapSize.RowsWide);
        Assert.Equal(PlotStatus.Active, (await target.Storage.GetPlot(new PlotKey(2, 1))).Status);
        Assert.Equal("B7", (await target.Storage.GetIdentifierData(new IdentifierDataKey("Entry", new PlotKey(2, 1)))).Value);
    }

    [Fact]
    public async Task MapPickedOnTheMapsScreenIsHandedToTheHarvestThatAskedForIt()
    {
        var created = await StartNewMap("Picked", NewMapType.RangeRow);
        // Next moves past the RangeRow step with its default size.
        await created.Next();
        await created.CreateMap();
        // The registries are empty; this screen only lists and picks maps here.
        var screen = new MapsViewModel(_projects, new ImportServiceRegistry(), new ImportServiceRegistry(), NullLoggerFactory.Instance);
        var selection = new MapSelectionMessage();

        // OnAppeared receives the message that the pick is later written into.
        await screen.OnAppeared(selection);
        screen.SelectedMap = Assert.Single(screen.Maps);
        await screen.SelectMapCommand.ExecuteAsync(null);

        Assert.Equal("Picked", selection.SelectedMapContext!.SystemMapInfo.Name);
        // No sub-map was chosen, so SubMapInfo stays null.
        Assert.Null(selection.SelectedMapContext.SubMapInfo);
    }
}
