/*
 * Opens the maps screen in the maps context. Each time it has appeared, reshows included, the view
 * model rereads its map list.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the maps screen.
/// </summary>
[ScreenMessage]
public class MapsMessage : ScreenChangeMessage<MapsViewModel>
{
    public MapsMessage()
        : base(MelbevoViewContext.Maps)
    {
    }

    protected override async Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
        await ViewModel!.OnAppeared(this).ConfigureAwait(false);
    }
}
