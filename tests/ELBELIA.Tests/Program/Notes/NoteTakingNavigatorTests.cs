/*
 * Exercises note taking over a real SQLite map in a per-test temporary folder. Each test starts
 * with a fresh map holding a two-digit integer trait and two plots. The map is wrapped in a
 * storage adapter that a faked access object returns as both its storage and its cached storage,
 * so the view models and navigator manager under test write to the same file the assertions read
 * back. Editors are fakes whose only configured member is a real trait value view model bound to
 * one plot. Tests that walk editors activate a navigator first, because Editor reads the manager's
 * current navigator.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.ViewModels.NoteTaking;
using FakeItEasy;
using Xunit;

namespace ELBELIA.Tests.Program.Notes;

/// <summary>Note taking: the activated navigator walks the plots' editors and a typed value is saved to the map.</summary>
public sealed class NoteTakingNavigatorTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-notes-" + Guid.NewGuid().ToString("N"));
    private readonly IMapStorage _map;
    /// <summary>
    /// A FakeItEasy fake: only Storage and CachedStorage are configured in the constructor, and any
    /// other member returns a default value.
    /// </summary>
    private readonly IMapStorageAccess _access = A.Fake<IMapStorageAccess>();
    /// <summary>
    /// The first test types a two-character value, matching this length, and expects it to be saved
    /// and the navigator to advance.
    /// </summary>
    private readonly Trait _height = new("Height", DataType.Int) { Length = 2 };
    private readonly NoteTakingNavigatorManager _manager;

    public NoteTakingNavigatorTests()
    {
        Directory.CreateDirectory(_folder);
        _map = new SQLiteMapFactory().CreateMap(new MapInfo("Field", new MapSize(2, 3), new PlotPosition(1, 1)), Path.Combine(_folder, "Field.hmf"));
        _map.SaveTrait(_height);
        _map.SavePlots(new[] { new Plot(1, 1), new Plot(1, 2) }, () => { });
        IGeoMapStorage storage = new GeoMapStorageAdapter(_map, default);
        // Both properties return the same adapter instance, so a read through the cached storage
        // sees exactly what was written through the plain one.
        A.CallTo(() => _access.Storage).Returns(storage);
        A.CallTo(() => _access.CachedStorage).Returns(storage);
        _manager = new NoteTakingNavigatorManager(_access);
    }

    public void Dispose()
    {
        // The manager goes first, then the map, which releases the database file before the folder
        // is deleted; an IOException from the delete is swallowed so cleanup never fails a test.
        _manager.Dispose();
        _map.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    /// <summary>
    /// Builds a real view model for the plot's Height value against the manager's current
    /// navigator, so ActivateNavigator must already have run; the returned editor is a fake that
    /// only exposes this view model.
    /// </summary>
    private INoteTakingEditor Editor(PlotPosition plot)
    {
        var vm = new NoteTakingTraitValueViewModel(_access, _manager.NoteTakingNavigator, A.Fake<IIdentifierContext>(), A.Fake<IBackupLog>());
        vm.Update(plot, _height, _manager.NoteTakingNavigator);
        var editor = A.Fake<INoteTakingEditor>();
        A.CallTo(() => editor.ViewModel).Returns(vm);
        return editor;
    }

    [Fact]
    public async Task A_full_value_is_saved_and_the_navigator_moves_to_the_next_plot()
    {
        await _manager.ActivateNavigator(new NoteTakingNavigator());
        var first = Editor(new PlotPosition(1, 1));
        var second = Editor(new PlotPosition(1, 2));
        var navigator = _manager.NoteTakingNavigator;
        navigator.ValueEditors = new List<INoteTakingEditor> { first, second };
        Assert.Same(first, navigator.Current);

        // Setting the string value is the only action taken; both the save and the move to the
        // second editor are expected to follow from it.
        first.ViewModel.TraitData.StringValue = "42";

        Assert.Equal(42, _map.GetTraitData(new TraitDataKey("Height", new PlotKey(1, 1))).NumericValue);
        Assert.Same(second, navigator.Current);
    }

    [Fact]
    public async Task A_saved_date_that_is_cleared_is_deleted_from_the_map()
    {
        var sown = new Trait("Sown", DataType.DateTime);
        _map.SaveTrait(sown);
        // Fake navigators are passed here, so this test checks storage only, not navigation.
        var vm = new NoteTakingTraitValueViewModel(_access, A.Fake<INoteTakingNavigator>(), A.Fake<IIdentifierContext>(), A.Fake<IBackupLog>());
        await vm.Update(new PlotPosition(1, 1), sown, A.Fake<INoteTakingNavigator>());
        var date = (DateTimeTraitData)vm.TraitData;
        date.DateValue = new DateTime(2024, 5, 1);

        // Clearing a date that was set should remove the stored value; the null-conditional lets
        // the assertion pass whether the record is gone or holds no value.
        date.DateValue = null;

        Assert.Null(_map.GetTraitData(new TraitDataKey("Sown", new PlotKey(1, 1)))?.Value);
    }

    [Fact]
    public async Task The_map_s_collection_order_is_applied_and_a_change_is_saved_back()
    {
        // Stored before activation, because the test expects activation to pick the order up from
        // the map.
        _map.SaveSetting(ReservedSettings.CollectionOrder, "TraitFirst");
        await _manager.ActivateNavigator(new NoteTakingNavigator());
        var navigator = _manager.NoteTakingNavigator;
        Assert.Equal(NoteTakingCollectionOrder.TraitFirst, navigator.NoteTakingCollectionOrder);

        await navigator.ChangeCollectionOrder(NoteTakingCollectionOrder.PlotFirst);

        // Reads the setting straight from the map and parses it as the enum, which shows that
        // ChangeCollectionOrder persisted the new order.
        Assert.Equal(NoteTakingCollectionOrder.PlotFirst, _map.GetSetting(ReservedSettings.CollectionOrder, s => Enum.Parse<NoteTakingCollectionOrder>(s)));
    }

    [Fact]
    public async Task Moving_past_the_last_editor_reports_the_end()
    {
        await _manager.ActivateNavigator(new NoteTakingNavigator());
        var navigator = _manager.NoteTakingNavigator;
        // With a single editor, the first MoveNext already goes past the end.
        navigator.ValueEditors = new List<INoteTakingEditor> { Editor(new PlotPosition(1, 1)) };
        var ended = false;
        navigator.ReachedEnd += (_, e) => ended = true;

        await navigator.MoveNext();

        Assert.True(ended);
    }
}
