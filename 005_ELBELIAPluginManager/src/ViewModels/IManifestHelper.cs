/*
 * Lists the installed plugin manifests and uninstalls a given manifest.
 */
using System.Collections.Generic;
using ELBELIA.Plugins;

namespace ELBELIA.PluginManager.ViewModels
{
    public interface IManifestHelper
    {
        IEnumerable<PluginManifest> GetInstalledManifests();
        void Uninstall(PluginManifest manifest);
    }
}
