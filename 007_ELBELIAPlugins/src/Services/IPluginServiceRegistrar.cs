/*
 * Lets a plugin register the services it offers. There is one overload for each listed service
 * kind and a generic overload for any other reference type.
 */
using ELBELIA.Devices;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Spatial;
using ELBELIA.Plugins.Services;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins.Services
{
    public interface IPluginServiceRegistrar
    {
        void RegisterService(ICollectionAware collectionAware);
        void RegisterService(IDataStorer dataStorer);
        void RegisterService(IDiagnosticsProvider diagnosticsProvider);
        void RegisterService(IKeyHandler keyHandler);
        void RegisterService(ILocalizable localizable);
        void RegisterService(IMapDataConsumer mapDataConsumer);
        void RegisterService(ISettingPanelProvider settingPanelProvider);
        void RegisterService(IHarvestSetup harvestSetup);
        void RegisterService(IHarvestService harvestService);
        void RegisterService(IQuadViewProvider quadViewProvider);
        void RegisterService(IMapButtonProvider mapButtonProvider);
        void RegisterService(ISpatialScreenServiceProvider spatialScreenService);
        void RegisterService(INavigationServiceProvider navigationService);
        void RegisterService(IMainMenuButtonProvider mainMenuButtonService);
        void RegisterService(IMapImportServiceProvider mapImportService);
        /// <summary>
        /// A value whose static type is its concrete class binds here, since T infers to that exact
        /// type and beats a conversion to an interface. For example, a class implementing
        /// IDataStorer passed as that class lands here. The typed overloads win only when the
        /// argument is already typed as their interface.
        /// </summary>
        void RegisterService<T>(T service) where T : class;
    }
}
