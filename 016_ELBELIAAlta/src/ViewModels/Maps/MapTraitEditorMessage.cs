/*
 * Opens the trait editor as a user-interface screen in the harvest context, carrying the trait to
 * edit to its view model.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the editor of a trait of the active map.
/// </summary>
[ScreenMessage]
public class MapTraitEditorMessage : ScreenChangeMessage<MapTraitEditorViewModel>
{
    public MapTraitEditorMessage(Trait selectedTrait)
        : base(MelbevoViewContext.Harvest)
    {
        SelectedTrait = selectedTrait;
        Type = ScreenRequestType.UserInterface;
    }

    public Trait SelectedTrait { get; }

    protected override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        // This runs on reshows too, so each appearance reloads the editor from the trait and drops
        // edits that were not saved.
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }
}
