/*
 * Exercises two trait editors. TraitEditViewModel is set up for a new trait against a list of
 * existing traits. It refuses a name that is blank or already taken, and it saves a valid trait to
 * system storage only. The Recorder proxies log each storage call so the tests can inspect them.
 * Both editors must keep accepting pick-list values after a blank entry.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Maps;
using FakeItEasy;
using JS.Common.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.AltaCore;

public class TraitEditTests
{
    /// <summary>
    /// Replaced by every NewTraitEditor call, so each test reads the recorders behind the editor it
    /// has just built.
    /// </summary>
    private Recorder<ISystemStorage> _systemStorage;
    private Recorder<IMapStorage> _mapStorage;

    private TraitEditViewModel NewTraitEditor(params Trait[] existingTraits)
    {
        Recorder<ILogger>.Create(out var logger);
        _systemStorage = Recorder<ISystemStorage>.Create(out var systemStorage);
        _mapStorage = Recorder<IMapStorage>.Create(out var mapStorage);
        var editor = new TraitEditViewModel(logger, systemStorage, mapStorage);
        editor.Setup(TraitEditViewModel.EditType.New, null, existingTraits.ToList());
        return editor;
    }

    /// <summary>
    /// The rows give an empty name, a whitespace-only name and the name of the existing trait; each
    /// one counts as not free.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("Height")]
    public void A_new_trait_without_a_free_name_is_refused(string name)
    {
        var editor = NewTraitEditor(new Trait("Height", "Height", DataType.Float));

        editor.Name = name;

        Assert.True(editor.IsNameInvalid);
        Assert.False(editor.CanSave());
        // Save throws when the editor would refuse the name, and no SaveTrait call reaches system
        // storage.
        Assert.Throws<InvalidOperationException>(() => editor.Save());
        Assert.Empty(_systemStorage.CallsTo(nameof(ISystemStorage.SaveTrait)));
    }

    [Fact]
    public void A_new_trait_with_a_free_name_is_saved_to_the_system_storage()
    {
        var editor = NewTraitEditor(new Trait("Height", "Height", DataType.Float));

        editor.Name = "Lodging";
        editor.Length = 20;
        editor.DefaultTraitValue = "none";
        var trait = editor.Save();

        Assert.Equal("Lodging", trait.Name);
        Assert.Equal(20, trait.Length);
        Assert.Equal("none", trait.DefaultValue);
        // The returned trait is the same object passed as the first argument of the single
        // SaveTrait call.
        Assert.Same(trait, Assert.Single(_systemStorage.CallsTo(nameof(ISystemStorage.SaveTrait)))[0]);
        // A new system trait must not be written to map storage.
        Assert.Empty(_mapStorage.CallsTo(nameof(IMapStorage.SaveTrait)));
    }

    [Fact]
    public void A_list_with_a_blank_entry_still_takes_further_values()
    {
        var editor = NewTraitEditor();
        editor.IsListTrait = true;
        editor.Length = 20;

        // A blank default value is added as a list entry of its own and must not stop the add
        // command for later values.
        editor.DefaultTraitValue = "";
        editor.AddDefaultValueCommand.Execute(null);
        editor.DefaultTraitValue = "Low";
        editor.AddDefaultValueCommand.Execute(null);

        Assert.Equal(new[] { "", "Low" }, editor.PickListValues.Select(item => item.Value));
    }

    [Fact]
    public async Task A_map_pick_list_with_a_blank_entry_saves_a_further_value()
    {
        // The name is built on Trait.PickListPrefix, and the list starts with one blank value.
        var trait = new Trait(Trait.PickListPrefix + "Lodging", "Lodging", DataType.String) { PickListValues = new List<string> { "" } };
        var editor = new MapTraitEditorViewModel(A.Fake<IMapStorageAccess>(), NullLoggerFactory.Instance);
        editor.Edit(trait);

        editor.DefaultValue = "Low";
        await editor.Save();

        // Save writes into the trait's own list, keeping the blank entry ahead of the new value.
        Assert.Equal(new[] { "", "Low" }, trait.PickListValues);
    }
}
