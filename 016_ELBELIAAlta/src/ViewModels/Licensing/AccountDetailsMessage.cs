using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Licensing;

/// <summary>
/// Shows the signed-in account, as a dialog over the current screen.
/// </summary>
public sealed class AccountDetailsMessage() : ScreenChangeMessage<AccountDetailsViewModel>(ViewContext.Any);
