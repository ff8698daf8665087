/*
 * Runs the harvest-enabling step behind a lightbox, on a background task. OnLightboxLoad takes the
 * payload from the message and runs EnableHarvest on the thread pool. EnableHarvest first has
 * every enabled setup service configure harvest. It then prepares collection plugins, builds and
 * activates the template, runs the device setup script, saves the setup and activates the
 * navigators, changing Message before each stage. The payload field and the template context set
 * in the constructor are shared by all of these steps. After it succeeds, a "harvest" navigation
 * message is sent. On failure the error is shown, and either way the lightbox is closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class HarvestEnableViewModel : LightboxViewModel<HarvestEnableMessage>, DorneBex.Mvvm.ViewModel.IViewModel
    {
        #region Fields

        public const string PayloadKey = "payload";
        private readonly ILogger _logger;
        private readonly INavigatorActivator _navigationActivator;
        private readonly INoteTakingNavigatorActivator _noteTakingNavigatorActivator;
        private readonly IBackupLog _backupLog;
        private readonly IApplicationServiceProvider _services;
        private readonly IPluginHost _pluginHost;
        private readonly IMapStorageAccess _storageAccess;
        private readonly ISystemStorage _systemStorage;
        private string _message;
        private HarvestSetupPayload _payload;
        private ITemplateContext _templateContext;

        #endregion Fields

        #region Constructors

        public HarvestEnableViewModel(IPluginHost pluginHost, IMapStorageAccess storageAccess, ISystemStorage systemStorage, INavigatorActivator navigationActivator,
            INoteTakingNavigatorActivator noteTakingNavigatorActivator, IBackupLog backupLog, IApplicationServiceProvider services, ILogger logger)
        {
            // Six dependencies are checked for null here, so a missing one fails when the object
            // is built rather than partway through enabling.
            if (pluginHost == null)
            {
                throw new ArgumentNullException(nameof(pluginHost));
            }
            if (systemStorage == null)
            {
                throw new ArgumentNullException(nameof(systemStorage));
            }
            if (navigationActivator == null)
            {
                throw new ArgumentNullException(nameof(navigationActivator));
            }
            if (noteTakingNavigatorActivator == null)
            {
                throw new ArgumentNullException(nameof(noteTakingNavigatorActivator));
            }
            if (backupLog == null)
            {
                throw new ArgumentNullException(nameof(backupLog));
            }
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _logger = logger;
            _pluginHost = pluginHost;
            _storageAccess = storageAccess;
            _systemStorage = systemStorage;
            _navigationActivator = navigationActivator;
            _noteTakingNavigatorActivator = noteTakingNavigatorActivator;
            _backupLog = backupLog;
            _services = services;

            // The template context is resolved only once and kept. LoadTemplate creates the
            // template into it and sets it active. InitializeHarvestManager and StoreHarvestSetup
            // then read its Template, so this shared state ties the three steps together.
            _templateContext = _services.GetService<ITemplateContext>();
        }

        #endregion Constructors

        #region Properties

        public string Message
        {
            get => _message;
            // Only the enabling steps write this. Each write raises PropertyChanged so the bound
            // status text follows the current stage.
            private set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// The title is built by putting the host's data collection name into the resource format
        /// string.
        /// </summary>
        public string TitleBar => string.Format(Properties.Resource.CollectionEnablingStringFormat, _pluginHost.GetDataCollectionName());

        #endregion Properties

        #region Methods

        /// <summary>
        /// The steps run in a fixed order: setup services, then plugin paths, template, setup
        /// script, stored setup and finally navigators. Each stage is timed by taking the
        /// difference of two DateTime.Now readings and logging it at debug level. Any exception
        /// thrown here ends the whole enabling and is handled in OnLightboxLoad.
        /// </summary>
        private async Task EnableHarvest()
        {
            var stopwatch = DateTime.Now;
            if (_payload == null)
            {
                throw new HarvestException(Properties.Resource.HarvestEnableViewModel_EnableHarvest_Harvest_enabling_payload_was_null_);
            }

            foreach (var setup in _pluginHost.HarvestSetupServices.EnabledServiceInterfaces)
            {
                // The lambda lets each setup service report progress text, which is written to
                // Message and so appears in the lightbox while it works.
                setup.ConfigureHarvest(_storageAccess.Storage, _payload, message => Message = message);
            }

            var elapsed = DateTime.Now - stopwatch;
            _logger.DebugFormatted("Setups configured: {0} ms", elapsed.TotalMilliseconds);

            stopwatch = DateTime.Now;

            string mapRoot;
            string dataPath;
            // The branch is chosen by the host's navigation order, not the payload's.
            // PostCollection needs no plugin preparation. Any value other than the two handled
            // ones throws.
            switch (_pluginHost.NavigationOrder)
            {
                case NavigationOrder.PostCollection:
                    break;

                case NavigationOrder.Collection:
                    // Collection requires an active plot collector, and the check happens before
                    // any of its members are touched below.
                    if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface == null)
                    {
                        throw new HarvestException(Properties.Resource.HarvestEnableViewModel_EnableHarvest_A_GrainGage_has_not_been_enabled_);
                    }
                    _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.DisableDiagnostics();

                    // Resolve the rooted path where we will store data for collection plugins that perform export.
                    var mapInfo = await _storageAccess.CachedStorage.GetMapInfo();
                    mapRoot = mapInfo.Name;
                    // As an example, a map named FieldA gives MapsDataRoot\FieldA. Each storer
                    // plugin then gets its own subfolder beneath it, such as
                    // MapsDataRoot\FieldA\Exporter, which is created if it does not exist.
                    dataPath = Path.Combine(Locations.MapsDataRoot, mapRoot);

                    foreach (var service in _pluginHost.DataStorerServices.EnabledServices)
                    {
                        var pluginPath = Path.Combine(dataPath, service.Plugin.Name);
                        if (!Directory.Exists(pluginPath))
                        {
                            Directory.CreateDirectory(pluginPath);
                        }

                        // Tell the plugin where it should store its data
                        service.ServiceInterface.SetDataPath(pluginPath);
                        // Each storer is also given the map's settings store, alongside its data
                        // path.
                        service.ServiceInterface.SetMapSettingStore(_storageAccess.Storage.AsMapStorage());
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Post collection doesn't need to know anything
            if (_payload.NavigationOrder == NavigationOrder.Collection)
            {
                // Here the payload's navigation order decides whether the collector's collection
                // mode is copied from the payload.
                _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.CollectionMode = _payload.CollectionMode;
            }

            Message = Properties.Resource.HarvestEnableViewModel_EnableHarvest_Loading_template___;
            await LoadTemplate();
            elapsed = DateTime.Now - stopwatch;
            _logger.DebugFormatted("Template loaded: {0} ms", elapsed.TotalMilliseconds);

            stopwatch = DateTime.Now;
            // Only Collection needs to set up for harvest
            if (_pluginHost.NavigationOrder == NavigationOrder.Collection)
            {
                Message = Properties.Resource.Running_Setup_Script;
                // This runs synchronously inside the background task, so the step is finished
                // before the setup is stored.
                SetupCollection();
                elapsed = DateTime.Now - stopwatch;
                _logger.DebugFormatted("Collection script ran: {0} ms", elapsed.TotalMilliseconds);

                stopwatch = DateTime.Now;
            }

            Message = Properties.Resource.HarvestEnableViewModel_EnableHarvest_Storing_setup_information___;
            await StoreHarvestSetup();
            elapsed = DateTime.Now - stopwatch;
            _logger.DebugFormatted("Setup data saved: {0} ms", elapsed.TotalMilliseconds);

            stopwatch = DateTime.Now;
            Message = string.Format(Properties.Resource.CollectionEnablingStringFormat, _pluginHost.GetDataCollectionName());
            await InitializeHarvestManager();
            elapsed = DateTime.Now - stopwatch;
            _logger.DebugFormatted("Initialized Harvest: {0} ms", elapsed.TotalMilliseconds);
            Message = Properties.Resource.HarvestEnableViewModel_EnableHarvest_Loading_harvest_view___;

            _logger.InfoFormatted("Entering Harvest. Navigation: {0} Collection Mode: {1} Resuming: {2}", _payload.NavigationOrder, _payload.CollectionMode, _payload.IsResume);
        }

        /// <summary>
        /// First the payload's provider creates the navigator, and then it is activated together
        /// with the provider and the navigation data. Post-collection also activates a new
        /// note-taking navigator. The backup log header is written from the template's columns.
        /// </summary>
        private async Task InitializeHarvestManager()
        {
            // Load JavaScript libraries for the selected navigator (if any)
            var activeNavigator = _payload.NavigationServiceProvider
                .CreateNavigator(_payload.NavigationData, _storageAccess.MapContext, _services.GetService<IServiceProvider>());
            await _navigationActivator.ActivateNavigator(_payload.NavigationServiceProvider, _payload.NavigationData, await activeNavigator);

            if (_payload.NavigationOrder == NavigationOrder.PostCollection)
            {
                var noteNavigator = new NoteTakingNavigator();
                _noteTakingNavigatorActivator.ActivateNavigator(noteNavigator);
            }

            Template template;
            // The template made active by LoadTemplate is preferred. Only when the context has
            // none is the reserved NoteTaking template loaded from cached storage for
            // post-collection, or the Harvest template otherwise.
            if (_templateContext != null && _templateContext.Template != null)
            {
                template = _templateContext.Template;
            }
            else
            {
                template = _payload.NavigationOrder == NavigationOrder.PostCollection
                    ? await _storageAccess.CachedStorage.GetTemplate(ReservedTemplates.NoteTaking) :
                        await _storageAccess.CachedStorage.GetTemplate(ReservedTemplates.Harvest);
            }

            // The two flags decide which columns are taken from the template. One is whether the
            // payload's plot collector is an IHMGrainGage, and the other is whether the collection
            // mode is Point.
            IList<string> headerColumns = BackupLog.GetHeaderColumnsFromTemplate(template, _payload.PlotCollector is IHMGrainGage, _payload.CollectionMode == CollectionMode.Point);

            // When the list is null or empty, no header is written.
            if (headerColumns != null && headerColumns.Count > 0)
            {
                _backupLog.WriteHeader(headerColumns);
            }
        }

        /// <summary>
        /// The template is created from the payload's order, data sources and traits, and is then
        /// made the active template. After that, a repetition id is saved for each repetitive
        /// trait.
        /// </summary>
        private async Task LoadTemplate()
        {
            Template template;

            var templateOrder = _payload.NavigationOrder;

            IReadOnlyCollection<string> dataSources = _payload.DataSources;

            var args = new CreateTemplateArgs(templateOrder, dataSources,
                !_payload.CustomTraitsEnabled ? new Trait[0] : _payload.CustomTraits);
            args.IsRepetitiveData = _payload.RepetitiveWeight;
            template = await _templateContext.CreateTemplate(args);
            // The flag is read back after the template is created, so any change that creation
            // makes to IsRepetitiveData is carried into the payload.
            _payload.RepetitiveWeight = args.IsRepetitiveData;

            await _templateContext.SetActiveTemplate(template);

            var today = DateTime.Now.Date;
            // The value is today's date at midnight in the round-trip "o" format with invariant
            // culture, so the time part is always 00:00:00.
            var date = today.ToString("o", CultureInfo.InvariantCulture);

            //add a repid for every repetitive trait in this template
            if (template.AllTraits != null)
            {
                var repTraits = template.AllTraits.Where(t => t.Repetitive);
                foreach (var trait in repTraits)
                {
                    // Each key is the trait name followed by "__Spatial__RepId". A trait named
                    // Weight, for example, is stored under "Weight__Spatial__RepId".
                    await _storageAccess.Storage.SaveSetting(trait.Name + "__Spatial__RepId", date);
                }
            }
        }

        /// <summary>
        /// Work happens here only when the active collector is an IScriptedDevice. In that case it
        /// must have a script runner with a SetupForCollect script, or a HarvestException stops the
        /// enabling. Any other collector is left untouched.
        /// </summary>
        private void SetupCollection()
        {
            var iScripted = _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface as IScriptedDevice;
            if (iScripted != null)
            {
                var scripter = iScripted.ScriptRunner;
                // throw if no setup script!
                if (scripter == null || !scripter.HasDeviceScript(DeviceScriptType.SetupForCollect))
                {
                    throw new HarvestException(Properties.Resource.HarvestEnableViewModel_RunCollectionSetupScript_The_GrainGage_s_does_not_have_a_setup_script_);
                }

                _pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.SetupForCollect();

                // Call all the Collection Aware plugins (other than the plot collector, to prevent duplicate calls)
                foreach (var collectionAware in _pluginHost.CollectionAwareServices.EnabledServiceInterfaces)
                {
                    // Collection-aware services found in the collector's AttachedDevices are
                    // skipped, because they are not called a second time. When AttachedDevices is
                    // null, every enabled service is called.
                    if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.AttachedDevices == null ||
                        !_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.AttachedDevices.Contains(collectionAware))
                    {
                        collectionAware.SetupForCollect();
                    }
                }
            }
        }

        /// <summary>
        /// This saves the executed navigation, which holds the provider name, order, current time
        /// and serialized navigation data. It also saves the active template name and a setting
        /// chosen by the host's navigation order, then records the current map in system storage.
        /// </summary>
        private async Task StoreHarvestSetup()
        {
            var serializedData = _payload.NavigationData.SerializeToString();
            var navigationData = new ExecutedNavigationData(_payload.NavigationServiceProvider.Name, _payload.NavigationOrder, DateTime.Now,
                serializedData);

            await _storageAccess.Storage.AddOrUpdateExecutedNavigations(navigationData);
            await _storageAccess.Storage.SetCurrentTemplateName(_templateContext.Template.Name);

            switch (_pluginHost.NavigationOrder)
            {
                case NavigationOrder.PostCollection:
                    // Post-collection keeps the note-taking collection order as its string form
                    // under the reserved CollectionOrder setting.
                    await _storageAccess.Storage.SaveSetting(ReservedSettings.CollectionOrder, _payload.NoteTakingCollectionOrder.ToString());
                    break;

                case NavigationOrder.Collection:
                    await _storageAccess.Storage.SetCurrentCollectionMode(_payload.CollectionMode);
                    break;

                default:
                    // This matches the switch in EnableHarvest: only PostCollection and Collection
                    // are handled.
                    throw new ArgumentOutOfRangeException();
            }

            // The sub-map identifier is passed as null when the map context has no sub-map
            // context.
            await _systemStorage.SetCurrentMap(_storageAccess.Storage.MapProjectIdentifier, _storageAccess.MapContext.SubMapContext?.Identifier);
        }

        /// <summary>
        /// Because this is async void, every failure has to be handled here, since no caller can
        /// observe it.
        /// </summary>
        protected override async void OnLightboxLoad(HarvestEnableMessage msg)
        {
            _payload = msg.Payload;

            // Ensure the payload was actually set
            if (_payload == null)
            {
                // Without a payload, the lightbox is closed and an error is shown. None of the
                // enabling steps run.
                HideLightbox(OverlayMessageResult.OperationCompleted);
                UserNotification.SendError(Properties.Resource.HarvestEnableViewModel_EnableHarvest_Harvest_enabling_payload_was_null_, Properties.Resource.HarvestEnableViewModel_HandleHarvestSetupMessage_Error_Enabling_Harvest);
                return;
            }

            try
            {
                await EnableHarvestAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);

                // Only one level is unwrapped. When the exception wraps another, the inner message
                // is shown so the user sees the underlying cause.
                var thrownEx = ex;
                if (ex.InnerException != null)
                {
                    thrownEx = ex.InnerException;
                }

                // Show the error and leave map enabling
                UserNotification.SendError(thrownEx.Message, Properties.Resource.HarvestEnableViewModel_HandleHarvestSetupMessage_Error_Enabling_Harvest);
                // The return still runs the finally block, so the lightbox closes on failure as
                // well. It skips the navigation to the harvest screen below.
                return;
            }
            finally
            {
                // This runs on success and on failure alike.
                Close();
            }

            // Navigate to the appropriate Map Data screen
            Messenger.Default.Send(new GenericMessage<string>("harvest"), Messaging.MainNavigation.Token);
            ViewContextHub.CleanViewContext(this, MelbevoViewContext.HarvestSetup);
        }

        private void Close()
        {
            // Close window/lightbox
            HideLightbox(OverlayMessageResult.OperationCompleted);
        }

        /// <summary>
        /// The view factory releases view models by disposing them.
        /// </summary>
        public void Dispose() => Cleanup();

        private Task EnableHarvestAsync()
        {
            // Task.Run with an async delegate returns a task that completes when EnableHarvest
            // finishes. Its exceptions reach the await in OnLightboxLoad.
            return Task.Run(EnableHarvest);
        }
        /// <summary>
        /// The payload given here travels in the message. OnLightboxLoad reads that payload before
        /// anything else runs.
        /// </summary>
        public static HarvestEnableMessage ShowLightbox(HarvestSetupPayload payload)
        {
            var message = new HarvestEnableMessage(payload);
            message.Show();
            return message;
        }
        #endregion Methods
    }
}
