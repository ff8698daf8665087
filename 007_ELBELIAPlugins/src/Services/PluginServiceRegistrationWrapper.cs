/*
 * Registrar handed to one plugin so the plugin can register its services. Each overload wraps the
 * service in a PluginService tied to that plugin and registers it under the interface type the
 * overload names. It then logs a debug line with the plugin's name. Listeners match services by
 * that exact type, so a service is seen only by consumers of the interface it was registered
 * under. An object that provides several interfaces needs one call per interface.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Plugins.Services
{
    public class PluginServiceRegistrationWrapper : IPluginServiceRegistrar
    {
        private readonly ILogger _logger;
        private readonly IPlugin _plugin;
        private readonly PluginRegistry _registry;

        /// <summary>
        /// All three arguments are required; every registration uses the plugin's Name in its log
        /// line.
        /// </summary>
        public PluginServiceRegistrationWrapper(IPlugin plugin, PluginRegistry registry, ILogger logger)
        {
            if (plugin == null)
            {
                throw new ArgumentNullException("plugin");
            }
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _plugin = plugin;
            _registry = registry;
            _logger = logger;
        }


        public void RegisterService(ICollectionAware collectionAware)
        {
            // Registers under ICollectionAware; each overload below follows the same pattern with
            // its own interface and log wording.
            _registry.RegisterService(new PluginService<ICollectionAware>(_plugin, collectionAware));
            _logger.DebugFormatted("{0} registered a collectionAware service.", _plugin.Name);
        }

        /// <summary>
        /// T is fixed at compile time. A variable of a concrete class type binds here rather than
        /// to an interface overload, because an identity conversion beats a conversion to an
        /// interface. The service is then registered under the class; casting the argument to the
        /// interface picks the typed overload.
        /// </summary>
        public void RegisterService<T>(T service) where T : class
        {
            _registry.RegisterService(new PluginService<T>(_plugin, service));
            // typeof(T).Name is the short name without namespace; for a generic type it carries
            // the arity suffix, as in List`1.
            _logger.DebugFormatted("{0} registered a {1} service.", _plugin.Name, typeof(T).Name);
        }

        public void RegisterService(IDataStorer dataStorer)
        {
            _registry.RegisterService(new PluginService<IDataStorer>(_plugin, dataStorer));
            _logger.DebugFormatted("{0} registered a data storer service.", _plugin.Name);
        }

        public void RegisterService(IDiagnosticsProvider diagnosticsProvider)
        {
            _registry.RegisterService(new PluginService<IDiagnosticsProvider>(_plugin, diagnosticsProvider));
            _logger.DebugFormatted("{0} registered a diagnostics provider service.", _plugin.Name);
        }

        public void RegisterService(IKeyHandler keyHandler)
        {
            _registry.RegisterService(new PluginService<IKeyHandler>(_plugin, keyHandler));
            _logger.DebugFormatted("{0} registered a key handler service.", _plugin.Name);
        }

        public void RegisterService(ILocalizable localizable)
        {
            _registry.RegisterService(new PluginService<ILocalizable>(_plugin, localizable));
            _logger.DebugFormatted("{0} registered a localizable service.", _plugin.Name);
        }

        public void RegisterService(IMapDataConsumer mapDataConsumer)
        {
            _registry.RegisterService(new PluginService<IMapDataConsumer>(_plugin, mapDataConsumer));
            _logger.DebugFormatted("{0} registered a map data consumer service.", _plugin.Name);
        }

        public void RegisterService(ISettingPanelProvider settingsProvider)
        {
            _registry.RegisterService(new PluginService<ISettingPanelProvider>(_plugin, settingsProvider));
            _logger.DebugFormatted("{0} registered a settings provider service.", _plugin.Name);
        }

        public void RegisterService(IHarvestSetup harvestSetup)
        {
            _registry.RegisterService(new PluginService<IHarvestSetup>(_plugin, harvestSetup));
            _logger.DebugFormatted("{0} registered a harvest setup service.", _plugin.Name);
        }

        public void RegisterService(IHarvestService harvestService)
        {
            _registry.RegisterService(new PluginService<IHarvestService>(_plugin, harvestService));
            _logger.DebugFormatted("{0} registered a harvest service.", _plugin.Name);
        }

        public void RegisterService(IQuadViewProvider quadViewProvider)
        {
            _registry.RegisterService(new PluginService<IQuadViewProvider>(_plugin, quadViewProvider));
            _logger.DebugFormatted("{0} registered a quad view provider service.", _plugin.Name);
        }

        /// <summary>
        /// Registers under the non-generic INavigationServiceProvider. A
        /// NavigationServiceProvider&lt;T&gt; instance passed through a variable of its own class
        /// binds to the generic overload instead.
        /// </summary>
        public void RegisterService(INavigationServiceProvider navigationService)
        {
            _registry.RegisterService(new PluginService<INavigationServiceProvider>(_plugin, navigationService));
            _logger.DebugFormatted("{0} registered a navigation service", _plugin.Name);
        }

        public void RegisterService(IMapButtonProvider mapButtonProvider)
        {
            _registry.RegisterService(new PluginService<IMapButtonProvider>(_plugin, mapButtonProvider));
            _logger.DebugFormatted("{0} registered a map button provider service.", _plugin.Name);
        }

        public void RegisterService(ISpatialScreenServiceProvider spatialScreenService)
        {
            _registry.RegisterService(new PluginService<ISpatialScreenServiceProvider>(_plugin, spatialScreenService));
            _logger.DebugFormatted("{0} registered a spatial screen service.", _plugin.Name);
        }

        public void RegisterService(IMainMenuButtonProvider mainMenuButtonService)
        {
            _registry.RegisterService(new PluginService<IMainMenuButtonProvider>(_plugin, mainMenuButtonService));
            _logger.DebugFormatted("{0} registered a main menu button service.", _plugin.Name);
        }

        public void RegisterService(IMapImportServiceProvider mapImportService)
        {
            _registry.RegisterService(new PluginService<IMapImportServiceProvider>(_plugin, mapImportService));
            _logger.DebugFormatted("{0} registered a map import service.", _plugin.Name);
        }
    }
}
