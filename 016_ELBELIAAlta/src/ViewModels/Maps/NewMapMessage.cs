/*
 * Requests the new map wizard screen in the Maps context and, on each appearing, runs the base
 * step first and then hands itself to the wizard view model.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the new map wizard.
/// </summary>
[ScreenMessage]
public class NewMapMessage : ScreenChangeMessage<NewMapViewModel>
{
    public NewMapMessage()
        : base(MelbevoViewContext.Maps)
    {
    }

    protected override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }
}
