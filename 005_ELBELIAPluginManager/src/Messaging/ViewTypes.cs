/*
 * Holds the string keys used as MainScreenMessage.ViewType. Senders and receivers both compare
 * these string values, so use the constants rather than retyped literals.
 */
namespace ELBELIA.PluginManager.Messaging
{
    public static class ViewTypes
    {
        public const string InstalledPlugins = "InstalledPlugins";
        public const string ActivationMethod = "ActivationMethod";
        public const string FormOverlay = "FormOverlay";
        public const string ProgressOverlay = "ProgressOverlay";
        public const string InstallPlugin = "InstallPlugin";
        public const string GoBack = "GoBack";
        public const string AboutPlugin = "AboutPlugin";
        public const string PluginCreator = "PuginCreator";
    }
}
