using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using Xunit;

namespace ELBELIA.Tests.Program.Notes;

/// <summary>
/// List view: its rows are the plots' sequence numbers in the navigation order, read through the
/// map storage the way ListViewViewModel.PopulateRows and RetrievePlotProxyData read them (the view
/// model itself needs WPF's GridLength when built, so it cannot be constructed here).
/// </summary>
public sealed class ListViewTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-list-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;

    public ListViewTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2), new Plot(2, 1) }, () => { });
    }

    public void Dispose()
    {
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    [Fact]
    public async Task The_rows_of_a_sub_map_come_in_harvest_order_and_lead_back_to_their_plots()
    {
        foreach (var key in new[] { new PlotKey(2, 1), new PlotKey(1, 2), new PlotKey(1, 1) })
            _map.SetSequenceNumber(_map.GetPlot(key), NavigationOrder.Harvest);
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);
        var subMap = new SubMapInfo("Range 1", SubMapType.RangeRow, new PlotPosition(1, 1), new PlotPosition(1, 3));

        var rows = await storage.GetLatestSequenceNumbersForSubMap(subMap, NavigationOrder.Harvest);

        Assert.Equal(new[] { 2, 3 }, rows);
        Assert.Equal(new PlotKey(1, 2), await storage.GetPlotKey(rows[0], NavigationOrder.Harvest));
        Assert.Equal(new PlotKey(1, 1), await storage.GetPlotKey(rows[1], NavigationOrder.Harvest));
        Assert.Equal(3, await storage.GetLastSequenceNumber(NavigationOrder.Harvest));
    }
}
