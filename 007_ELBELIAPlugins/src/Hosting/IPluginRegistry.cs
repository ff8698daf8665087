/*
 * Keeps registered plugins and their services, with lookups by interface instance or by type and
 * filters on enabled or loaded state. Plugins and services enter through RegisterPlugin and
 * RegisterService, and PluginAdded and ServiceAdded announce registrations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELBELIA.Devices;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Plugins.Hosting
{
    public interface IPluginRegistry : IDisposable
    {
        event EventHandler<PluginRegistrationEventArgs> PluginAdded;
        event EventHandler<PluginServiceRegistrationEventArgs> ServiceAdded;

        IPlugin<T> FindPluginByInterface<T>(T pluginInterface) where T : class, IEnableable;
        IPlugin FindPluginByInterface(object pluginInterface);

        ReadOnlyCollection<IPlugin> RegisteredPlugins { get; }
        ReadOnlyCollection<IPluginService> RegisteredServices { get; }

        /// <summary>
        /// Both filters default to false, so a bare call asks for neither enabled nor loaded state.
        /// </summary>
        IList<IPlugin<T>> GetPlugins<T>(bool requireEnabledPlugin = false, bool requireLoadedPlugin = false) where T : class, IEnableable;

        IPluginService<T> FindServiceForPlugin<T>(IPlugin plugin) where T : class;
        IPluginService FindServiceForPlugin(IPlugin plugin);
        /// <summary>
        /// This overload is scoped to one plugin. The next one spans all plugins, with an optional
        /// enabled filter.
        /// </summary>
        IList<IPluginService<TService>> GetServices<TService>(IPlugin plugin) where TService : class;
        IList<IPluginService<T>> GetServices<T>(bool requireEnabledPlugin = false) where T : class;

        void RegisterPlugin<T>(IPlugin<T> plugin) where T : class, IEnableable;
        void RegisterService<T>(IPluginService<T> service) where T : class;
    }
}
