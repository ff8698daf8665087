/*
 * A typed view of one plugin kind: all plugins, the loaded ones, their interfaces and a load
 * event.
 */
using System.Collections.Generic;
using ELBELIA.Devices;

namespace ELBELIA.Plugins.Hosting
{
    public interface IPluginRegistryPluginFacade<T> : IPluginLoadNotifier
        where T : class, IEnableable
    {
        IList<IPlugin<T>> LoadedPlugins { get; }
        IList<T> Interfaces { get; }
        IList<IPlugin<T>> Plugins { get; }
    }
}
