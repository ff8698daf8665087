namespace ELBELIA.Plugins.Hosting
{
  using ELBELIA.Alta.Navigation;
  using ELBELIA.Devices;
  using ELBELIA.Devices.DeviceProperties;
  using ELBELIA.Plugins.Services;
  using ELBELIA.Alta.Setup;
  using JS.Common.Logging;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using ELBELIA.Alta.Plugins;
  using Microsoft.Extensions.DependencyInjection;
  using Microsoft.Extensions.Logging;
  using ILogger = JS.Common.Logging.ILogger;

  /// <summary>
  /// This class acts a container for the facades used to access PluginRegistry instances and their enclosed plugins.
  /// </summary>
  public class PluginHost :
    IDisposable,
    IPluginHost
  {
    #region Fields

    private PluginRegistryServiceFacade<ICollectionAware> _collectionAwareServices;
    private PluginRegistryServiceFacade<IDataStorer> _dataStorerServices;
    private PluginRegistryServiceFacade<IDiagnosticsProvider> _diagnosticsProviderServices;
    private PluginRegistryServiceFacade<IHarvestService> _harvestServices;
    private PluginRegistryServiceFacade<IHarvestSetup> _harvestSetupServices;
    private PluginRegistryServiceFacade<ISessionDataProvider> _harvestSessionDataProviders;
    private PluginRegistryServiceFacade<IKeyHandler> _keyHandlerServices;
    private PluginRegistryServiceFacade<IMapButtonProvider> _mapButtonProviderServices;
    private PluginRegistryServiceFacade<IMapDataConsumer> _mapDataConsumerServices;
    private PluginAccessor _accessor;
    private DevicePluginFacade<IObservationWedge> _observationWedgePlugins;
    private DevicePluginFacade<IPlotCollectorAttachment> _plotCollectorAttachmentPlugins;
    private PlotCollectorPluginFacade _plotCollectorPlugins;
    private PluginRegistryServiceFacade<IQuadViewProvider> _quadViewProviderServices;
    private NavigationServicesFacade _navigationServices;
    private PluginRegistryServiceFacade<ISettingPanelProvider> _settingsProviderServices;
    private PluginRegistryServiceFacade<ISpatialScreenServiceProvider> _spatialScreenServices;
    private DevicePluginFacade<IDevice> _standaloneDevicePlugins;
    private PluginRegistryServiceFacade<IMainMenuButtonProvider> _mainMenuButtonServices;
    private PluginRegistryServiceFacade<IMapImportServiceProvider> _mapImportServices;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginHost"/> class.
    /// </summary>
    /// <param name="pluginRegistry">
    /// The plugin registry.
    /// </param>
    /// <param name="logger">
    /// The logger.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Will be thrown when the logger or pluginRegistry is null.
    /// </exception>
    public PluginHost(
      IPluginRegistry pluginRegistry,
      ILogger logger)
    {
      if (pluginRegistry == null)
      {
        throw new ArgumentNullException("pluginRegistry");
      }

      if (logger == null)
      {
        throw new ArgumentNullException("logger");
      }

      // Both arguments are checked before any state is set, so a failed construction leaves no
      // half-built host holding a registry.
      this.Logger = logger;
      // The registry is supplied by the caller here, but Dispose still disposes it, so the host
      // takes ownership. Loader and PluginHostConfiguration stay null on this path.
      this.Registry = pluginRegistry;
      this.CreateFacades();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PluginHost" /> class.
    /// </summary>
    /// <param name="pluginHostConfiguration">Plugin host configuration object</param>
    /// <param name="logger">Logger instance</param>
    /// <exception cref="ArgumentNullException">
    /// Will be thrown when the logger or pluginHostConfiguration is null.
    /// </exception>
    public PluginHost(
      PluginHostConfiguration pluginHostConfiguration,
      ILogger logger)
    {
      if (pluginHostConfiguration == null)
      {
        throw new ArgumentNullException("pluginHostConfiguration");
      }

      if (logger == null)
      {
        throw new ArgumentNullException("logger");
      }
      this.PluginHostConfiguration = pluginHostConfiguration;

      this.Logger = logger;

      // This path creates and owns its registry, and the loader needs it, so it must be created
      // before the loader.
      this.Registry = new PluginRegistry(logger);
      // The loader receives the same registry the facades are built on, so plugins it loads reach
      // the facades.
      this.Loader = new PluginLoader(pluginHostConfiguration, logger, this.Registry);
      this.CreateFacades();
    }

    /// <summary>
    /// The program's form: the host is given the application's services and logs to a
    /// Microsoft.Extensions.Logging logger.
    /// </summary>
    public PluginHost(
      PluginHostConfiguration pluginHostConfiguration,
      IServiceProvider serviceProvider,
      IServiceCollection serviceCollection,
      ILoggerFactory loggerFactory)
      : this(pluginHostConfiguration, new ELBELIA.Alta.Logging.MicrosoftLoggerAdapter(loggerFactory.CreateLogger(nameof(PluginHost))))
    {
      this.ServiceProvider = serviceProvider;
      this.ServiceCollection = serviceCollection;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the accessor through which the application reads the plugins.
    /// </summary>
    public PluginAccessor Accessor => this._accessor ??= new PluginAccessor(this);

    protected IServiceProvider ServiceProvider { get; }

    protected IServiceCollection ServiceCollection { get; }

    /// <summary>
    /// Gets the MapButtonProvider service
    /// </summary>
    public IPluginRegistryServiceFacade<IMapButtonProvider> MapButtonProviderServices
    {
      get
      {
        return this._mapButtonProviderServices;
      }
    }

    /// <summary>
    /// Gets the MainMenuButton service facade
    /// </summary>
    public IPluginRegistryServiceFacade<IMainMenuButtonProvider> MainMenuButtonServices
    {
      get
      {
        return this._mainMenuButtonServices;
      }
    }

    /// <summary>
    /// Gets the MapImportProvider service
    /// </summary>
    public IPluginRegistryServiceFacade<IMapImportServiceProvider> MapImportServices
    {
      get
      {
        return this._mapImportServices;
      }
    }

    /// <summary>
    /// Gets the current plugin loader instance.
    /// </summary>
    public PluginLoader Loader
    {
      get;
      // Set only by the configuration constructor; null when the host was built around an existing
      // registry.
      private set;
    }

    /// <summary>
    /// Gets the injected logger.
    /// </summary>
    protected ILogger Logger
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the configuration that describes how the plugin manager
    /// actually discovers the device plugins.
    /// </summary>
    protected PluginHostConfiguration PluginHostConfiguration
    {
      get;
      private set;
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Releases all resource used by the <see cref="PluginHost"/> object.
    /// </summary>
    /// <remarks>Call <see cref="Dispose"/> when you are finished using the <see cref="PluginHost"/>.
    /// The <see cref="Dispose()"/> method leaves the <see cref="PluginHost"/>
    /// in an unusable state. After calling <see cref="Dispose()"/>, you must
    /// release all references to the <see cref="PluginHost"/> so the garbage collector can reclaim
    /// the memory that the <see cref="PluginHost"/> instance was occupying.
    /// </remarks>
    public void Dispose()
    {
      // SuppressFinalize follows the standard dispose pattern; no finalizer is declared in this
      // class, but a subclass could add one.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    #region IPluginHost Members

    /// <summary>
    /// Gets a enumeration of all device interface types.
    /// </summary>
    /// <returns>
    /// An IEnumerable(IDevice) where each objects implements a concrete device interface.
    /// </returns>
    public IList<IDevice> AllDeviceInterfaces
    {
      get
      {
        // The null-conditional guards cover facades that Dispose has set to null.
        IEnumerable<IDevice> observationWedgeInterfaces = this.ObservationWedgePlugins?.Interfaces ?? Enumerable.Empty<IDevice>();
        IEnumerable<IDevice> plotCollectorAttachmentInterfaces = this.PlotCollectorAttachmentPlugins?.Interfaces ?? Enumerable.Empty<IDevice>();
        IEnumerable<IDevice> standAloneDeviceInterfaces = this.StandaloneDevicePlugins?.Interfaces ?? Enumerable.Empty<IDevice>();

        // Union drops duplicates, so a device exposed through more than one facade appears once.
        // Each facade falls back to an empty sequence when null, which happens after Dispose, so
        // this returns an empty list rather than throwing.
        return observationWedgeInterfaces.Union(plotCollectorAttachmentInterfaces).Union(standAloneDeviceInterfaces).ToList();
      }
    }

    /// <summary>
    /// Gets a list of enabled device interfaces.
    /// </summary>
    /// <value>
    /// An IEnumerable of device objects implementing the <c>IDevice</c> based interfaces.
    /// </value>
    public IList<IDevice> AllEnabledDeviceInterfaces
    {
      get
      {
        // EnabledInterfaces is used here rather than Interfaces, so disabled devices never reach
        // the result.
        IEnumerable<IDevice> observationWedgeInterfaces = this.ObservationWedgePlugins?.EnabledInterfaces ?? Enumerable.Empty<IDevice>();
        IEnumerable<IDevice> plotCollectorAttachmentInterfaces = this.PlotCollectorAttachmentPlugins?.EnabledInterfaces ?? Enumerable.Empty<IDevice>();
        IEnumerable<IDevice> standAloneDeviceInterfaces = this.StandaloneDevicePlugins?.EnabledInterfaces ?? Enumerable.Empty<IDevice>();

        // Union keeps the first occurrence, so the list follows wedge, attachment, standalone
        // order with duplicates removed.
        List<IDevice> enabled = observationWedgeInterfaces.Union(plotCollectorAttachmentInterfaces).Union(standAloneDeviceInterfaces).ToList();

        // The active plot collector is excluded from this list; if it is null or not enabled,
        // Contains is false and the list is returned whole. PlotCollectorPlugins is not
        // null-guarded here, unlike the facades above, so this throws once Dispose has run.
        if (enabled.Contains(this.PlotCollectorPlugins.ActivePlotCollectorInterface))
        {
          // Remove drops only the first match, which is enough because Union has already left at
          // most one copy.
          enabled.Remove(this.PlotCollectorPlugins.ActivePlotCollectorInterface);
        }

        return enabled;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered ICollectionAware plugins.
    /// </summary>
    /// <value>
    /// The collection aware services.
    /// </value>
    public IPluginRegistryServiceFacade<ICollectionAware> CollectionAwareServices
    {
      get
      {
        return this._collectionAwareServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IDataStorer plugins.
    /// </summary>
    /// <value>
    /// The data storer services.
    /// </value>
    public IPluginRegistryServiceFacade<IDataStorer> DataStorerServices
    {
      get
      {
        return this._dataStorerServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IDiagnosticsProvider plugins.
    /// </summary>
    /// <value>
    /// The diagnostics provider services.
    /// </value>
    public IPluginRegistryServiceFacade<IDiagnosticsProvider> DiagnosticsProviderServices
    {
      get
      {
        return this._diagnosticsProviderServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered ISpatialScreenProvider plugins.
    /// </summary>
    /// <value>
    /// The spatial screen services.
    /// </value>
    public IPluginRegistryServiceFacade<ISpatialScreenServiceProvider> SpatialScreenServices
    {
      get
      {
        return this._spatialScreenServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IQuadViewProvider plugins.
    /// </summary>
    /// <value>
    /// The quad view provider services.
    /// </value>
    public IPluginRegistryServiceFacade<IQuadViewProvider> QuadViewProviderServices
    {
      get
      {
        return this._quadViewProviderServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered INavigatorProvider plugins.
    /// </summary>
    /// <value>
    /// The navigation services.
    /// </value>
    public INavigationServicesFacade NavigationServices
    {
      get
      {
        return this._navigationServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IHarvestSetup plugins.
    /// </summary>
    /// <value>
    /// The harvest setup services.
    /// </value>
    public IPluginRegistryServiceFacade<IHarvestSetup> HarvestSetupServices
    {
      get
      {
        return this._harvestSetupServices;
      }
    }

    public IPluginRegistryServiceFacade<ISessionDataProvider> HarvestSessionDataProviders => this._harvestSessionDataProviders;

    /// <summary>
    /// Gets the services facade that works with the discovered IHarvestService plugins.
    /// </summary>
    /// <value>
    /// The harvest services.
    /// </value>
    public IPluginRegistryServiceFacade<IHarvestService> HarvestServices
    {
      get
      {
        return this._harvestServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IKeyHandler plugins.
    /// </summary>
    /// <value>
    /// The key handler services.
    /// </value>
    public IPluginRegistryServiceFacade<IKeyHandler> KeyHandlerServices
    {
      get
      {
        return this._keyHandlerServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IMapDataConsumer plugins.
    /// </summary>
    /// <value>
    /// The map data consumer services.
    /// </value>
    public IPluginRegistryServiceFacade<IMapDataConsumer> MapDataConsumerServices
    {
      get
      {
        return this._mapDataConsumerServices;
      }
    }

    /// <summary>
    /// Gets the appropriate navigation order based on whether there is a plot collector
    /// attached that can provide location values to the system.
    /// </summary>
    public NavigationOrder NavigationOrder
    {
      get
      {
        // If the plugin host has an active plot collector then the appropriate
        // order is Harvest else its NoteTaking order.
        return this.PlotCollectorPlugins.ActivePlotCollectorInterface != null ? NavigationOrder.Harvest : NavigationOrder.NoteTaking;
      }
    }

    /// <summary>
    /// Gets the observation wedge device plug-ins.
    /// </summary>
    public IDevicePluginProviderFacade<IObservationWedge> ObservationWedgePlugins
    {
      get
      {
        return this._observationWedgePlugins;
      }
    }

    /// <summary>
    /// Gets the plot collector attachment plug-ins.
    /// </summary>
    public IDevicePluginProviderFacade<IPlotCollectorAttachment> PlotCollectorAttachmentPlugins
    {
      get
      {
        return this._plotCollectorAttachmentPlugins;
      }
    }

    /// <summary>
    /// Gets the plot collector plug-in facade.
    /// </summary>
    public IPlotCollectorPluginFacade PlotCollectorPlugins
    {
      get
      {
        return this._plotCollectorPlugins;
      }
    }

    /// <summary>
    /// Gets the plugin registry instance that the plugin host is built around.
    /// </summary>
    public IPluginRegistry Registry
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the services facade that works with the discovered ISettingsProvider plugins.
    /// </summary>
    /// <value>
    /// The settings provider services.
    /// </value>
    public IPluginRegistryServiceFacade<ISettingPanelProvider> SettingsProviderServices
    {
      get
      {
        return this._settingsProviderServices;
      }
    }

    /// <summary>
    /// Gets the services facade that works with the discovered IDevicePluginProvider that was not observation wedge or
    /// vegetation plot plugins.
    /// </summary>
    /// <value>
    /// The stand alone device plugins.
    /// </value>
    public IDevicePluginProviderFacade<IDevice> StandaloneDevicePlugins
    {
      get
      {
        return this._standaloneDevicePlugins;
      }
    }

    /// <summary>
    /// Loads the plugins. The base implementation does nothing.
    /// </summary>
    public virtual Task LoadPlugins()
    {
      return Task.CompletedTask;
    }

    #endregion IPluginHost Members

    /// <summary>
    /// Release the type specific resource associated with this plugin host instance.
    /// </summary>
    /// <param name="disposing">True the calls is being made from the Dispose method.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Only managed facades and the registry are released, so nothing runs when disposing is
      // false.
      if (disposing)
      {
        // Each facade is nulled after disposal, so a second Dispose call skips it instead of
        // disposing it again.
        if (this._plotCollectorAttachmentPlugins != null)
        {
          this._plotCollectorAttachmentPlugins.Dispose();
          this._plotCollectorAttachmentPlugins = null;
        }

        if (this._standaloneDevicePlugins != null)
        {
          this._standaloneDevicePlugins.Dispose();
          this._standaloneDevicePlugins = null;
        }

        if (this._observationWedgePlugins != null)
        {
          this._observationWedgePlugins.Dispose();
          this._observationWedgePlugins = null;
        }

        if (this._plotCollectorAttachmentPlugins != null)
        {
          this._plotCollectorAttachmentPlugins.Dispose();
          this._plotCollectorAttachmentPlugins = null;
        }

        if (this._collectionAwareServices != null)
        {
          this._collectionAwareServices.Dispose();
          this._collectionAwareServices = null;
        }

        if (this._mapDataConsumerServices != null)
        {
          this._mapDataConsumerServices.Dispose();
          this._mapDataConsumerServices = null;
        }

        if (this._settingsProviderServices != null)
        {
          this._settingsProviderServices.Dispose();
          this._settingsProviderServices = null;
        }

        if (this._diagnosticsProviderServices != null)
        {
          this._diagnosticsProviderServices.Dispose();
          this._diagnosticsProviderServices = null;
        }

        if (this._spatialScreenServices != null)
        {
          this._spatialScreenServices.Dispose();
          this._spatialScreenServices = null;
        }

        if (this._keyHandlerServices != null)
        {
          this._keyHandlerServices.Dispose();
          this._keyHandlerServices = null;
        }

        if (this._dataStorerServices != null)
        {
          this._dataStorerServices.Dispose();
          this._dataStorerServices = null;
        }

        if (this._harvestSetupServices != null)
        {
          this._harvestSetupServices.Dispose();
          this._harvestSetupServices = null;
        }

        this._harvestSessionDataProviders?.Dispose();
        this._harvestSessionDataProviders = null;

        if (this._harvestServices != null)
        {
          this._harvestServices.Dispose();
          this._harvestServices = null;
        }

        if (this._quadViewProviderServices != null)
        {
          this._quadViewProviderServices.Dispose();
          this._quadViewProviderServices = null;
        }

        if (this._mapButtonProviderServices != null)
        {
          this._mapButtonProviderServices.Dispose();
          this._mapButtonProviderServices = null;
        }

        if (this._navigationServices != null)
        {
          this._navigationServices.Dispose();
          this._navigationServices = null;
        }

        if (this._mainMenuButtonServices != null)
        {
          this._mainMenuButtonServices.Dispose();
          this._mainMenuButtonServices = null;
        }

        // The registry goes last, after every facade built on it has been released. It is not
        // nulled or guarded, so a second Dispose disposes it again.
        this.Registry.Dispose();
      }
    }

    /// <summary>
    /// Attempts to instantiate all the plugin facades.
    /// </summary>
    private void CreateFacades()
    {
      // The attachment facade must exist first because the plot collector facade takes it as a
      // constructor argument; moving this below line 596 would pass null.
      this._plotCollectorAttachmentPlugins = new DevicePluginFacade<IPlotCollectorAttachment>(
        this.Registry,
        this.Logger);

      // The plot collector facade is built on the attachment facade plus the shared registry, so
      // it sees the same attachment instances as PlotCollectorAttachmentPlugins.
      this._plotCollectorPlugins = new PlotCollectorPluginFacade(
        this._plotCollectorAttachmentPlugins,
        this.Registry,
        this.Logger);

      // Every facade shares this.Registry and this.Logger, so Registry must be assigned before
      // CreateFacades runs in both constructors.
      this._standaloneDevicePlugins = new DevicePluginFacade<IDevice>(
        this.Registry,
        this.Logger);

      this._observationWedgePlugins = new DevicePluginFacade<IObservationWedge>(
        this.Registry,
        this.Logger);

      this._collectionAwareServices = new PluginRegistryServiceFacade<ICollectionAware>(
        this.Registry,
        this.Logger);

      this._mapDataConsumerServices = new PluginRegistryServiceFacade<IMapDataConsumer>(
        this.Registry,
        this.Logger);

      this._settingsProviderServices = new PluginRegistryServiceFacade<ISettingPanelProvider>(
        this.Registry,
        this.Logger);

      this._diagnosticsProviderServices = new PluginRegistryServiceFacade<IDiagnosticsProvider>(
        this.Registry,
        this.Logger);

      this._keyHandlerServices = new PluginRegistryServiceFacade<IKeyHandler>(
        this.Registry,
        this.Logger);

      this._dataStorerServices = new PluginRegistryServiceFacade<Devices.IDataStorer>(
        this.Registry,
        this.Logger);

      this._harvestSetupServices = new PluginRegistryServiceFacade<IHarvestSetup>(
        this.Registry,
        this.Logger);

      this._harvestSessionDataProviders = new PluginRegistryServiceFacade<ISessionDataProvider>(
        this.Registry,
        this.Logger);

      this._quadViewProviderServices = new PluginRegistryServiceFacade<IQuadViewProvider>(
        this.Registry,
        this.Logger);

      this._mapButtonProviderServices = new PluginRegistryServiceFacade<IMapButtonProvider>(
        this.Registry,
        this.Logger);

      this._harvestServices = new PluginRegistryServiceFacade<IHarvestService>(
        this.Registry,
        this.Logger);

      this._spatialScreenServices = new PluginRegistryServiceFacade<ISpatialScreenServiceProvider>(
        this.Registry,
        this.Logger);

      this._navigationServices = new NavigationServicesFacade(
        this.Registry,
        this.Logger,
        () => this.NavigationOrder);

      this._mainMenuButtonServices = new PluginRegistryServiceFacade<IMainMenuButtonProvider>(
        this.Registry,
        this.Logger);

      this._mapImportServices = new PluginRegistryServiceFacade<IMapImportServiceProvider>(
        this.Registry,
        this.Logger);
    }

    #endregion Methods
  }
}
