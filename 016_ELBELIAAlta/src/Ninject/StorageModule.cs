/*
 * Registers storage services with Ninject so every storage interface resolves through one
 * singleton StorageManager, then builds a map data consumer manager from the plugin host's
 * services. Map-dependent bindings read MapAccess each time they resolve and yield null while it
 * is absent. Disposal releases the consumer manager before disposing the shared storage manager.
 */
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Plugins.Managers;
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using JS.Common.Logging;

namespace ELBELIA.Alta.Ninject
{
    public class StorageModule : NinjectModule
    {
        MapDataConsumerManager _consumerManager;

        public override void Load()
        {
            Bind<StorageManager>().ToSelf().InSingletonScope();

            // These delegate to the concrete binding so they all share the one singleton instead
            // of each creating its own.
            Bind<IStorageManager>().ToMethod(c => c.Kernel.Get<StorageManager>());
            Bind<IMapFactoryFactory>().ToMethod(c => c.Kernel.Get<StorageManager>());
            Bind<ELBELIA.Alta.Storage.System.ISystemStorage>().ToMethod(c => c.Kernel.Get<IStorageManager>().SystemStorage);
            Bind<IMapFactory>().ToMethod(c => c.Kernel.Get<IStorageManager>().MapFactory);
            Bind<IMapStorageAccess>().ToMethod(c => c.Kernel.Get<IStorageManager>().MapAccess);

            // With no scope, this lambda runs on each resolution, so it returns whatever MapAccess
            // holds at that moment.
            Bind<IMapStorage>().ToMethod(c => {
                var storageManager = c.Kernel.Get<IStorageManager>();

                if (storageManager.MapAccess == null)
                    return null;
                else
                    return storageManager.MapAccess.Storage;
            });

            Bind<PhysicalToDisplayConverter>().ToMethod(c => {
                var storageManager = c.Kernel.Get<IStorageManager>();

                if (storageManager.MapAccess == null)
                    return null;
                else
                    return storageManager.MapAccess.PlotDisplayConverter;
            });

            Bind<MapContext>().ToMethod(c => {
                var storageManager = c.Kernel.Get<IStorageManager>();

                if (storageManager.MapAccess == null)
                    return null;
                else
                    return storageManager.MapAccess.MapContext;
            });

            // Resolved inside Load, so MelbevoPluginHost must already be resolvable when this
            // module loads.
            var pluginHost = Kernel.Get<MelbevoPluginHost>();
            var storageManager = Kernel.Get<IStorageManager>();
            var logger = new Log4NetLogger("MapDataConsumerManager");

            _consumerManager = new MapDataConsumerManager(pluginHost.MapDataConsumerServices, storageManager, logger);
        }

        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_consumerManager != null)
                {
                    _consumerManager.Dispose();
                    _consumerManager = null;
                }

                // Runs after the consumer manager is released, because that manager was built on
                // this storage manager.
                Kernel.Get<IStorageManager>().Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
