using ELBELIA.Alta.Harvest;
using DorneBex.Core;
using DorneBex.DataSync;
using DorneBex.Licensing.Services;
using DorneBex.Licensing.Services.Interfaces;
using DorneBex.Licensing.Subscription;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using Microsoft.Extensions.DependencyInjection;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Registers the services of the app core (ELBELIA.Alta.Core) and the overlays that the program resolves.
    /// </summary>
    public static class AltaCoreCompositionRoot
    {
        public static void Compose(IServiceCollection serviceCollection)
        {
            // The program's dispatcher is the one the application service provider hands out; the
            // core's own dispatcher serves the core's IDispatcher.
            serviceCollection.AddSingleton<IAsyncDispatcher>(s => s.GetRequiredService<IAsyncApplicationServiceProvider>().Dispatcher);
            serviceCollection.AddSingleton<DorneBex.Mvvm.IDispatcher>(s => s.GetRequiredService<IAsyncDispatcher>());
            serviceCollection.AddSingleton<IDispatcher, ApplicationDispatcher>();
            serviceCollection.AddSingleton<IApplicationServiceProvider>(s => (IApplicationServiceProvider)s.GetRequiredService<IAsyncApplicationServiceProvider>());

            serviceCollection.AddSingleton<IApplicationSettingsManager>(s => ApplicationSettingsManager.Load(new SerilogLogger(nameof(ApplicationSettingsManager))));
            serviceCollection.AddSingleton<IApplicationSettingsProvider>(s => s.GetRequiredService<IApplicationSettingsManager>().Provider);

            serviceCollection.AddSingleton<ICombineObservationManager, CombineObservationManager>();

            // The trait manager takes its trait selector from the view model locator.
            serviceCollection.AddTransient<ELBELIA.Alta.ViewModels.TraitSelectorViewModel>();

            // Accounts, licensing and analytics of the maker's libraries.
            serviceCollection.AddSingleton<IAccountManager, AccountManager>();
            serviceCollection.AddSingleton<ILicenseFlowManager, LicenseFlowManager>();
            serviceCollection.AddSingleton<IAuthenticationService, AuthenticationService>();
            serviceCollection.AddSingleton<ILicenseManagerService, LicenseManagerService>();
            serviceCollection.AddSingleton<IAnalytics, LoggingAnalytics>();
            serviceCollection.AddSingleton<IProjectRegistry>(s => new ProjectRegistry(s.GetRequiredService<IMelbevoPathsProvider>().Current.GetSpecialPath(MelbevoPaths.SpecialPath.ApplicationData).Combine("Projects")));

            // The lightbox factory of the overlays is the program's view factory of the older generation.
            serviceCollection.AddSingleton<ViewFactory>();
            serviceCollection.AddSingleton<ILightboxFactory>(s => s.GetRequiredService<ViewFactory>());
            serviceCollection.AddSingleton<ELBELIA.Alta.Views.IViewFactory>(s => s.GetRequiredService<ViewFactory>());

            // The older generation's screens and overlays find their view models through its locator.
            serviceCollection.AddSingleton<ELBELIA.Alta.Views.IViewModelLocator, ContainerViewModelLocator>();
            serviceCollection.AddTransient<JS.Common.Logging.ILogger>(s => new SerilogLogger("Melbevo"));
        }
    }
}
