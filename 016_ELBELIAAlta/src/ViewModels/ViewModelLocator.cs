/*
 * Resolves and caches view models for the views: it creates them through a static Ninject kernel
 * built from four modules and stores each one under a key made of view context, concrete type and
 * token. The properties call GetFromKernel, which returns a cached instance when a stored key
 * matches, or else asks the kernel for a new one and adds it to the cache. When ViewContextHub
 * raises its cleaning event, the view models stored under that context have Cleanup called and are
 * dropped from the cache. The static Cleanup does the same for every cached view model, then
 * closes system storage and disposes the kernel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Ninject;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.ViewModels.NoteTaking;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.ViewModels.Spatial;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.ViewModels;
using Ninject;
using Ninject.Modules;

namespace ELBELIA.Alta.ViewModels
{

    public class ViewModelLocator : IDisposable, IViewModelLocator
    {
        /// <summary>
        /// The kernel is static and built once per AppDomain, so every locator instance and every
        /// static call shares the same bindings.
        /// </summary>
        static ViewModelLocator()
        {

            Kernel = new StandardKernel(
                new INinjectModule[] { new MainModule(), new PluginsModule(), new StorageModule(), new HarvestModule() });
        }


        /// <summary>
        /// Maps a requested type to the concrete type the kernel is asked for; filled by Bind.
        /// </summary>
        private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();
        /// <summary>
        /// Cache of created view models. A key combines context, token and concrete type, so the
        /// same type can be held once per context, plus any number of per-call instances.
        /// </summary>
        private readonly Dictionary<ViewModelKey, ICleanup> _viewModels = new Dictionary<ViewModelKey, ICleanup>();
        private static ViewModelLocator _instance;

        public ViewModelLocator()
        {
            // Once a locator has been built, any further construction throws, so Instance always
            // refers to the first one.
            if (_instance != null)
            {
                throw new InvalidOperationException("Only 1 ViewModelLocator class is allowed to be constructed at a time");
            }
            _instance = this;
            // Cleaning of cached view models is driven entirely by this event, so instances stay
            // in the cache until their context is cleaned.
            ViewContextHub.ViewContextCleaning += WhenViewContextIsCleaning;

            ViewContextHub.Logger =new Log4NetLogger("MVVM");


            // Registered here so that requests for the interface resolve through the kernel as the
            // concrete state machine.
            this.Bind<ICycleButtonStateMachine, CycleButtonStateMachine>();
        }

        public static IKernel Kernel { get; private set; }




        public static ViewModelLocator Instance
        {
            get { return _instance; }
        }



        /// <summary>
        /// With newInstance false the token is Guid.Empty, so every read in the same context maps
        /// to one key and returns the same cached instance.
        /// </summary>
        public AboutScreenViewModel About => GetFromKernel<AboutScreenViewModel>(MelbevoViewContext.Setup, newInstance: false);

        /// <summary>
        /// With the default newInstance true each read gets a fresh Guid token, so it never matches
        /// an earlier key: every binding evaluation creates a new view model, which stays cached
        /// until Setup is cleaned.
        /// </summary>
        public ApplicationCachedSettingsViewModel ApplicationCachedSettings => GetFromKernel<ApplicationCachedSettingsViewModel>(MelbevoViewContext.Setup);

        public BackupLogSetupViewModel BackupLogSetup => GetFromKernel<BackupLogSetupViewModel>(MelbevoViewContext.Setup, newInstance: false); 




        public CalibratorViewModel Calibration => GetFromKernel<CalibratorViewModel>(MelbevoViewContext.Setup);

        public CombineObservationsViewModel CombineObservations => GetFromKernel<CombineObservationsViewModel>(MelbevoViewContext.Harvest, newInstance: false);

        public ManagePluginsViewModel ConnectedDevices => GetFromKernel<ManagePluginsViewModel>(ViewContext.Application, newInstance: false);



        public CountdownCycleSetupViewModel CountdownCycleSetup => GetFromKernel<CountdownCycleSetupViewModel>(MelbevoViewContext.Harvest, newInstance: false);

        public DiagnosticsViewModel Diagnostics => GetFromKernel<DiagnosticsViewModel>(ViewContext.CleanOnMain);

        public UserNotificationViewModel UserNotificationViewModel => GetFromKernel<UserNotificationViewModel>(ViewContext.Application, newInstance: false);

        public ExportOptionsViewModel ExportOptions => GetFromKernel<ExportOptionsViewModel>(MelbevoViewContext.Maps); //Map



        public ExportMapViewModel ExportMapViewModel => GetFromKernel<ExportMapViewModel>(MelbevoViewContext.Maps); //Map

        public FirmwareUpdatingViewModel FirmwareUpdating => GetFromKernel<FirmwareUpdatingViewModel>(ViewContext.CleanOnMain);//main

        public FloatingButtonViewModel FloatingButton => GetFromKernel<FloatingButtonViewModel>(MelbevoViewContext.Harvest, newInstance: false);

        public GraphContainerViewModel GraphContainer => GetFromKernel<GraphContainerViewModel>(MelbevoViewContext.Harvest, newInstance: false);


        public HarvestViewModel Harvest => GetFromKernel<HarvestViewModel>(MelbevoViewContext.Harvest, newInstance: false);

        public HarvestEnableViewModel HarvestEnable => GetFromKernel<HarvestEnableViewModel>(MelbevoViewContext.HarvestSetup, newInstance: false);

        public HarvestSetupViewModel HarvestSetup => GetFromKernel<HarvestSetupViewModel>(MelbevoViewContext.HarvestSetup);

        public HarvestSetupSelectionViewModel HarvestSetupSelection => GetFromKernel<HarvestSetupSelectionViewModel>(MelbevoViewContext.HarvestSetup);


        public IdSelectorLightboxViewModel IdSelectorViewModel => GetFromKernel<IdSelectorLightboxViewModel>(MelbevoViewContext.Harvest, newInstance: false);

        public ImportToolboxViewModel ImportPanel => GetFromKernel<ImportToolboxViewModel>(MelbevoViewContext.Maps, newInstance: false);//Map



        public LanguageSetupViewModel LanguageSetup => GetFromKernel<LanguageSetupViewModel>(MelbevoViewContext.Setup, newInstance: false);


        public LicenseViewModel LicenseViewModel => GetFromKernel<LicenseViewModel>(ViewContext.Application, newInstance: false);

        public LicenseSelectionViewModel LicenseSelectionViewModel => GetFromKernel<LicenseSelectionViewModel>(ViewContext.Application, newInstance: false);

        public LowDiskSpaceSettingsViewModel LowDiskSpaceSettingsViewModel => GetFromKernel<LowDiskSpaceSettingsViewModel>(MelbevoViewContext.Setup, newInstance:false);


        public MainMenuViewModel MainMenu => GetFromKernel<MainMenuViewModel>(ViewContext.Application, newInstance: false);

        public MainWindowViewModel MainWindow => GetFromKernel<MainWindowViewModel>(ViewContext.Application, newInstance: false);

        public MapTraitEditorLightboxViewModel MapTraitEditor => GetFromKernel<MapTraitEditorLightboxViewModel>(MelbevoViewContext.Harvest);

        public MapToolboxViewModel Maps => GetFromKernel<MapToolboxViewModel>(MelbevoViewContext.Maps, newInstance: false); //Map

        public MapListViewModel MapsList => GetFromKernel<MapListViewModel>(MelbevoViewContext.Maps, newInstance: false);


        public MapsScreenViewModel MapsScreen => GetFromKernel<MapsScreenViewModel>(MelbevoViewContext.Maps, newInstance: false);

        public MoistureCurveListViewModel MoistureCurve => GetFromKernel<MoistureCurveListViewModel>(MelbevoViewContext.Setup);//list

        public MoistureCurveEditViewModel MoistureCurveEdit => GetFromKernel<MoistureCurveEditViewModel>(MelbevoViewContext.Setup);//edit



        /// <summary>
        /// The callback runs once, on creation, to mark this instance as the main spatial view.
        /// Because the context is not Any, its returned context is not used for the key.
        /// SpatialScreen below uses the same type and context, but with a fresh token, so the two
        /// never share an instance.
        /// </summary>
        public SpatialScreenViewModel MainSpatialScreen => GetFromKernel<SpatialScreenViewModel>(MelbevoViewContext.Harvest, newInstance: false, onCreateAction: (vm) =>
        {
            vm.SpatialViewLocation = SpatialViewLocation.Main;
            return MelbevoViewContext.Harvest;
        });

        public NavigationLocationViewModel NavigationLocation => GetFromKernel<NavigationLocationViewModel>(MelbevoViewContext.Harvest, newInstance: false);


        public NewMapViewModel NewMap => GetFromKernel<NewMapViewModel>(MelbevoViewContext.Maps, newInstance: false);//Map



        public NoteTakingIdSelectorViewModel NoteTakingIDSelectorViewModel => GetFromKernel<NoteTakingIdSelectorViewModel>(MelbevoViewContext.Harvest, newInstance: false);
        public NoteTakingPlotColumnHeaderViewModel NoteTakingPlotColumnHeaderViewModel => GetFromKernel<NoteTakingPlotColumnHeaderViewModel>(MelbevoViewContext.Harvest, newInstance: true);

        public NoteTakingScreenViewModel NoteTakingScreenViewModel => GetFromKernel<NoteTakingScreenViewModel>(MelbevoViewContext.Harvest, newInstance: false);

        public NoteTakingTraitRowHeaderViewModel NoteTakingTraitRowHeaderViewModel => GetFromKernel<NoteTakingTraitRowHeaderViewModel>(MelbevoViewContext.Harvest);
        public NoteTakingTraitValueViewModel NoteTakingValueEditorViewModel => GetFromKernel<NoteTakingTraitValueViewModel>(MelbevoViewContext.Harvest);

        public PlotSelectorViewModel PlotSelectorMap => GetFromKernel<PlotSelectorViewModel>(ViewContext.CleanOnMain);

        public PluginSetupViewModel PluginSetup => GetFromKernel<PluginSetupViewModel>(MelbevoViewContext.Setup, newInstance: false);

        public QuadScreenViewModel QuadScreenView => GetFromKernel<QuadScreenViewModel>(MelbevoViewContext.Harvest, newInstance: false);



        public SettingsProviderViewModel SettingsProviderViewModel => GetFromKernel<SettingsProviderViewModel>(MelbevoViewContext.Setup, newInstance: true);

        public SetupDescriptionViewModel SetupDescriptionViewModel => GetFromKernel<SetupDescriptionViewModel>(MelbevoViewContext.Setup);

        public SetupViewModel SetupViewModel => GetFromKernel<SetupViewModel>(MelbevoViewContext.Setup, newInstance: false);

        public SpatialAttributeSelectorViewModel SpatialAttributes => GetFromKernel<SpatialAttributeSelectorViewModel>(ViewContext.CleanOnMain);

        public SpatialScreenViewModel SpatialScreen => GetFromKernel<SpatialScreenViewModel>(MelbevoViewContext.Harvest);


        public TemplateDataFormViewModel TemplateDataForm => GetFromKernel<TemplateDataFormViewModel>(MelbevoViewContext.Harvest, newInstance: false);
        public TemplateDataPlotHeaderViewModel TemplateDataPlotHeader => GetFromKernel<TemplateDataPlotHeaderViewModel>(MelbevoViewContext.Harvest);
        public TemplateDataTraitCellViewModel TemplateDataTraitCell => GetFromKernel<TemplateDataTraitCellViewModel>(MelbevoViewContext.Harvest);

        public TenKeyViewModel TenKey => GetFromKernel<TenKeyViewModel>(ViewContext.Application, newInstance: false);


        public ListViewViewModel TheListView => GetFromKernel<ListViewViewModel>(MelbevoViewContext.Harvest, newInstance: false);



        public TraitManagerViewModel TraitManager => GetFromKernel<TraitManagerViewModel>(MelbevoViewContext.Setup, newInstance: false);
        /// <summary>
        /// Requested with Any, so an existing instance of this type under any context is reused.
        /// The first instance is stored under CleanOnMain, the context the callback returns.
        /// </summary>
        public TraitSelectionLightboxViewModel TraitSelectionLightbox => GetFromKernel<TraitSelectionLightboxViewModel>(ViewContext.Any, newInstance: false, onCreateAction: vm => ViewContext.CleanOnMain);

        public UnitSetupViewModel UnitSetup => GetFromKernel<UnitSetupViewModel>(MelbevoViewContext.Setup, newInstance: false);

        public NoteTakingSettingsLightboxViewModel VisibleIDsLightbox => GetFromKernel<NoteTakingSettingsLightboxViewModel>(MelbevoViewContext.Harvest);

        /// <summary>
        /// Not cached here; it comes from the view model's own static Instance.
        /// </summary>
        public WaitToolboxViewModel WaitToolbox => WaitToolboxViewModel.Instance;

        public ToastPanelViewModel ToastPanel => GetFromKernel<ToastPanelViewModel>(ViewContext.Application, newInstance: false);

        public CycleButtonStateMachine CycleMachine => GetFromKernel<CycleButtonStateMachine>(MelbevoViewContext.Harvest, newInstance: false);

        public NavigationServiceSelectorViewModel NavigationServiceSelector => GetFromKernel<NavigationServiceSelectorViewModel>(MelbevoViewContext.HarvestSetup);

        public DatasourceSetupViewModel DatasourceSetup => GetFromKernel<DatasourceSetupViewModel>(MelbevoViewContext.HarvestSetup);

        /// <summary>
        /// Disposes only the shared kernel; cached view models are not cleaned here.
        /// </summary>
        public void Dispose()
        {
            Kernel.Dispose();
        }

        ViewContext IViewModelLocator.GetViewContext(ICleanup viewModel)
        {
            return GetViewContext(viewModel);
        }

        /// <summary>
        /// The first binding for a type wins; a later Bind for the same T is ignored rather than
        /// replacing it.
        /// </summary>
        public void Bind<T, T1>() where T : ICleanup where T1 : class, ICleanup, T
        {
            if (_mappings.ContainsKey(typeof(T)))
            {
                return;
            }
            _mappings.Add(typeof(T), typeof(T1));
        }

        /// <summary>
        /// Adapts the typed callback to the untyped overload and casts the result back to T.
        /// </summary>
        public T GetFromKernel<T>(ViewContext context, bool newInstance = true, Func<T,ViewContext> onCreateAction = null) where T : ICleanup
        {
            Func<ICleanup, ViewContext> wrappedAction = null;
            if (onCreateAction != null)
                wrappedAction = vm => onCreateAction((T) vm);

            return (T)GetFromKernel(typeof(T), context, newInstance, wrappedAction);
        }



        public ICleanup GetFromKernel(Type viewModelType, ViewContext context,  bool newInstance = true, Func<ICleanup,ViewContext> onCreateAction = null)
        {
            // Guid.Empty marks the shared instance for a context; a new Guid makes a key that no
            // later request can match.
            var token = newInstance ? Guid.NewGuid() : Guid.Empty;
            // Looking up the mapping means a request for a bound interface caches and creates
            // under the concrete type.
            var mappedType = _mappings.ContainsKey(viewModelType)
                        ? _mappings[viewModelType]
                        : viewModelType;
            var key = new ViewModelKey(context, token, mappedType);
            // Exact lookup through GetHashCode and Equals. This finds non-Any keys, and an Any key
            // only if one was stored under Any itself.
            if (_viewModels.ContainsKey(key))
            {
                return _viewModels[key];
            }

            // An Any key hashes by type alone while stored keys hash by context, token and type,
            // so the dictionary lookup misses them. A linear scan with Equals is needed. For
            // example, key (Any, Empty, T) and stored key (CleanOnMain, Empty, T) have different
            // hashes, but Equals is true.
            if (context == ViewContext.Any)
            {
                //Search for one we already have (don't add a key yet because we don't know the context)
                foreach (var vm in _viewModels)
                {
                    // Equals ignores the token when either side is Any, so this can return a
                    // per-call instance stored under any context.
                    if (vm.Key.Equals(key))
                    {
                        return vm.Value;
                    }
                }
            }

            //We didn't find it in the dictionary create it from the kernel
            var viewModel = (ICleanup)Kernel.Get(mappedType);


            //If the context is any - we know the context of the instance now, we can set it
            if (context == ViewContext.Any)
            {
                // With Any, the callback is the only source of the real context used to store the
                // new instance.
                if (onCreateAction == null)
                    throw new InvalidOperationException("If the ANY context is being used it must provide an on create action that returns the default view context.  The context is not assumed.");
                // The instance is stored under the returned context, not under Any, so later
                // CleanOnMain or other context cleaning reaches it.
                key = new ViewModelKey(onCreateAction(viewModel), token, mappedType);
            }

            // This runs the callback for every new instance; with Any it has already run once
            // above, so such callbacks are invoked twice.
            if (onCreateAction != null)
                onCreateAction(viewModel);


            // A cached key was not found above, so Add does not meet a duplicate here.
            _viewModels.Add(key,viewModel);
            return viewModel;
        }

        /// <summary>
        /// Reverse lookup by scanning values; it returns the context of the first entry whose view
        /// model equals the argument, or null if none is cached.
        /// </summary>
        public ViewContext GetViewContext(ICleanup viewModel)
        {
            if (viewModel == null)
                return null;

            if (_viewModels == null)
                return null;

            foreach (var vm in _viewModels)
            {
                if (vm.Value.Equals(viewModel))
                {
                    return vm.Key.Context;
                }
            }
            return null;
        }

        /// <summary>
        /// Cleans every cached view model across all contexts, then shuts down storage and the
        /// kernel, so no locator lookups should follow.
        /// </summary>
        public static void Cleanup()
        {
            // The values are copied first so that the loop is not enumerating the dictionary
            // itself while each Cleanup runs.
            var tempList = new List<ICleanup>(Instance._viewModels.Values);
            foreach (var viewModel in tempList)
            {
                viewModel?.Cleanup();
            }

            // Clearing after the loop drops every entry, including any added during cleanup.
            Instance._viewModels.Clear();


            // ReSharper disable once UseNullPropagation
            if (Kernel != null)
            {
                // Storage is closed only after all view models have been cleaned, and before the
                // kernel that owns it is disposed.
                var store = Kernel.Get<ISystemStorage>();
                store.Close();
                Kernel.Dispose();
            }
        }


        /// <summary>
        /// Calls Cleanup on every view model whose key context equals the given one and removes
        /// those entries; other contexts are untouched.
        /// </summary>
        private void CleanSpecificContext(ViewContext viewContext)
        {
            var itemsToRemove = new List<ViewModelKey>();
            // The keys are snapshotted so that the enumeration does not run over the live key
            // collection.
            foreach (var key in new List<ViewModelKey>(_viewModels.Keys).Where(key => key.Context == viewContext))
            {
                _viewModels[key].Cleanup();
                itemsToRemove.Add(key);
            }

            // Removal happens in a second pass, after every matching view model has been cleaned.
            foreach (var key in itemsToRemove)
            {
                _viewModels.Remove(key);
            }
        }
        /// <summary>
        /// Chooses how much of the cache to drop for a cleaning event, logging the context when a
        /// logger exists.
        /// </summary>
        private void CleanUpContext(ViewContext viewContext)
        {
            // ReSharper disable once UseNullPropagation
            if (App.Logger != null)
            {
                App.Logger.InfoFormatted("Cleaning ViewModel Context: {0}", viewContext);
            }

            // Application is the widest context: it cleans and clears every cached view model,
            // whatever its key.
            if (viewContext == ViewContext.Application)
            {
                foreach (var viewModel in _viewModels.Values)
                {
                    viewModel.Cleanup();
                }
                _viewModels.Clear();
            }
            else
            {
                // CleanOnMain also cleans entries stored under Any before its own entries are
                // cleaned below.
                if (viewContext == ViewContext.CleanOnMain)
                {
                    //Clean on Main means clean all automatic and on main
                    CleanSpecificContext(ViewContext.Any);

                   
                }
                

                //In both cases we want to clean up main as well.
                CleanSpecificContext(viewContext);
                
            }
        }

        /// <summary>
        /// Handler for ViewContextHub cleaning events; it logs a failure and rethrows it to the
        /// raiser.
        /// </summary>
        private void WhenViewContextIsCleaning(object sender, ViewContext viewContext)
        {
            try
            {
                CleanUpContext(viewContext);
            }
            catch (Exception e)
            {
                App.Logger.Error(e.Message, e);
                throw;
            }
        }

        /// <summary>
        /// Dictionary key for cached view models, with a wildcard rule: an Any context matches any
        /// context for the same type.
        /// </summary>
        private class ViewModelKey
        {
            private readonly ViewContext _context;
            private readonly Guid _token;
            private readonly Type _type;

            public ViewModelKey(ViewContext context, Guid token, Type type)
            {
                if (type == null)
                    throw new ArgumentNullException(nameof(type));

                _context = context;
                _token = token;
                _type = type;
            }

            public ViewContext Context => _context;

            /// <summary>
            /// Any keys hash by type alone, so two Any keys for one type collide, while Any and
            /// non-Any keys usually do not. Cross-context matches are therefore found by the scan
            /// in GetFromKernel, not by hashing.
            /// </summary>
            public override int GetHashCode()
            {
                if (_context == ViewContext.Any)
                {
                    return _type.GetHashCode();
                }
                unchecked
                {
                    // Combines context, token and type with the multiplier 397 in an unchecked
                    // block, so overflow wraps instead of throwing.
                    var hashCode = _context.GetHashCode();
                    hashCode = (hashCode * 397) ^ _token.GetHashCode();
                    hashCode = (hashCode * 397) ^ (_type != null ? _type.GetHashCode() : 0);
                    return hashCode;
                }
            }


            /// <summary>
            /// Goes through object.Equals, which handles nulls and then calls the override below.
            /// </summary>
            public static bool operator ==(ViewModelKey left, ViewModelKey right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(ViewModelKey left, ViewModelKey right)
            {
                return !Equals(left, right);
            }


            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Requires the exact runtime type of the key, not merely a compatible one.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((ViewModelKey)obj);
            }

            public override string ToString()
            {
                return $"{_context}, {_type} -- {_token}";
            }

            /// <summary>
            /// Type must match first; then Any on either side matches regardless of token.
            /// Otherwise contexts must be equal and the tokens must match, so (Setup, Empty, T)
            /// equals only another (Setup, Empty, T).
            /// </summary>
            private bool Equals(ViewModelKey other)
            {
                if (_type != other._type)
                {
                    return false;
                }

                if (_context == ViewContext.Any || other.Context == ViewContext.Any)
                {
                    return true;
                }

                if (_context == other.Context)
                {
                    return _token.Equals(other._token);
                }

                return false;
            }



        }

    }
}
