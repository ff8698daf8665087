/*
 * Checks the spatial screen's data layer against a real SQLite range/row map of 2 ranges by 3
 * rows, created in a per-test temporary folder. A faked storage access returns one storage adapter
 * as both its storage and its cached storage. It also returns a map context and a display
 * converter built from the same map info. As a result, grid cells, trait text, yield and average
 * providers all read the rows the tests write directly into the map. Yield settings come from a
 * faked settings object, and the tests' expected numbers are derived from its values. The last
 * tests cover the note-taking sequence provider's repaint event, zooming, and moving a navigator
 * to a typed position.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Services;
using DorneBex.Mvvm;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Spatial;

/// <summary>
/// The spatial screen's data over a SQLite range/row map: plot cells and trait text, yields, the map
/// statistics and the navigator move a typed plot position makes. (The screen's views, view model, field
/// mapper and heat-map colours are WPF and do not run here.)
/// </summary>
public sealed class SpatialScreenTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-spatial-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    private readonly IMapStorageAccess _access = A.Fake<IMapStorageAccess>();
    private readonly ISettings _settings = A.Fake<ISettings>();

    public SpatialScreenTests()
    {
        Directory.CreateDirectory(_folder);
        var info = new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1));
        _map = new SQLiteMapFactory().CreateMap(info, Path.Combine(_folder, "Field.hmf"));
        _map.UpdateMapInfo(info);
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);
        A.CallTo(() => _access.Storage).Returns(storage);
        A.CallTo(() => _access.CachedStorage).Returns(storage);
        A.CallTo(() => _access.MapContext).Returns(new MapProjectContext("Field", info.MapSize, MapType.RangeRow));
        A.CallTo(() => _access.PlotDisplayConverter).Returns(new PhysicalToDisplayConverter(info, null));
        // 1.5 m by 6 m plots (9 m²), standard moisture 15 %.
        A.CallTo(() => _settings.YieldSettings).Returns(new YieldSettings(75, 15, 1.5, 6));
    }

    public void Dispose()
    {
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    /// <summary>Saves a harvest of the plot: weight in grams and moisture in percent, in harvest order.</summary>
    private void Harvest(int range, int row, double grams, double? moisture)
    {
        // The plot is saved before its data. A null moisture leaves no moisture record, which is
        // how the third plot in the yield test gets a weight without a moisture reading.
        var plot = new PlotKey(range, row);
        _map.SavePlots(new[] { new Plot(range, row) }, () => { });
        _map.SaveTraitData(grams, new TraitDataKey(ReservedTraits.Weight, plot));
        if (moisture is not null) _map.SaveTraitData(moisture.Value, new TraitDataKey(ReservedTraits.Moisture, plot));
        // Successive calls number plots one after another in harvest order, so the order of
        // Harvest calls sets each plot's sequence number.
        _map.SetSequenceNumber(new Plot(range, row), NavigationOrder.Harvest);
    }

    [Fact]
    public void Each_plot_of_a_range_row_map_takes_its_cell_and_shows_the_chosen_trait_s_saved_value()
    {
        var height = new Trait("Height", DataType.Int) { Length = 3 };
        _map.SaveTrait(height);
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2), new Plot(2, 3) }, () => { });
        _map.SaveTraitData(42, new TraitDataKey("Height", new PlotKey(1, 2)));
        _map.SaveTraitData(7, new TraitDataKey("Height", new PlotKey(2, 3)));
        // Only this test needs a data extractor; it is built over the same faked access, so it
        // reads the adapter set up in the constructor.
        A.CallTo(() => _access.DataExtractor).Returns(new MapDataExtractor(_access));
        // The screen's grid provider draws this text for the attribute the user chose.
        var text = new GridPlotText(_access) { CurrentIdentifier = height };

        // Plot (1,1) has no Height value, so its text is expected to be empty, while the other two
        // show their saved numbers; on this range/row map each cell's labels are just the range
        // and row as strings.
        foreach (var (range, row, value) in new[] { (1, 1, ""), (1, 2, "42"), (2, 3, "7") })
        {
            var key = new PlotKey(range, row);
            var cell = GridSpatial.GetDisplayPlot(key, _access.MapContext, _access.PlotDisplayConverter);
            Assert.Equal((range.ToString(), row.ToString()), (cell.Item1, cell.Item2));
            Assert.Equal(value, text.GetPlotText(key));
        }
    }

    [Fact]
    public async Task A_harvested_plot_yields_from_its_weight_moisture_and_area_and_a_plot_without_harvest_none()
    {
        _map.SaveTrait(ReservedTraits.WeightTrait);
        _map.SaveTrait(ReservedTraits.MoistureTrait);
        Harvest(1, 1, 9000, 15);
        Harvest(1, 2, 9000, 20);
        Harvest(1, 3, 9000, null);
        // The yield layer reads the stored yield settings and builds its provider over the map.
        var settings = YieldSpatialSettingsViewModel.GetYieldSettings(_settings) with { RepetitiveId = null, IsForageYield = false };
        // The settings record is copied with no repetitive id and as grain rather than forage
        // yield, so the expectations below depend only on weight, moisture and plot area.
        var yields = new YieldProvider(_access.Storage, Units.Metric, settings);

        // 9 kg at standard moisture on 9 m² is 10,000 kg/ha, shown as 10 t/ha.
        Assert.Equal(10000, (await yields.GetYield(new PlotKey(1, 1)))!.Value, 6);
        // Display yield is the same value in tonnes per hectare for metric units: 10,000 / 1,000 =
        // 10.
        Assert.Equal(10, (await yields.GetDisplayYield(new PlotKey(1, 1)))!.Value, 6);
        // Wetter grain weighs less at standard moisture: 9 kg × 80 / 85.
        Assert.Equal(9 * 80.0 / 85 / 0.0009, (await yields.GetYield(new PlotKey(1, 2)))!.Value, 6);
        // No moisture reading while the map has a moisture trait, and no harvest at all: no yield.
        Assert.Null(await yields.GetYield(new PlotKey(1, 3)));
        // Plot (2,1) was never saved or harvested, and it also yields null.
        Assert.Null(await yields.GetYield(new PlotKey(2, 1)));
    }

    [Fact]
    public async Task Map_statistics_average_over_the_harvested_plots_only()
    {
        _map.SaveTrait(ReservedTraits.WeightTrait);
        _map.SaveTrait(ReservedTraits.MoistureTrait);
        // Two plots without a harvest are added, so the averages would change if they were
        // counted.
        _map.SavePlots(new[] { new Plot(2, 1), new Plot(2, 2) }, () => { });
        Harvest(1, 1, 9000, 15);
        Harvest(1, 2, 9000, 25);
        // Unlike the yield test, the provider gets the settings unmodified.
        var averages = new AverageProvider(Units.Metric, _access, YieldSpatialSettingsViewModel.GetYieldSettings(_settings));

        using var statistics = new MapStatisticsViewModel(averages, _settings);
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inline on whatever
        // thread raises PropertyChanged.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        statistics.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(statistics.YieldAverage)) done.TrySetResult(); };
        // The view model may fill in its averages after construction. The wait is skipped if the
        // average is already shown before the handler could matter, and it gives up after ten
        // seconds instead of hanging.
        if (!statistics.ShowAverageYield) await done.Task.WaitAsync(TimeSpan.FromSeconds(10));

        // The moisture average covers only the two harvested plots: (15 + 25) / 2 = 20.
        Assert.Equal(20, averages.MoistureAverage!.Value, 6);
        // (10,000 + 9,000 × 75/85 / 0.0009 kg/ha) / 2, shown in t/ha.
        var expected = (10000 + 9 * 75.0 / 85 / 0.0009) / 2 / 1000;
        // The comparison is made as text, because the view model exposes the average as a string
        // formatted to at most three decimals.
        Assert.Equal(expected.ToString("0.###"), statistics.YieldAverage);
        Assert.True(statistics.ShowAverageYield);
    }

    [Fact]
    public void Leaving_the_last_collector_piece_of_the_note_taking_sequence_repaints_its_plots()
    {
        var navigator = A.Fake<INavigator>();
        // Returning null makes the piece being left the last one in the sequence.
        A.CallTo(() => navigator.PeekNextCollectorPiece()).Returns(null);
        var provider = new NoteTakingNavigationSequenceProvider(_access, navigator, A.Fake<INoteTakingNavigator>(), A.Fake<INavigatorChangeWatcher>(),
            A.Fake<IIdentifierContext>(), A.Fake<IAsyncDispatcher>(), NullLogger<NoteTakingNavigationSequenceProvider>.Instance);
        var repainted = new List<PlotKey>();
        provider.PlotInvalidated += (_, e) => repainted.AddRange(e.InvalidatedPlots);
        var last = A.Fake<ICollectorPiece>();
        A.CallTo(() => last.Collectors).Returns(new[] { new PlotPosition(2, 3) });

        // The raised event carries the last piece and null; the provider is expected to invalidate
        // exactly that piece's collector plots.
        navigator.CurrentCollectorPieceChanged += Raise.With(new CurrentCollectorPieceChangedEventArgs(last, null));

        Assert.Equal(new[] { new PlotKey(2, 3) }, repainted);
    }

    [Fact]
    public void After_zooming_in_from_the_fitted_map_the_map_zooms_out_again()
    {
        var zoom = new ELBELIA.Alta.ViewModels.Spatial.Zoom { MaximumZoom = 10, MinimumZoom = 1 };
        // Fits the map first, then zooms in by 4 and out by 3 within limits of 1 to 10; both calls
        // must report success and end at zoom 3.
        zoom.SetZoomToExtent(2, 2);

        Assert.True(zoom.ZoomIn(4));
        Assert.True(zoom.ZoomOut(3));
        Assert.Equal(3, zoom.CurrentZoom);
    }

    [Fact]
    public async Task A_plot_position_typed_inside_the_map_or_sub_map_moves_the_screen_s_navigator_there()
    {
        // Turns off navigation sounds, so moving the navigators plays nothing.
        NavSounds.Disable = true;
        var size = _map.GetMapInfo().MapSize;
        var (start, subStart) = (new PlotPosition(1, 1), new PlotPosition(2, 2));
        // Each case pairs a navigator with a typed position. One navigator covers the whole map
        // starting at (1,1). The other covers the sub-map from (2,2) to (2,3), where the typed
        // (2,3) is given in full-map coordinates.
        foreach (var (navigator, typed) in new[]
        {
            (new Navigator(new NavigationSoundPlayer(), size, NavigationPattern.Serpentine, 1, NavigationOrder.Harvest, start, start, start,
                NavigationDirection.Up, NavigationDirection.Right, null, null), new PlotPosition(2, 3)),
            // A sub-map navigator takes the typed full-map position and lands on that same plot.
            (new Navigator(new NavigationSoundPlayer(), size, new MapDimensions(subStart, new PlotPosition(2, 3)), NavigationPattern.Serpentine, 1,
                NavigationOrder.Harvest, subStart, subStart, subStart, NavigationDirection.Up, NavigationDirection.Right, null, null), new PlotPosition(2, 3)),
        })
        {
            // The spatial screen moves the navigator manager's wrapper.
            using var manager = new NavigatorManager(NullLoggerFactory.Instance);
            // The handler is attached to manager.Navigator, the wrapper that activation creates,
            // not to the navigator passed in.
            await manager.ActivateNavigator(A.Fake<INavigationServiceProvider>(), null, navigator);
            PlotChangedEventArgs? moved = null;
            manager.Navigator.PlotChanged += (_, e) => moved = e;

            // What SpatialScreenViewModel.UserSelectedPlot does with a typed position inside the bounds.
            await manager.Navigator.MoveToAnyLocation(typed, true);

            Assert.Equal(typed, manager.Navigator.CurrentObserverPlot);
            Assert.True(moved!.IsLocationChange);
            Assert.Equal(typed, moved.CurrentObserverPlot);
        }
    }
}
