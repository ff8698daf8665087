namespace ELBELIA.Alta.ViewModels.Setup;

/// <summary>
/// The view model of one preferences page, told its parent list when its page is created.
/// </summary>
public interface IPreferenceSetupItem : ELBELIA.Alta.Setup.IPersistableViewModel
{
}
