#nullable enable
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Shows the note-taking part of the harvest navigation setup.
/// </summary>
[ScreenMessage]
public sealed class NoteTakingSetupMessage : ScreenChangeMessage<NoteTakingSetupViewModel>
{
	public NoteTakingSetupMessage() : base(ViewContext.None)
	{ }

	public NoteTakingSetupMessage(NoteTakingSetupViewModel viewModel) : base(viewModel, ViewContext.None)
	{ }
}
