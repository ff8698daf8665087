/*
 * Fills the given IServiceCollection with the application's dependency-injection registrations in
 * one pass and returns nothing. Most shared services are registered once as a concrete singleton
 * and then exposed under one or more interfaces through factory lambdas that call
 * GetRequiredService on that concrete type, so every such interface resolves to the same instance.
 * Buttons, most view models and other per-use objects are transient, so each resolution builds a
 * new one, while a few view models and the main window are singletons. Nothing is resolved while
 * Compose runs: the lambdas run only when a service is first requested from the built provider, so
 * an interface line may come before its concrete registration. The method ends by handing the same
 * collection to seven composition helpers.
 */
using ELBELIA.Plugins.Hosting;
using MaterialDesignThemes.Wpf;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using AsyncAwaitBestPractices;
using GongSolutions.Wpf.DragDrop;
using ELBELIA.Alta;
using ELBELIA.Alta.Core;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Licensing;
using ELBELIA.Alta.Listeners;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Alta.Services;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.DataSync;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using DorneBex.DataSync;
using DorneBex.Wpf;
using IViewFactory = DorneBex.Mvvm.IViewFactory;
using IViewModelLocator = DorneBex.Mvvm.IViewModelLocator;
using MelbevoLicenseManager = ELBELIA.Alta.Licensing.MelbevoLicenseManager;
using DotNext.Collections.Generic;
using DotNext.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ELBELIA.Alta.Cloud;
using ELBELIA.Plugins.Listeners;
using ELBELIA.Plugins.Services;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Channels;
using System.Windows;
using System.Windows.Controls;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Static holder for the registration method; it keeps no state of its own, so calling Compose
    /// twice on one collection adds every registration a second time.
    /// </summary>
    public static class AltaCompositionRoot
    {
        /// <summary>
        /// Must run before the service provider is built, because registrations added to the
        /// collection afterwards are not seen by a provider already built from it.
        /// </summary>
        public static void Compose(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<AltaViewModelFactory>();
            // Forwarding through GetRequiredService makes IViewModelFactory and
            // IPluginHostViewModelFactory return the one AltaViewModelFactory instance; a plain
            // AddSingleton<IViewModelFactory, AltaViewModelFactory>() would give each interface a
            // separate object with separate state.
            serviceCollection.AddSingleton<IViewModelFactory>(s => s.GetRequiredService<AltaViewModelFactory>());
            serviceCollection.AddSingleton<IPluginHostViewModelFactory>(s => s.GetRequiredService<AltaViewModelFactory>());

            // View Factory
            serviceCollection.AddSingleton<AltaViewFactory>();
            // GetRequiredService throws InvalidOperationException when the concrete type has no
            // registration, so each forwarding lambda in this method depends on the matching
            // concrete registration being present by the time the provider is built.
            serviceCollection.AddSingleton<IViewFactory>(s => s.GetRequiredService<AltaViewFactory>());

            // View Model Location
            serviceCollection.AddSingleton<AltaViewModelLocator>();
            serviceCollection.AddSingleton<IViewModelLocator>(s => s.GetRequiredService<AltaViewModelLocator>());

            // Navigation
            serviceCollection.AddSingleton<AltaViewNavigator>();
            serviceCollection.AddSingleton<IViewNavigation>(s => s.GetRequiredService<AltaViewNavigator>());


            // The interface is registered before AppSettings itself; this works because the lambda
            // only runs when ISettings is first requested, by which point the provider already
            // knows AppSettings.
            serviceCollection.AddSingleton<ISettings>(s => s.GetRequiredService<AppSettings>());
            serviceCollection.AddSingleton<AppSettings>();
            
            // The fully qualified names pick the IHarvestSessionProvider from ELBELIA.Devices and
            // the BuiltInSessionService from the builtins namespace; the session service
            // registered on the next line is the instance this interface hands out.
            serviceCollection.AddSingleton<ELBELIA.Devices.IHarvestSessionProvider>(s => s.GetRequiredService<ELBELIA.Alta.Builtins.BuiltInSessionService>());
            serviceCollection.AddSingleton<BuiltInSessionService>();
            // Transient buttons give every consumer a new button object, so no button state is
            // shared between places that resolve the same button type.
            serviceCollection.AddTransient<CombineObservationButton>();
            serviceCollection.AddTransient<CycleSettingsButton>();
            serviceCollection.AddTransient<DiagnosticsHarvestButton>();
            serviceCollection.AddTransient<EnterHarvestButton>();
            serviceCollection.AddTransient<NavigationRelocationButton>();
            serviceCollection.AddSingleton<IMapProjectImportService>(s => s.GetRequiredService<MapProjectImportService>());
            serviceCollection.AddSingleton<MapProjectImportService>();
            serviceCollection.AddTransient<QuadScreenButton>();
            serviceCollection.AddTransient<ResumeHarvestButton>();
            serviceCollection.AddTransient<TenKeyHarvestButton>();
            // Registered only under IFloatingTenKey, so asking the provider for
            // FloatingTenKeyProxy directly is an error; the same holds for every two-type-argument
            // registration in this method.
            serviceCollection.AddSingleton<IFloatingTenKey, FloatingTenKeyProxy>();
            // Melbevo External Services
            serviceCollection.AddSingleton<BackendAuthorizationTokenProvider>();
            // Two different IAuthorizationTokenProvider interfaces, one from the licensing
            // services and one from DataSync, are both served by the single
            // BackendAuthorizationTokenProvider, so both share whatever token state it holds.
            serviceCollection.AddSingleton<DorneBex.Licensing.Services.Interfaces.IAuthorizationTokenProvider>(s => s.GetRequiredService<BackendAuthorizationTokenProvider>());
            serviceCollection.AddSingleton<DorneBex.DataSync.IAuthorizationTokenProvider>(s => s.GetRequiredService<BackendAuthorizationTokenProvider>());
            serviceCollection.AddSingleton<ICloudProjectUsersManager>(s => s.GetRequiredService<CloudProjectUsersManager>());
            serviceCollection.AddSingleton<CloudProjectUsersManager>();
            serviceCollection.AddSingleton<LicenseChecker>();
            serviceCollection.AddSingleton<ILicenseChecker>(s => s.GetRequiredService<LicenseChecker>());
            serviceCollection.AddSingleton<DorneBex.Core.IMachineIdProvider, MachineIdProvider>();
            serviceCollection.AddSingleton<IPluginLicenseManager, MelbevoLicenseManager>();


            // Inbound queue from HW
            serviceCollection.AddSingleton<DeviceConnectionListener>();
            // The listener and its control interface share one instance, so calls made through
            // IDeviceConnectionListenerControl act on the same object that
            // IDeviceConnectionListener consumers observe.
            serviceCollection.AddSingleton<IDeviceConnectionListener>(s => s.GetRequiredService<DeviceConnectionListener>());
            serviceCollection.AddSingleton<IDeviceConnectionListenerControl>(s => s.GetRequiredService<DeviceConnectionListener>());
            serviceCollection.AddSingleton<DeviceDisconnectListener>();
            serviceCollection.AddSingleton<KeyListener>();

            serviceCollection.AddSingleton<BackupLogManager>();
            serviceCollection.AddSingleton<IBackupLogManager>(s => s.GetRequiredService<BackupLogManager>());
            // Same forwarding pattern with the interface first: ISystemStorage resolves to the
            // HybridSystemStorage singleton registered on the next line.
            serviceCollection.AddSingleton<ISystemStorage>(s => s.GetRequiredService<HybridSystemStorage>());
            serviceCollection.AddSingleton<HybridSystemStorage>();
            serviceCollection.AddSingleton<IdentifierManager>();
            serviceCollection.AddSingleton<IIdentifierContext>(s => s.GetRequiredService<IdentifierManager>());
            // CloudMapProjectManager answers both the local ICloudMapProjectManager and the
            // DataSync ICloudProjectManager, so both sides work on the same project state.
            serviceCollection.AddSingleton<ICloudMapProjectManager>(s => s.GetRequiredService<CloudMapProjectManager>());
            serviceCollection.AddSingleton<DorneBex.DataSync.ICloudProjectManager>(s => s.GetRequiredService<CloudMapProjectManager>());
            serviceCollection.AddSingleton<CloudMapProjectManager>();
            // Both interfaces forward to the MapProjectManager singleton registered below; because
            // it is a singleton, its configuration lasts as long as the provider rather than being
            // rebuilt on each use.
            serviceCollection.AddSingleton<IMapProjectActionsProvider>(s => s.GetRequiredService<MapProjectManager>());
            serviceCollection.AddSingleton<IMapProjectManager>(s => s.GetRequiredService<MapProjectManager>());

            // Use Singleton to preserve instance config between page switches. Could be transient and have singleton sub-dependendies
            serviceCollection.AddSingleton<MapProjectManager>();

            //Plugin Manager
            serviceCollection.AddSingleton<IPluginHost>(s => s.GetRequiredService<MelbevoPluginHost>());

            // NavigatorManager is exposed as manager, activator and change watcher from one
            // instance, so an activation made through one interface is visible to watchers
            // resolved through another.
            serviceCollection.AddSingleton<NavigatorManager>();
            serviceCollection.AddSingleton<INavigatorManager>(s => s.GetRequiredService<NavigatorManager>());
            serviceCollection.AddSingleton<INavigatorActivator>(s => s.GetRequiredService<NavigatorManager>());
            serviceCollection.AddSingleton<INavigatorChangeWatcher>(s => s.GetRequiredService<NavigatorManager>());
            serviceCollection.AddSingleton<NoteTakingNavigatorManager>();
            serviceCollection.AddSingleton<INoteTakingNavigatorActivator>(s => s.GetRequiredService<NoteTakingNavigatorManager>());

            //Add additional singletons

            serviceCollection.AddSingleton<ObservationWedgeServiceManager>();

            // Persistence notification and plot storage come from the same PlotDataManager, which
            // keeps notifications tied to the storage that actually performs the writes.
            serviceCollection.AddSingleton<PlotDataManager>();
            serviceCollection.AddSingleton<IPlotDataPersistenceNotifier>(s => s.GetRequiredService<PlotDataManager>());
            serviceCollection.AddSingleton<IPlotDataStorage>(s => s.GetRequiredService<PlotDataManager>());

            serviceCollection.AddSingleton<ISpatialScreenServices, SpatialScreenServicesManager>();
            //Init Template Manager throughout app lifecycle
            serviceCollection.AddSingleton<TemplateManager>();
            // TemplateManager backs seven interfaces in total, covering template context,
            // providers, trait selection and visuals, display settings and lifecycle; all of them
            // share one instance and therefore one current template state.
            serviceCollection.AddSingleton<ITemplateContext>(s => s.GetRequiredService<TemplateManager>());
            serviceCollection.AddSingleton<ITemplateProvider>(s => s.GetRequiredService<TemplateManager>());
            serviceCollection.AddSingleton<ITraitProvider>(s => s.GetRequiredService<TemplateManager>());
            serviceCollection.AddSingleton<ITraitSelection>(s => s.GetRequiredService<TemplateManager>());
            serviceCollection.AddSingleton<ITraitVisualRegistry>(s => s.GetRequiredService<TemplateManager>());

            serviceCollection.AddSingleton<IHarvestDisplaySettings>(s => s.GetRequiredService<TemplateManager>());
            serviceCollection.AddSingleton<ITemplateLifecycle>(s => s.GetRequiredService<TemplateManager>());


            // App Services
            serviceCollection.AddSingleton<IAppServiceContainer, Program.MelbevoAppServiceContainer>();
            serviceCollection.AddSingleton<IApplication, Program.MelbevoApplication>();
            serviceCollection.AddSingleton<IAsyncApplicationServiceProvider, Program.ApplicationServiceProvider>();
            serviceCollection.AddSingleton<IWpfService, Program.AppConfigurer>();
            serviceCollection.AddSingleton<IShareService>(s => s.GetRequiredService<ShareService>());
            serviceCollection.AddSingleton<ShareService>();
            // Registers the object that MelbevoPaths.Current returns at the moment Compose runs,
            // under its static type; later changes to what Current returns are not picked up, and
            // the container does not dispose an instance it was handed ready-made.
            serviceCollection.AddSingleton(MelbevoPaths.Current);
            serviceCollection.AddSingleton<IMelbevoPathsProvider, MelbevoPathsProvider>();
            serviceCollection.AddSingleton<IMelbevoAnalytics, MelbevoAnalytics>();
            // SynchronizationController follows the same forwarding pattern, with
            // ISynchronizationController and the concrete type resolving to one object.
            serviceCollection.AddSingleton<ISynchronizationController>(s => s.GetRequiredService<SynchronizationController>());
            serviceCollection.AddSingleton<SynchronizationController>();

            // Registered only by its concrete type, so consumers must ask for TraitIconProvider
            // itself.
            serviceCollection.AddSingleton<TraitIconProvider>();

            // View Models

            serviceCollection.AddTransient<AboutScreenViewModel>();
            serviceCollection.AddTransient<CollectionSetupViewModel>();
            serviceCollection.AddTransient<CombineObservationsViewModel>();
            serviceCollection.AddTransient<CountdownCycleSetupViewModel>();

            // A transient state machine gives every consumer its own cycle-button state; two
            // resolutions never share a state between them.
            serviceCollection.AddTransient<CycleButtonStateMachine>();
            serviceCollection.AddTransient<FloatingCycleButtonViewModel>();
            serviceCollection.AddTransient<HarvestViewModel>();
            serviceCollection.AddTransient<QuadScreenViewModel>();
            serviceCollection.AddTransient<DatasourceSetupViewModel>();
            // DiagnosticsMessage is transient, so each resolution yields a separate message
            // object.
            serviceCollection.AddTransient<DiagnosticsMessage>();
            serviceCollection.AddTransient<DiagnosticsViewModel>();
            serviceCollection.AddTransient<GraphContainerViewModel>();
            serviceCollection.AddTransient<HarvestNavigationSetupViewModel>();
            serviceCollection.AddTransient<HarvestSetupSelectionViewModel>();
            serviceCollection.AddTransient<HomeScreenViewModel>();
            serviceCollection.AddTransient<IdSelectorViewModel>();
            serviceCollection.AddTransient<InviteUsersToProjectViewModel>();
            serviceCollection.AddTransient<LicensingViewModel>();
            serviceCollection.AddTransient<ListViewViewModel>();
            serviceCollection.AddTransient<MainMenuViewModel>();


            // The main window view model is transient even though MainWindow below is a singleton.
            serviceCollection.AddTransient<MainWindowViewModel>();
            serviceCollection.AddTransient<ManagePluginsViewModel>();
            serviceCollection.AddTransient<NavigationRelocationViewModel>();
            serviceCollection.AddTransient<NavigationServiceSelectorViewModel>();
            serviceCollection.AddTransient<RolesHelpViewModel>();

            serviceCollection.AddTransient<SelectProjectUserRolesViewModel>();
            serviceCollection.AddTransient<ApplicationCachedSettingsViewModel>();
            serviceCollection.AddTransient<BackupLogSetupViewModel>();
            serviceCollection.AddTransient<HarvestCycleSetupViewModel>();
            serviceCollection.AddTransient<LanguageSetupViewModel>();
            serviceCollection.AddTransient<PluginSetupViewModel>();
            serviceCollection.AddTransient<PreferencesSetupViewModel>();
            serviceCollection.AddTransient<SetupViewModel>();
            serviceCollection.AddTransient<SyncSettingsViewModel>();
            serviceCollection.AddTransient<UnitSetupViewModel>();
            serviceCollection.AddTransient<LowDiskSpaceSettingsViewModel>();
            // Namespace-qualified names separate the licensing and map view models from types with
            // similar names elsewhere.
            serviceCollection.AddTransient<ViewModels.Licensing.AccountDetailsViewModel>();
            serviceCollection.AddTransient<ViewModels.Licensing.SelectLicenseViewModel>();

            serviceCollection.AddTransient<StartingLocationSetupViewModel>();
            serviceCollection.AddTransient<SynchronizationStatusViewModel>();
            serviceCollection.AddTransient<TemplateDataFormViewModel>();
            serviceCollection.AddTransient<TemplateDataPlotHeaderViewModel>();
            serviceCollection.AddTransient<TemplateDataTraitCellViewModel>();
            serviceCollection.AddTransient<TraitManagerViewModel>();
            serviceCollection.AddTransient<ViewModels.Maps.MapsViewModel>();
            serviceCollection.AddTransient<ViewModels.Maps.ImportMapViewModel>();
            serviceCollection.AddTransient<ViewModels.Maps.NewMapViewModel>();
            serviceCollection.AddTransient<ViewModels.Maps.CopyMapViewModel>();
            serviceCollection.AddTransient<ViewModels.Maps.MapTraitEditorViewModel>();

            // The older generation's screens and lightboxes resolved through the view model locator
            serviceCollection.AddSingleton<TenKeyViewModel>();
            // The spatial and note-taking view models stay transient, giving each resolution its
            // own object.
            serviceCollection.AddTransient<PlotSelectorViewModel>();
            serviceCollection.AddTransient<ViewModels.Spatial.SpatialScreenViewModel>();
            serviceCollection.AddSingleton<ViewModels.Spatial.CustomTraitColorsSettingsViewModel>();
            serviceCollection.AddTransient<ViewModels.Spatial.IdentifierFilterSettingsViewModel>();
            serviceCollection.AddTransient<ViewModels.NoteTaking.NoteTakingScreenViewModel>();
            serviceCollection.AddTransient<ViewModels.NoteTaking.NoteTakingTraitValueViewModel>();
            serviceCollection.AddTransient<ViewModels.NoteTaking.NoteTakingPlotColumnHeaderViewModel>();
            serviceCollection.AddTransient<ViewModels.NoteTaking.NoteTakingTraitRowHeaderViewModel>();

            // Views
            serviceCollection.AddSingleton<MainWindow>();
            serviceCollection.AddSingleton<IWindowView>(s => s.GetRequiredService<MainWindow>());
            serviceCollection.AddSingleton<IWindowMessageHandler>(s => s.GetRequiredService<MainWindow>());
            serviceCollection.AddSingleton<IDeviceChangeNotifier>(s => s.GetRequiredService<MainWindow>());
            // File picking is registered only under IFilePickerService, with WpfFilePickerService
            // as the implementation.
            serviceCollection.AddSingleton<IFilePickerService, WpfFilePickerService>();

            // The helper compositions run after all registrations above; with AddSingleton and
            // AddTransient, if any helper registers a service type already added here, a single
            // resolution returns the later registration while an IEnumerable resolution returns
            // both.
            HarvestViewModelComposition.Compose(serviceCollection);
            AppSettingsComposition.Compose(serviceCollection);
            BackupLogManagerComposition.Compose(serviceCollection);
            StorageManagerComposition.Compose(serviceCollection);
            // IPluginHost above forwards to MelbevoPluginHost, which has no registration in this
            // method, so resolving IPluginHost succeeds only if MelbevoPluginHost is registered
            // somewhere before the provider is built.
            MelbevoPluginHostComposition.Compose(serviceCollection);
            NavigatorManagerComposition.Compose(serviceCollection);
            // This is the final step of Compose; nothing in the method reads from or builds a
            // provider, so the caller builds the provider once all these registrations are in
            // place.
            NoteTakingNavigatorManagerComposition.Compose(serviceCollection);
        }
    }
}
