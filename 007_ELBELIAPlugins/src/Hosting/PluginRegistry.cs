using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELBELIA.Alta.Properties;
using ELBELIA.Plugins.Services;
using ELBELIA.Devices;
using JS.Common.Logging;
using System.Linq;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// Provides a centralized registry of plugins and their services.
    /// </summary>
    public sealed class PluginRegistry : IPluginRegistry, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="PluginRegistry" />.
        /// </summary>
        /// <param name="logger">The logger on which to log.</param>
        public PluginRegistry(ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _logger   = logger;
            _plugins  = new List<IPlugin>();
            _services = new List<IPluginService>();
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Identifies when a new plugin gets added to the registry.
        /// </summary>
        public event EventHandler<PluginRegistrationEventArgs> PluginAdded;

        /// <summary>
        /// Identifies when a new service is added to the registry.
        /// </summary>
        public event EventHandler<PluginServiceRegistrationEventArgs> ServiceAdded;

        #endregion Events

        #region Fields

        private readonly ILogger _logger;
        private readonly List<IPlugin>         _plugins;
        private readonly List<IPluginService> _services;

        #endregion Fields

        #region Properties

        /// <summary>
        /// All plugins currently registered in the registry.
        /// </summary>
        public ReadOnlyCollection<IPlugin> RegisteredPlugins => _plugins.AsReadOnly();

        /// <summary>
        /// All services currently registered.
        /// </summary>
        public ReadOnlyCollection<IPluginService> RegisteredServices => _services.AsReadOnly();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Releases resource.
        /// </summary>
        public void Dispose()
        {
            // Disposes every plugin it holds, so the registry owns its plugins' lifetime. Event
            // handlers are not detached.
            foreach (var plugin in _plugins)
            {
                plugin.Dispose();
            }
            _plugins.Clear();
            _services.Clear();
        }

        /// <summary>
        /// Finds the plugin object for the interface object.
        /// </summary>
        /// <typeparam name="T">The type of the plugin to find.</typeparam>
        /// <param name="pluginInterface">The plugin interface instance.</param>
        /// <returns>Returns the plugin for the interface object. Returns <see langword="null" /> if the plugin for the interface is not found.</returns>
        public IPlugin<T> FindPluginByInterface<T>(T pluginInterface) where T : class, IEnableable
        {
            // Matching uses reference equality on the interface instance.
            return _plugins.Where(p => p.PluginInterfaceType == typeof(T)).Cast<IPlugin<T>>().FirstOrDefault(p => p.PluginInterface == pluginInterface);
        }

        /// <summary>
        /// Finds the plugin object for the interface object.
        /// </summary>
        /// <param name="pluginInterface">The plugin interface instance.</param>
        /// <returns>Returns the plugin for the interface object. Returns <see langword="null" /> if the plugin for the interface is not found.</returns>
        public IPlugin FindPluginByInterface(object pluginInterface)
        {
            return _plugins.FirstOrDefault(plugin => plugin.PluginInterface == pluginInterface);
        }

        /// <summary>
        /// Finds the service instance that is registered for the specified plugin.
        /// </summary>
        /// <typeparam name="T">The type of service to retrieve.</typeparam>
        /// <param name="plugin">The plugin for which to find the service.</param>
        /// <returns>
        ///     Returns the instance of the service that was created by the specified <paramref name="plugin" />; otherwise
        ///     returns null.
        /// </returns>
        public IPluginService<T> FindServiceForPlugin<T>(IPlugin plugin) where T : class
        {
            return _services.Where(s => s.ServiceInterfaceType == typeof(T)).Cast<IPluginService<T>>().FirstOrDefault(s => s.Plugin == plugin);
        }

        /// <summary>
        /// Finds the service instance that is registered for the specified plugin.
        /// </summary>
        /// <param name="plugin">The plugin for which to find the service.</param>
        /// <returns>
        ///     Returns the instance of the service that was created by the specified <paramref name="plugin" />; otherwise
        ///     returns null.
        /// </returns>
        public IPluginService FindServiceForPlugin(IPlugin plugin)
        {
            return _services.FirstOrDefault(s => s.Plugin == plugin);
        }

        /// <summary>
        /// Retrieves a list of registered plugins whose concrete interface type is <typeparamref name="T" />.
        /// </summary>
        /// <typeparam name="T">The type of concrete plugin interface to retrieve.</typeparam>
        /// <param name="requireEnabledPlugin">
        ///     Set to <see langword="true" /> to return only plugins that are enabled; set to
        ///     <see langword="false" /> to return all plugins.
        /// </param>
        /// <param name="requireLoadedPlugin">
        ///     Set to <see langword="true" /> to return plugins that are loaded; set to <see langword="false" /> to
        ///     return plugins of any
        ///     load state.
        /// </param>
        /// <returns>
        ///     Returns a list of plugins that are of the specified type, whose plugin interface is loaded, and whose plugin is
        ///     enabled.
        /// </returns>
        public IList<IPlugin<T>> GetPlugins<T>(bool requireEnabledPlugin = false, bool requireLoadedPlugin = false) where T : class, IEnableable
        {
            // When both filters are asked for, the loaded filter is applied before the enabled one. It reads
            // PluginInterface.IsEnabled, which throws if a plugin's interface is null.
            var plugins = _plugins.Where(p => p.PluginInterfaceType == typeof(T)).Cast<IPlugin<T>>().ToList();

            if (requireEnabledPlugin)
            {
                return plugins.Where(p => (!requireLoadedPlugin || p.LoadState == PluginLoadState.Loaded) && p.PluginInterface.IsEnabled).ToList();
            }

            if (requireLoadedPlugin)
            {
                return plugins.Where(p => p.LoadState == PluginLoadState.Loaded).ToList();
            }

            return plugins;
        }

        /// <summary>
        /// Retrieves a list of services for the specified plugin.
        /// </summary>
        /// <typeparam name="TService">The type of service to retrieve.</typeparam>
        /// <param name="plugin">The plugin for which to retrieve the services.</param>
        /// <returns>Returns all services for the specified plugin of the specified type.</returns>
        public IList<IPluginService<TService>> GetServices<TService>(IPlugin plugin) where TService : class
        {
            if (plugin == null) throw new ArgumentNullException(nameof(plugin));

            // Throws for a null plugin, unlike FindServiceForPlugin, which returns null when
            // nothing matches.
            return _services.Where(s => s.ServiceInterfaceType == typeof(TService)).Cast<IPluginService<TService>>().Where(s => s.Plugin == plugin).ToList();
        }

        /// <summary>
        /// Retrieves a list of registered services whose concrete service interface type is <typeparamref name="T" />.
        /// </summary>
        /// <typeparam name="T">The type of concrete service interface to retrieve.</typeparam>
        /// <param name="requireEnabledPlugin">
        ///     Set to <see langword="true" /> to return only plugins whose services are enabled;
        ///     set to <see langword="false" /> to return all plugins.
        /// </param>
        /// <returns>Returns a list of services that are of the specified type, whose plugin is enabled.</returns>
        public IList<IPluginService<T>> GetServices<T>(bool requireEnabledPlugin = false) where T : class
        {
            var services = _services.Where(s => s.ServiceInterfaceType == typeof(T)).Cast<IPluginService<T>>().ToList();
            if (requireEnabledPlugin)
            {
                // A service whose plugin interface is null throws here.
                return services.Where(service => service.Plugin.PluginInterface.IsEnabled).ToList();
            }

            return services;
        }

        /// <summary>
        /// Registers the specified plugin with the registry.
        /// </summary>
        /// <typeparam name="T">The type of interface exposed by <paramref name="plugin" />.</typeparam>
        /// <param name="plugin">The plugin instance to register.</param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if <paramref name="plugin" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     Thrown if the specified type <typeparamref name="T" /> does not match the type of
        ///     <paramref name="plugin" />'s interface.
        /// </exception>
        public void RegisterPlugin<T>(IPlugin<T> plugin) where T : class, IEnableable
        {
            if (plugin == null) throw new ArgumentNullException(nameof(plugin));
            if (plugin.PluginInterfaceType != typeof(T))
                throw new InvalidOperationException(Resource.PluginRegistry_RegisterPlugin_The_specified_type_does_not_match_the_plugin_interface_type_);

            // The lock covers only adding plugins. Reads and RegisterService's Contains check run
            // without it.
            lock (_plugins)
            {
                // Registering the same instance again does nothing, so no event is raised and no
                // handler is added twice.
                if (_plugins.Contains(plugin))
                {
                    return;
                }

                _plugins.Add(plugin);

                // The handler is hooked up before the load-state check, so a plugin registered
                // before it loads still gets its services registered when it reaches Loaded.
                plugin.LoadStateChanged += WhenLoadStateChanges;

                if (plugin.LoadState == PluginLoadState.Loaded)
                {
                    // Services are registered while the plugin lock is held, so any code run
                    // during RegisterServices that registers another plugin waits for it, unless
                    // it is on the same thread.
                    RegisterPluginServices(plugin);
                }

                // Raised inside the lock, so handlers such as the facade's run before the next
                // plugin can be registered.
                RaisePluginAdded(new PluginRegistrationEventArgs(plugin, typeof(T)));
            }
        }

        /// <summary>
        /// Registers the specified service with the registry.
        /// </summary>
        /// <typeparam name="T">The type of interface exposed by <paramref name="service" />.</typeparam>
        /// <param name="service">The service instance to register.</param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if <paramref name="service" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     Thrown if the type of the service interface instance is not of type
        ///     <typeparamref name="T" />.
        /// </exception>
        /// <exception cref="ArgumentException">Thrown if the plugin object of <paramref name="service" /> is <see langword="null" />.</exception>
        /// <exception cref="PluginNotRegisteredException">
        ///     Thrown if the plugin for the specified <paramref name="service" /> is not registered
        ///     with the registry.
        /// </exception>
        /// <exception cref="PluginLoadException">
        ///     Thrown if the plugin for the specified <paramref name="service" /> is not loaded.
        /// </exception>
        public void RegisterService<T>(IPluginService<T> service) where T : class
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            if (service.Plugin == null)
            {
                throw new ArgumentException(Resource.PluginRegistry_RegisterService_The_service_s_plugin_cannot_be_null_);
            }

            if (service.ServiceInterfaceType != typeof(T))
            {
                throw new InvalidOperationException(Resource.PluginRegistry_RegisterService_The_specified_type_does_not_match_the_type_of_the_service_interface_);
            }

            // The order of checks makes unregistered plugins fail before unloaded ones.
            if (!_plugins.Contains(service.Plugin))
            {
                throw new PluginNotRegisteredException(Resource.PluginRegistry_RegisterService_The_plugin_must_be_registered_before_any_services_can_be_registered_);
            }

            if (service.Plugin.LoadState != PluginLoadState.Loaded)
            {
                throw new PluginLoadException(Resource.PluginRegistry_RegisterService_The_plugin_must_be_loaded_before_services_can_be_registered_);
            }

            lock (_services)
            {
                // A service already added is ignored silently; no second ServiceAdded is raised.
                if (_services.Contains(service))
                {
                    return;
                }
                _services.Add(service);

                RaiseServiceAdded(new PluginServiceRegistrationEventArgs(service, typeof(T)));
            }
        }

        /// <summary>
        /// Raises the <see cref="PluginAdded" /> event.
        /// </summary>
        /// <param name="args">Provides event data.</param>
        private void RaisePluginAdded(PluginRegistrationEventArgs args)
        {
            PluginAdded?.Invoke(this, args);
        }

        /// <summary>
        /// Raises the <see cref="ServiceAdded" /> event.
        /// </summary>
        /// <param name="args">Provides event data.</param>
        private void RaiseServiceAdded(PluginServiceRegistrationEventArgs args)
        {
            ServiceAdded?.Invoke(this, args);
        }

        private void RegisterPluginServices(IPlugin plugin)
        {
            if (plugin.Creator == null)
            {
                return;
            }

            // The wrapper ties each service the creator registers to this plugin and this
            // registry.
            plugin.Creator.RegisterServices(new PluginServiceRegistrationWrapper(plugin, this, _logger));
        }

        private void WhenLoadStateChanges(object sender, EventArgs e)
        {
            var plugin = sender as IPlugin;

            // Every change into Loaded runs RegisterServices again. Services registered earlier
            // are kept out by the duplicate check in RegisterService.
            if (plugin == null || plugin.LoadState != PluginLoadState.Loaded)
            {
                return;
            }

            RegisterPluginServices(plugin);
        }

        #endregion Methods
    }
}
