/*
 * Gives plugin consumers one entry point to the host: the full and enabled device lists, a typed
 * facade for each plugin and service kind, the registry itself and a navigation order. A caller
 * picks a kind by property instead of passing a type argument to the registry.
 */
using System.Collections.Generic;
using ELBELIA.Devices;
using ELBELIA.Alta.Navigation;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Plugins.Hosting
{
    public interface IPluginHost
    {
        IList<IDevice> AllDeviceInterfaces { get; }
        IList<IDevice> AllEnabledDeviceInterfaces { get; }
        /// <summary>
        /// Device, wedge and attachment plugins come through plugin provider facades. The service
        /// kinds below use IPluginRegistryServiceFacade, whose enabled lists and ServiceAdded,
        /// ServiceEnabled and ServiceDisabled events let a consumer follow changes.
        /// </summary>
        IDevicePluginProviderFacade<IObservationWedge> ObservationWedgePlugins { get; }
        IDevicePluginProviderFacade<IDevice> StandaloneDevicePlugins { get; }
        IDevicePluginProviderFacade<IPlotCollectorAttachment> PlotCollectorAttachmentPlugins { get; }
        IPlotCollectorPluginFacade PlotCollectorPlugins { get; }
        IPluginRegistryServiceFacade<ISpatialScreenServiceProvider> SpatialScreenServices { get; }
        IPluginRegistryServiceFacade<IQuadViewProvider> QuadViewProviderServices { get; }
        INavigationServicesFacade NavigationServices { get; }
        IPluginRegistryServiceFacade<IHarvestSetup> HarvestSetupServices { get; }
        IPluginRegistryServiceFacade<ISessionDataProvider> HarvestSessionDataProviders { get; }
        IPluginRegistryServiceFacade<IHarvestService> HarvestServices { get; }
        IPluginRegistryServiceFacade<IMapButtonProvider> MapButtonProviderServices { get; }
        IPluginRegistryServiceFacade<IMainMenuButtonProvider> MainMenuButtonServices { get; }
        IPluginRegistryServiceFacade<IMapImportServiceProvider> MapImportServices { get; }
        IPluginRegistryServiceFacade<ICollectionAware> CollectionAwareServices { get; }
        IPluginRegistryServiceFacade<IDataStorer> DataStorerServices { get; }
        IPluginRegistryServiceFacade<IKeyHandler> KeyHandlerServices { get; }
        IPluginRegistryServiceFacade<IMapDataConsumer> MapDataConsumerServices { get; }
        IPluginRegistryServiceFacade<Alta.Setup.ISettingPanelProvider> SettingsProviderServices { get; }
        IPluginRegistryServiceFacade<Devices.DeviceProperties.IDiagnosticsProvider> DiagnosticsProviderServices { get; }
        /// <summary>
        /// The registry directly, for FindPluginByInterface or GetPlugins with its enabled and
        /// loaded filters, which the typed facades do not declare.
        /// </summary>
        IPluginRegistry Registry { get; }
        NavigationOrder NavigationOrder { get; }
    }
}
