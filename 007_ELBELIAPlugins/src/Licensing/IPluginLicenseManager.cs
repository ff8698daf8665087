using System;
using System.Threading.Tasks;
using ELBELIA.Plugins;

namespace ELBELIA.Alta.Plugins.Licensing
{
    /// <summary>
    /// Answers which platform is licensed and whether a plugin's licence is active;
    /// CheckLicenseValidity throws PluginNotLicensedException when it is not.
    /// </summary>
    public interface IPluginLicenseManager
    {
        DorneBex.Licensing.Platform CurrentPlatform { get; }

        bool DemoEnabled { get; }

        event EventHandler<AsyncEventArgs> PluginScopesUpdated;

        Task<IPluginLicense> GetLicense(PluginManifest pluginManifest);

        Task CheckLicenseValidity(PluginManifest pluginManifest);

        bool IsFeatureEnabled(string featureName);
    }
}
