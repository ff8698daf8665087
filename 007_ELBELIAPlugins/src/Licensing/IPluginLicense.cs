using ELBELIA.Plugins;

namespace ELBELIA.Alta.Plugins.Licensing
{
    /// <summary>
    /// The licence a plugin has under the signed-in account.
    /// </summary>
    public interface IPluginLicense
    {
        PluginManifest PluginManifest { get; }

        PluginLicenseState PluginLicenseState { get; }

        string ScopeEntry { get; }
    }
}
