namespace ELBELIA.Alta.ViewModels.Setup;

/// <summary>
/// The pages of the setup screen.
/// </summary>
public enum SetupScreens
{
    None,
    Plugins,
    Preferences,
    Traits,
    About
}
