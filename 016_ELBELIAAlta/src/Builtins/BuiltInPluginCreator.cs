/*
 * Supplies the application's built-in plugin: a manifest that describes it, and a creator that
 * builds the plugin's service objects and hands them to the plugin host. CreatePlugin must run
 * before RegisterServices, because registration publishes the instances that CreatePlugin stores
 * in fields. CreatePlugin resolves its dependencies from the host's service provider and builds
 * each service once, keeping it for the creator's lifetime. The import services are the exception:
 * they are given the logger factory passed to the constructor, not the one resolved from the
 * container.
 */
using System;
using System.Collections.Immutable;
using System.Reflection;
using System.Threading.Tasks;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Listeners;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;
using DorneBex.Core;
using DorneBex.Mvvm;
using IMapImportServiceProvider = ELBELIA.Alta.Plugins.IMapImportServiceProvider;

namespace ELBELIA.Alta.Builtins;

public class BuiltInPluginCreator : IPluginCreator
{
    /// <summary>
    /// Set by the constructor and never null. Only the CSV, SHP and 2D import services are built
    /// with it.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;
    private BuiltIn2DMapImportService _builtIn2DImportServices;
    private IMapButtonProvider _builtinButtonProvider;
    private BuiltInCsvImportService _builtInCsvCsvImportServices;
    private BuiltInShpImportService _builtInShpImportService;
    private BuiltInHarvestServices _builtInHarvestServices;
    private BuiltinHarvestSetup _builtinHarvestSetup;
    private BuiltInMainMenuButtons _builtInMainMenuButtonServices;
    private BuiltInNavigationService _builtInNavigationService;
    private IQuadViewProvider _builtinQuadViewProvider;
    private ISpatialScreenServiceProvider _builtInSpatialScreenServices;
    /// <summary>
    /// Doubles as the "already created" flag: once it is set, CreatePlugin returns it without
    /// building anything again.
    /// </summary>
    private IServicePlugin _pluginInterface;
    private MapProjectButtonProvider _mapProjectButtonProvider;

    private BuiltInSessionService _builtInSessionService;
    private SessionDataMapService _sessionDataMapService;

    public BuiltInPluginCreator(ILoggerFactory loggerFactory)
    {
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }
    
    /// <summary>
    /// Builds a new manifest on every get. Both version strings are read from the executing
    /// assembly, which is the one that contains this class.
    /// </summary>
    public static PluginManifest BuiltinManifest
    {
        get
        {
            return new PluginManifest
            {
                DeveloperKey = "YOUR_DEVELOPER_KEY",
                DisplayName = "Melbevo",
                PluginName = "Melbevo",
                PluginVersion = Assembly.GetExecutingAssembly().GetMajorMinorPatchVersion(),
                PluginInformationalVersion = Assembly.GetExecutingAssembly().GetInformationalVersion(),
            };
        }
    }
    
    public Task<IEnableable> CreatePlugin(PluginConfiguration configuration, IServiceProvider serviceProvider)
    {
        // Later calls return the cached plugin and ignore their arguments, so the services stay
        // bound to the first service provider they were given.
        if (_pluginInterface is not null)
        {
            return Task.FromResult(_pluginInterface as IEnableable);
        }

        // GetRequiredService throws InvalidOperationException when a service is missing. A failure
        // here leaves _pluginInterface null, so the next call tries again.
        var logFactory = serviceProvider.GetRequiredService<ILoggerFactory>();
        var projectManager = serviceProvider.GetRequiredService<IMapProjectManager>();
        var mapProjectActionsProvider = serviceProvider.GetRequiredService<IMapProjectActionsProvider>();
        var viewLocator = serviceProvider.GetRequiredService<DorneBex.Mvvm.IViewModelLocator>();
        var viewFactory = serviceProvider.GetRequiredService<DorneBex.Mvvm.IViewFactory>();
        var diagnosticsProvider = serviceProvider.GetRequiredService<IPluginRegistryServiceFacade<IDiagnosticsProvider>>();
        var pluginAccessor = serviceProvider.GetRequiredService<IPluginAccessor>();
        
        // The plugin object is assigned before the services are built. If a constructor below
        // throws, later calls still see a non-null plugin and return early with the remaining
        // fields unset.
        _pluginInterface = new AlwaysOnServicePlugin();
        _builtinHarvestSetup = new BuiltinHarvestSetup();
        _builtinQuadViewProvider = new BuiltInQuadViewProvider(pluginAccessor);
        _builtinButtonProvider = new BuiltInMapButtonProvider(viewLocator);
        _mapProjectButtonProvider = new MapProjectButtonProvider(mapProjectActionsProvider, logFactory);
        _builtInHarvestServices = new BuiltInHarvestServices(viewFactory, viewLocator, diagnosticsProvider, logFactory);
        _builtInSpatialScreenServices = new BuiltInSpatialScreenServices(serviceProvider, serviceProvider.GetRequiredService<IMapStorageAccess>());
        _builtInNavigationService = new BuiltInNavigationService();
        _builtInMainMenuButtonServices = 
            new BuiltInMainMenuButtons(projectManager, viewLocator, pluginAccessor, serviceProvider.GetRequiredService<IDeviceConnectionListener>(), logFactory);
        _builtInCsvCsvImportServices = new BuiltInCsvImportService(_loggerFactory);
        _builtInShpImportService = new BuiltInShpImportService(_loggerFactory);
        _builtIn2DImportServices = new BuiltIn2DMapImportService(_loggerFactory);
        // The session service comes from the container rather than being built here, so its
        // lifetime follows the container's registration.
        _builtInSessionService = serviceProvider.GetRequiredService<BuiltInSessionService>();
        _sessionDataMapService = new SessionDataMapService();
        return Task.FromResult(_pluginInterface as IEnableable);
    }
    
    /// <summary>
    /// Disposes only the plugin object. The service instances held in the other fields are left
    /// alone.
    /// </summary>
    public async Task DestroyPlugin()
    {
        await _pluginInterface.TryDisposeAsync();
    }

    /// <summary>
    /// Expects CreatePlugin to have run first, since every registered object is a field it assigns.
    /// Several interfaces receive more than one instance: IMapImportServiceProvider gets three
    /// (CSV, SHP, 2D in that order), IHarvestService gets two, and IMapButtonProvider gets at least
    /// two.
    /// </summary>
    public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
    {
        serviceRegistrar.RegisterService<IHarvestSetup>(_builtinHarvestSetup);
        serviceRegistrar.RegisterService(_builtinQuadViewProvider);
        serviceRegistrar.RegisterService<IMapButtonProvider>(_mapProjectButtonProvider);
        serviceRegistrar.RegisterService(_builtinButtonProvider);
        serviceRegistrar.RegisterService<IHarvestService>(_builtInHarvestServices);
        serviceRegistrar.RegisterService(_builtInSpatialScreenServices);
        serviceRegistrar.RegisterService<INavigationServiceProvider>(_builtInNavigationService);
        serviceRegistrar.RegisterService<IMainMenuButtonProvider>(_builtInMainMenuButtonServices);
        serviceRegistrar.RegisterService<IMapImportServiceProvider>(_builtInCsvCsvImportServices);
        serviceRegistrar.RegisterService<IMapImportServiceProvider>(_builtInShpImportService);
        serviceRegistrar.RegisterService<IMapImportServiceProvider>(_builtIn2DImportServices);
        serviceRegistrar.RegisterService<IHarvestService>(_builtInSessionService);
        serviceRegistrar.RegisterService<IMapButtonProvider>(_sessionDataMapService);
    }
    
    public ImmutableDictionary<string, object> ConfigurationData { get; }
}
