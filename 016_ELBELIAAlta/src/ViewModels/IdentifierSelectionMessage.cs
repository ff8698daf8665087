/*
 * A screen message for the Harvest view context that, after the base appearance work, hands itself
 * to the identifier selection view model so that it can load its identifiers.
 */
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Shows the identifier selection of the plot screens.
/// </summary>
public class IdentifierSelectionMessage : ScreenChangeMessage<IdentifierSelectionViewModel>
{
    public IdentifierSelectionMessage()
        : base(MelbevoViewContext.Harvest)
    {
    }

    protected override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        // ViewModel is expected to be set by the base step.
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }
}
