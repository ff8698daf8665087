using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using Xunit;

namespace ELBELIA.Tests.Program.Notes;

/// <summary>
/// Combined observations over a SQLite map. The observation editor (CombineObservationViewModel) cannot be made on
/// Linux (its Create loads PresentationFramework), so this goes through the map storage the way its Save and
/// UpdateCurrentValue do: one trait data key per plot (trait name, RepetitiveId.None, plot key), saved in a transaction.
/// </summary>
public sealed class CombineObservationsTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-combine-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    private readonly IGeoMapStorage _storage;

    public CombineObservationsTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SaveTrait(new Trait("Count", DataType.Integer) { Length = 6 });
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2) }, () => { });
        _storage = new GeoMapStorageAdapter(_map, default);
    }

    public void Dispose()
    {
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    [Fact]
    public async Task Two_plots_observations_are_kept_each_for_its_plot_and_a_cleared_one_is_removed()
    {
        TraitDataKey Key(int row) => new("Count", RepetitiveId.None, new PlotKey(new PlotPosition(1, row)));

        await _storage.DoInTransaction(_ => _storage.SavePlotData(12, Key(1)));
        await _storage.DoInTransaction(_ => _storage.SavePlotData(7, Key(2)));
        Assert.Equal(new[] { 12, 7 }, new[] { (await _storage.GetPlotData(Key(1)))!.Value, (await _storage.GetPlotData(Key(2)))!.Value }.Select(Convert.ToInt32));

        await _storage.DoInTransaction(_ => _storage.DeletePlotData(Key(1)));
        Assert.Null((await _storage.GetPlotData(Key(1)))?.Value);
        Assert.Equal(7, Convert.ToInt32((await _storage.GetPlotData(Key(2)))!.Value));
    }
}
