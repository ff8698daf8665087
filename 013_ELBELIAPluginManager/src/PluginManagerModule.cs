/*
 * Registers the Ninject bindings for dispatching, licensing, HTTP and view handling. View
 * management is shared through one singleton ViewManager. The view model locator is taken from
 * App's resources rather than built by the container.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.ViewModel;
using ELBELIA.PluginManager.Views;
using Ninject;
using Ninject.Modules;
using JS.Common.Licensing;
using JS.Common.Web;

namespace ELBELIA.PluginManager
{
    public class PluginManagerModule : NinjectModule
    {
        public override void Load()
        {
            // With no scope given, Ninject creates a new ApplicationDispatcher for each
            // resolution.
            Bind<IDispatcher>().To<ApplicationDispatcher>();

            Bind<ILicenseCloud>().To<LicenseServer>();
            Bind<IHttpServer>().To<HttpServer>();
            Bind<IViewManager>().To<ViewManager>().InSingletonScope();

            // IViewFactory resolves through the kernel to the singleton IViewManager, so both
            // interfaces reach the same ViewManager instance.
            Bind<IViewFactory>().ToMethod(c => c.Kernel.Get<IViewManager>());
            // Resolving this needs a running App whose resources define "Locator", because
            // App.Locator reads that resource.
            Bind<IViewModelLocator>().ToMethod(c => App.Locator);
            // Each resolution builds a new licence provider over the Melbevo licence file, using
            // whatever ILicenseCloud binding is registered above.
            Bind<LicenseProvider<AltaLicense>>().ToMethod(c =>
            {
                return new LocalLicenseProvider<AltaLicense>
                (
                    Locations.MelbevoLicense,
                    c.Kernel.Get<ILicenseCloud>(),
                    new UniqueIdRegistrationProvider("MIRU", string.Empty)
                );
            });
        }
    }
}
