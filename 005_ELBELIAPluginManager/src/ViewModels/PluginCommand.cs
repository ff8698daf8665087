/*
 * Names the kinds of action a plugin command view model represents.
 */
namespace ELBELIA.PluginManager.ViewModels
{
    public enum PluginCommand
    {
        Uninstall,
        ToggleEnabled,
        AboutPlugin,
        Repair
    }
}
