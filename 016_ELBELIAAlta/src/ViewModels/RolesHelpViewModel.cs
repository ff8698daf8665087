/*
 * Transient view model for the roles help screen; its lazily created CloseCommand asks the owning
 * message to hide the screen.
 */
namespace ELBELIA.Alta.ViewModels;

[DorneBex.Core.Injectable(DorneBex.Core.InjectAs.Transient)]
public class RolesHelpViewModel :
	DorneBex.Mvvm.ViewModel.ScreenViewModel<RolesHelpMessage>
{
	CommunityToolkit.Mvvm.Input.AsyncRelayCommand _closeCommand;
	public CommunityToolkit.Mvvm.Input.AsyncRelayCommand CloseCommand => _closeCommand ??=
		new(Close);

	System.Threading.Tasks.Task Close() =>
		Message.TryHide();
}
