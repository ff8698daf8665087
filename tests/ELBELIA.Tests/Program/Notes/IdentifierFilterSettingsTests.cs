/*
 * Checks that the spatial screen's identifier filter settings are saved into a real SQLite map and
 * read back by a fresh view model. The map has a single string identifier, "Entry", and is wrapped
 * in a GeoMapStorageAdapter. A fake IMapStorageAccess returns that adapter as both Storage and
 * CachedStorage. Show builds a new view model and calls OnAppeared, which loads the stored
 * settings. The test changes the value and comparison, calls Ok, then shows the screen again to
 * read them back.
 */
using DorneBex.Mvvm;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.ViewModels.Spatial;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Notes;

/// <summary>The spatial screen's identifier filter settings are stored in the map and read back.</summary>
public sealed class IdentifierFilterSettingsTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-idfilter-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    private readonly IMapStorageAccess _access = A.Fake<IMapStorageAccess>();

    public IdentifierFilterSettingsTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SaveIdentifier(new Identifier("Entry", DataType.String));
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);
        // Storage and CachedStorage return the same adapter, so a write through one is visible
        // through the other.
        A.CallTo(() => _access.Storage).Returns(storage);
        A.CallTo(() => _access.CachedStorage).Returns(storage);
    }

    public void Dispose()
    {
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    private async Task<IdentifierFilterSettingsViewModel> Show()
    {
        var vm = new IdentifierFilterSettingsViewModel(_access, A.Fake<IAsyncDispatcher>(), NullLoggerFactory.Instance);
        await vm.OnAppeared(new IdentifierFilterSettingsMessage(vm));
        return vm;
    }

    [Fact]
    public async Task Ok_saves_the_filter_and_the_next_screen_reads_it_back()
    {
        var vm = await Show();
        // "Entry" is the map's only identifier, so it is the one selected. BeginsWith is the
        // comparison shown before anything has been saved.
        Assert.Equal("Entry", vm.SelectedIdentifier!.Name);
        Assert.Equal(StringFilterComparison.BeginsWith, vm.SelectedFilterComparison);

        vm.FilterValueSetting!.DisplayValue = "12";
        // The comparison is changed through the "filterType" setting, the way a user would change
        // it on screen.
        vm.Settings.OfType<SelectableMapSetting>().Single(s => s.Name == "filterType").DisplayValue = StringFilterComparison.Contains;
        var changed = false;
        // The handler is attached before Ok so the event Ok raises is caught.
        vm.SettingsChanged += (_, _) => changed = true;
        await vm.Ok();

        Assert.True(changed);
        // A second view model is built, so the values it shows come from the map, not from the
        // first instance.
        var again = await Show();
        Assert.Equal("12", again.FilterValue);
        Assert.Equal(StringFilterComparison.Contains, again.SelectedFilterComparison);
        Assert.Equal("Entry", again.SelectedIdentifier!.Name);
    }
}
