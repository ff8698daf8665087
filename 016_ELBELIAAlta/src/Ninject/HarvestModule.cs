/*
 * Registers the harvest, navigation, note-taking, template, backup-log and related services with a
 * Ninject kernel, and ends the use of eight singleton managers. Load binds each concrete manager
 * in singleton scope. It then maps that manager's interfaces through ToMethod lambdas that resolve
 * the same concrete instance, so each of those interfaces shares one object per kernel. After
 * binding, Load resolves eight of those singletons at once into fields. Dispose(bool) disposes
 * those fields and clears them before calling the base disposal.
 */
using System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Helpers;
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Plugins.Managers;
using ELBELIA.Plugins.Services;
using Ninject;
using Ninject.Modules;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Logging;

namespace ELBELIA.Alta.Ninject
{
    public class HarvestModule : NinjectModule
    {
        #region IDisposable Overrides

        /// <summary>
        /// Each field is checked for null because it stays null if Load never ran. Setting it to
        /// null afterwards makes a repeated Dispose call skip it.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_identifierManager != null)
                {
                    _identifierManager.Dispose(); _identifierManager = null;
                }
                if (_navigatorManager != null)
                {
                    _navigatorManager.Dispose(); _navigatorManager = null;
                }
                if (_templateManager != null)
                {
                    _templateManager.Dispose(); _templateManager = null;
                }
                if (_noteTakingNavigatorManager != null)
                {
                    _noteTakingNavigatorManager.Dispose(); _noteTakingNavigatorManager = null;
                }
                if (_collectionAwareServiceManager != null)
                {
                    _collectionAwareServiceManager.Dispose(); _collectionAwareServiceManager = null;
                }
                if (_observationWedgeServiceManager != null)
                {
                    _observationWedgeServiceManager.Dispose(); _observationWedgeServiceManager = null;
                }
                if (_backupLogManager != null)
                {
                    _backupLogManager.Dispose();
                    _backupLogManager = null;
                }
                if (_traitIconProvider != null)
                {
                    _traitIconProvider.Dispose(); _traitIconProvider = null;
                }
            }
            // The base disposal runs after the managers are released. It also runs when disposing
            // is false, and in that case the fields are left untouched.
            base.Dispose(disposing);
        }

        #endregion IDisposable Overrides

        #region Public Methods

        public override void Load()
        {
            Bind<IdentifierManager>().ToSelf().InSingletonScope();
            // Resolving through the kernel makes IIdentifierContext return the singleton
            // IdentifierManager rather than building an object of its own.
            Bind<IIdentifierContext>().ToMethod(c => c.Kernel.Get<IdentifierManager>());

            Bind<TenKeyViewModel>().ToSelf().InSingletonScope();

            // No scope is given, so Ninject's default transient scope applies and each request
            // constructs a new image provider.
            Bind<INavigationImageProvider>().To<NavigationImages>();
            Bind<IHarvestImageProvider>().To<HarvestImages>();
           
            // These two services come from the view-model locator under the Harvest view context.
            // Each request calls the locator again.
            Bind<IHarvestScreenManager >().ToMethod(
                c => c.Kernel.Get<IViewModelLocator>().GetFromKernel<HarvestViewModel>
                    (MelbevoViewContext.Harvest)
                );
            Bind<ICycleButtonStateMachine>().ToMethod(
                c => c.Kernel.Get<IViewModelLocator>().GetFromKernel<ICycleButtonStateMachine>
                    (MelbevoViewContext.Harvest)
                );

            Bind<NavigatorManager>().ToSelf().InSingletonScope();
            Bind<INavigatorManager>().ToMethod(c => c.Kernel.Get<NavigatorManager>()); 
            Bind<INavigatorActivator>().ToMethod(c => c.Kernel.Get<NavigatorManager>());
            // The lambda reads the Navigator property of the singleton manager at each resolution.
            // A consumer therefore gets whatever value the property holds at the moment it is
            // resolved.
            Bind<INavigator>().ToMethod(c => c.Kernel.Get<NavigatorManager>().Navigator);
            Bind<INavigatorChangeWatcher>().ToMethod(c => c.Kernel.Get<NavigatorManager>());

            Bind<TemplateManager>().ToSelf().InSingletonScope();
            Bind<ITemplateContext>().ToMethod(c => c.Kernel.Get<TemplateManager>());

            Bind<NoteTakingNavigatorManager>().ToSelf().InSingletonScope();
            Bind<INoteTakingNavigatorActivator>().ToMethod(c => c.Kernel.Get<NoteTakingNavigatorManager>());
            // Like INavigator, this resolves to a property of the singleton manager, read each
            // time a consumer is resolved.
            Bind<INoteTakingNavigator>().ToMethod(c => c.Kernel.Get<NoteTakingNavigatorManager>().NoteTakingNavigator);

            Bind<CollectionAwareServiceManager>().ToSelf().InSingletonScope();
            Bind<ObservationWedgeServiceManager>().ToSelf().InSingletonScope();
            Bind<BackupLogManager>().ToSelf().InSingletonScope();
            Bind<IBackupLogManager>().ToMethod(c => c.Kernel.Get<BackupLogManager>());
            // IBackupLog is the Logger property of the singleton BackupLogManager, read at each
            // resolution.
            Bind<IBackupLog>().ToMethod(c => c.Kernel.Get<BackupLogManager>().Logger);
            Bind<PlotDataManager>().ToSelf().InSingletonScope();
            Bind<IPlotDataPersistenceNotifier>().ToMethod(c => c.Kernel.Get<PlotDataManager>());
            Bind<TraitIconProvider>().ToSelf().InSingletonScope();
            // Singleton scope on the interface binding gives one CombineObservationManager per
            // kernel, created on first request.
            Bind<ICombineObservationManager>().To<CombineObservationManager>().InSingletonScope();
            
            // These calls come after every Bind call so that the bindings above are in place when
            // the managers are constructed. Each call creates its singleton now rather than on
            // first use elsewhere.
            _identifierManager = Kernel.Get<IdentifierManager>();
            _navigatorManager = Kernel.Get<NavigatorManager>();
            _templateManager = Kernel.Get<TemplateManager>();
            _noteTakingNavigatorManager = Kernel.Get<NoteTakingNavigatorManager>();

            _collectionAwareServiceManager = Kernel.Get<CollectionAwareServiceManager>();
            _observationWedgeServiceManager = Kernel.Get<ObservationWedgeServiceManager>();
            _backupLogManager = Kernel.Get<BackupLogManager>();
            _traitIconProvider = Kernel.Get<TraitIconProvider>();
        }

        #endregion Public Methods

        #region Data

        /// <summary>
        /// Holds the eagerly created singletons only so Dispose can release them. Each is null
        /// before Load and after Dispose.
        /// </summary>
        private CollectionAwareServiceManager _collectionAwareServiceManager;
        private IdentifierManager _identifierManager;
        private NavigatorManager _navigatorManager;
        private NoteTakingNavigatorManager _noteTakingNavigatorManager;
        private TemplateManager _templateManager;
        private ObservationWedgeServiceManager _observationWedgeServiceManager;
        private BackupLogManager _backupLogManager;
        private TraitIconProvider _traitIconProvider;

        #endregion Data
    }
}
