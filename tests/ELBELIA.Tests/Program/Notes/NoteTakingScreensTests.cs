/*
 * Checks the trait selection screen against a two-plot SQLite map that holds one trait, Height, of
 * type Float. The map is served through a faked storage access whose Storage and CachedStorage
 * return the same adapter. The system storage offers Height as Int plus Color. The screen is
 * expected to offer both names sorted, and to keep a preselected trait only when one of the stores
 * offers it, taking the map's definition.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.ViewModels;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Notes;

/// <summary>The screens over note taking, over a SQLite map.</summary>
public sealed class NoteTakingScreensTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-notescreens-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    private readonly IMapStorageAccess _access = A.Fake<IMapStorageAccess>();
    private readonly Trait _height = new("Height", DataType.Float) { Length = 6, Precision = 1 };

    public NoteTakingScreensTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SaveTrait(_height);
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2) }, () => { });
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);
        A.CallTo(() => _access.Storage).Returns(storage);
        A.CallTo(() => _access.CachedStorage).Returns(storage);
    }

    public void Dispose()
    {
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    [Fact]
    public async Task Trait_selection_offers_map_and_system_traits_keeps_only_offered_ones_and_refuses_more_than_30()
    {
        var system = A.Fake<ISystemStorage>();
        A.CallTo(() => system.GetAllTraits()).Returns(new List<Trait> { new("Height", DataType.Int), new("Color", DataType.String) });
        var selection = new TraitSelectionViewModel(_access, system, NullLoggerFactory.Instance);

        // The message preselects Height and Gone; Gone exists in neither the map nor the system
        // storage, so it is expected to be dropped.
        await selection.OnAppearing(new TraitSelectionMessage(new[] { new Trait("Height", DataType.Int), new Trait("Gone", DataType.Int) }));

        Assert.Equal(new[] { "Color", "Height" }, selection.Traits.Select(t => t.Name));
        var kept = Assert.Single(selection.SelectedTraits);
        // The kept Height carries the map's Float type, not the Int given by the message or by the
        // system storage.
        Assert.Equal(("Height", DataType.Float), (kept.Name, kept.DataType));
        Assert.True(selection.OkCommand.CanExecute(null));

        // Adding MaxTraits more traits on top of the kept one pushes the count past the limit,
        // which disables the OK command.
        for (var i = 0; i < TraitSelectorViewModel.MaxTraits; i++) selection.SelectedTraits.Add(new Trait("T" + i, DataType.Int));
        Assert.False(selection.OkCommand.CanExecute(null));
    }
}
