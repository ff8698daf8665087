/*
 * Wraps an IPluginHost and exposes each of the host's plugin facades as a read-only property, so
 * the application can reach plugin services without holding the host itself. Every property reads
 * the host again on each access and keeps no cached value, so callers always get whatever the host
 * holds at that moment.
 */
using System;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Plugins
{
    /// <summary>
    /// The plugin host's facades under the names the application reads them by.
    /// </summary>
    public class PluginFacades
    {
        private readonly IPluginHost _host;

        public PluginFacades(IPluginHost host)
        {
            // A null host is rejected here with ArgumentNullException, so the properties below can
            // use _host without checking it first.
            _host = host ?? throw new ArgumentNullException(nameof(host));
        }

        /// <summary>
        /// The host is read on each call, so if it replaces a facade, the replacement is returned
        /// from then on.
        /// </summary>
        public IPlotCollectorPluginFacade PlotCollectors => _host.PlotCollectorPlugins;

        public IDevicePluginProviderFacade<IPlotCollectorAttachment> PlotCollectorAttachments => _host.PlotCollectorAttachmentPlugins;

        public IDevicePluginProviderFacade<IObservationWedge> ObservationWedges => _host.ObservationWedgePlugins;

        public INavigationServicesFacade NavigationServices => _host.NavigationServices;

        public IPluginRegistryServiceFacade<ISettingPanelProvider> SettingsProviderServices => _host.SettingsProviderServices;

        /// <summary>
        /// The type is written with its namespace path to pick the IDiagnosticsProvider from
        /// Devices.DeviceProperties.
        /// </summary>
        public IPluginRegistryServiceFacade<Devices.DeviceProperties.IDiagnosticsProvider> DiagnosticsProviderServices => _host.DiagnosticsProviderServices;

        public IPluginRegistryServiceFacade<IMainMenuButtonProvider> MainMenuButtonServices => _host.MainMenuButtonServices;

        public IPluginRegistryServiceFacade<IHarvestSetup> HarvestSetupServices => _host.HarvestSetupServices;
        public IPluginRegistryServiceFacade<ISessionDataProvider> HarvestSessionDataProviders => _host.HarvestSessionDataProviders;

        public IPluginRegistryServiceFacade<ISpatialScreenServiceProvider> SpatialScreenServices => _host.SpatialScreenServices;

        public IPluginRegistryServiceFacade<ICollectionAware> CollectionAwareServices => _host.CollectionAwareServices;

        public IPluginRegistryServiceFacade<IKeyHandler> KeyHandlerServices => _host.KeyHandlerServices;
    }
}
