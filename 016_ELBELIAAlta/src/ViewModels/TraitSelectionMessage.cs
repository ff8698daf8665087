using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Shows the trait selection: either the choice of several traits (no edit type) or the editor of
/// one trait (new, copy or edit). When hidden, <see cref="SelectedTraits"/> holds the result and
/// <see cref="IsDismissed"/> tells whether the user left without accepting.
/// </summary>
[ScreenMessage]
public class TraitSelectionMessage : ScreenChangeMessage<TraitSelectionViewModel>
{
    public TraitSelectionMessage(IEnumerable<Trait>? selectedTraits, TraitEditViewModel.EditType? editType = null,
        IEnumerable<Trait>? existingTraits = null)
        : base(MelbevoViewContext.Harvest)
    {
        // The lists are copied so later changes by the caller do not reach the message.
        SelectedTraits = selectedTraits?.ToList();
        EditType = editType;
        ExistingTraits = existingTraits?.ToList();
        Type = ScreenRequestType.UserInterface;
    }

    public TraitSelectionMessage(Trait? selectedTrait, TraitEditViewModel.EditType editType, IEnumerable<Trait>? existingTraits)
        : this(new List<Trait?> { selectedTrait }!, editType, existingTraits)
    {
    }

    public TraitEditViewModel.EditType? EditType { get; }

    public IReadOnlyList<Trait>? ExistingTraits { get; }

    /// <summary>
    /// True until the user accepts a selection.
    /// </summary>
    public bool IsDismissed { get; set; } = true;

    public IReadOnlyList<Trait>? SelectedTraits { get; set; }

    protected override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }
}
