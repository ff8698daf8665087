using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Licensing;

/// <summary>
/// Shows the licences assigned to the signed-in account, as a dialog over the current screen.
/// </summary>
public sealed class SelectLicenseMessage() : ScreenChangeMessage<SelectLicenseViewModel>(ViewContext.Any);
