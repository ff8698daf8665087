/*
 * Builds a two-plot SQLite map with a Height trait and two string identifiers, Entry and Name,
 * that hold values only for plot (1,1). It then checks that the identifier manager's choice of the
 * first label identifier reaches the trait value editor. The map is wrapped in a
 * GeoMapStorageAdapter and served through a faked storage access. The project manager, the
 * identifier manager and the editor all share that access, so a change made through the manager is
 * read back by the editor from the same file. Each test instance works in its own temporary
 * folder, which is removed on dispose.
 */
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.ViewModels.NoteTaking;
using FakeItEasy;
using Xunit;

namespace ELBELIA.Tests.Program.Notes;

/// <summary>The note-taking screen's identifiers, through the program's identifier manager over a SQLite map.</summary>
public sealed class NoteTakingScreenRulesTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-notesrules-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    private readonly IMapProjectManager _project = A.Fake<IMapProjectManager>();
    private readonly Trait _height = new("Height", DataType.Int) { Length = 2 };

    public NoteTakingScreenRulesTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SaveTrait(_height);
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2) }, () => { });
        _map.SaveIdentifier(new Identifier("Entry", DataType.String));
        _map.SaveIdentifier(new Identifier("Name", DataType.String));
        // Only plot (1,1) gets identifier values, and the editor is positioned on that plot below,
        // so these are the values it is expected to show.
        _map.SaveIdentifierData("E7", new IdentifierDataKey("Entry", new PlotKey(1, 1)));
        _map.SaveIdentifierData("Alpha", new IdentifierDataKey("Name", new PlotKey(1, 1)));
    }

    public void Dispose()
    {
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    [Fact]
    public async Task The_identifier_picked_to_label_plots_is_kept_in_the_map_and_shown_for_the_editor_s_plot_and_an_unknown_one_labels_nothing()
    {
        var access = A.Fake<IMapStorageAccess>();
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);
        A.CallTo(() => access.Storage).Returns(storage);
        A.CallTo(() => access.CachedStorage).Returns(storage);
        A.CallTo(() => access.IsLoaded).Returns(true);
        A.CallTo(() => access.DataExtractor).Returns(new MapDataExtractor(access));
        A.CallTo(() => _project.MapAccess).Returns(access);
        // The manager is loaded before the editor is built and before any ChangeId1 call, reading
        // its identifiers through the access configured above.
        using var ids = new IdentifierManager(_project);
        await ids.Load();
        var navigator = A.Fake<INoteTakingNavigator>();
        var editor = new NoteTakingTraitValueViewModel(access, navigator, ids, A.Fake<IBackupLog>());
        // Points the editor at plot (1,1), whose identifier values GetId1Value reads afterwards.
        await editor.Update(new PlotPosition(1, 1), _height, navigator);

        await ids.ChangeId1("Name");
        Assert.Equal("Alpha", await editor.GetId1Value());
        // The choice is also kept in the map file as the ID1 setting, read back here straight from
        // the storage.
        Assert.Equal("Name", _map.GetSetting(ReservedSettings.ID1, s => s));
        await ids.ChangeId1("Entry");
        Assert.Equal("E7", await editor.GetId1Value());

        // A name the map does not hold leaves Id1 null and the editor's label empty, rather than
        // throwing.
        await ids.ChangeId1("Nothing");
        Assert.Null(ids.Id1);
        Assert.Equal(string.Empty, await editor.GetId1Value());
    }
}
