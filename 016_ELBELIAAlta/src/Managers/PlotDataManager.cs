/*
 * Turns collector device events into map storage writes and backup log entries, and keeps the
 * cached template flags up to date as the map, template or active collector changes. The
 * constructor subscribes to navigator, map and plugin events, then HookDevice attaches cycle,
 * sub-cycle, plot and tare handlers to the active collector and its attached collectors. A
 * finished cycle is gathered under the shared _lock, then saved outside it: map writes and backup
 * log writes run side by side, and subscribers get CycleDataSaved whether or not either save
 * worked. Map writes go through a Polly pipeline that reruns the whole save while it throws or
 * reports per-value errors. Dispose removes the handlers that the constructor and HookDevice
 * added.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using DotNext.Diagnostics;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm.Notification;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using ELBELIA.Plugins.Services;

// ReSharper disable InconsistentlySynchronizedField
namespace ELBELIA.Alta.Managers
{
    /// <summary>
    /// PlotDataManager is meant to handle translating from device events to map calls,
    /// plus potentially also handle some UI feedback for that, if the collection isn't
    /// a possible long running thing that the user could walk away from.
    /// </summary>
    [Injectable(InjectAs.Singleton)]
    [Injectable<IPlotDataPersistenceNotifier>(InjectAs.ForwardSingleton)]
    [Injectable<IPlotDataStorage>(InjectAs.ForwardSingleton)]
    public sealed partial class PlotDataManager : IDisposable, IPlotDataStorage, IPlotDataPersistenceNotifier
    {
        /// <summary>
        /// Pipeline configuration for data save operations with retry logic for transient failures.
        /// </summary>
        private static readonly ResiliencePipelineBuilder DataSaveRetryPipelineBuilder = 
            new ResiliencePipelineBuilder().AddRetry(new RetryStrategyOptions
            {
                MaxRetryAttempts = 5,
                ShouldHandle = new PredicateBuilder()
                    .Handle<Exception>()
                    .HandleResult(result => result is List<MapSaveError> errors && errors.Count > 0),
                BackoffType = DelayBackoffType.Exponential,
                UseJitter = true,
                MaxDelay = TimeSpan.FromSeconds(3),
                Delay = TimeSpan.FromMilliseconds(50),
            });
        
        private readonly IBackupLogManager _backupLogManager;
        private readonly IHarvestSessionProvider _harvestSessionProvider;
        private readonly IIdentifierContext _identifierContext;
        private readonly ILogger _logger;
        /// <summary>
        /// Cycle, plot and sub-cycle events each log to their own category name, so their output
        /// can be filtered apart from general messages.
        /// </summary>
        private readonly ILogger _cycleLogger;
        private readonly ILogger _plotLogger;
        private readonly ILogger _subCycleLogger;
        private readonly IMapProjectManager _mapProjectManager;
        private readonly INavigatorActivator _navigatorManager;
        private readonly IPluginAccessor _pluginAccessor;
        private readonly ITemplateContext _templateContext;
        /// <summary>
        /// One permit, so only one cycle gather runs at a time across both cycle-completed
        /// handlers. Saving happens after the permit is released, so the next cycle can gather
        /// while the previous one is still being written.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);
        /// <summary>
        /// The collector whose events are currently hooked. HookDevice reads it to detach from the
        /// previous collector before it attaches to the new one.
        /// </summary>
        private IPlotCollector? _currentCollector;
        /// <summary>
        /// These three flags are derived by CheckTemplate from the current template's traits. They
        /// reset to false when no map is loaded or there is no template.
        /// </summary>
        private bool _moistureEnabled;
        private bool _testWeightEnabled;
        private bool _weightIsRepetitive;

        /// <summary>
        /// Replaced whole by CheckTemplate, never changed in place.
        /// </summary>
        private IList<Trait> _traits = new List<Trait>();

        /// <summary>
        /// Raised from SaveCycleBundle once per processed cycle bundle, after both save attempts
        /// have finished, including when they failed.
        /// </summary>
        public event EventHandler<CycleDataSavedEventArgs>? CycleDataSaved;

        /// <summary>
        /// Dependencies are stored and events subscribed; each subscription here is removed again
        /// in Dispose. The constructor then runs HookDevice and CheckTemplate so a collector or
        /// template that already exists is picked up without waiting for a change event.
        /// </summary>
        [LocalizableAttribute(false)]
        public PlotDataManager(
            IPluginAccessor pluginAccessor,
            INavigatorActivator navigatorManager,
            IMapProjectManager mapProjectManager,
            IIdentifierContext identifierContext,
            ITemplateContext templateContext,
            IBackupLogManager backupLogManager,
            IHarvestSessionProvider harvestSessionProvider,
            ILoggerFactory loggerFactory)
        {
            _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
            _navigatorManager = navigatorManager ?? throw new ArgumentNullException(nameof(navigatorManager));
            _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
            _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
            _templateContext = templateContext;
            _backupLogManager = backupLogManager ?? throw new ArgumentNullException(nameof(backupLogManager));
            _harvestSessionProvider = harvestSessionProvider;
            // The ?. plus throw ensures loggerFactory is non-null past this line, so the next
            // three loggers can use it directly.
            _logger = loggerFactory?.CreateLogger("PlotDataManager") ?? throw new ArgumentNullException(nameof(loggerFactory));
            _cycleLogger = loggerFactory.CreateLogger("PlotDataManager.Cycle");
            _plotLogger = loggerFactory.CreateLogger("PlotDataManager.Plot");
            _subCycleLogger = loggerFactory.CreateLogger("PlotDataManager.SubCycle");

            _mapProjectManager.MapAccess.TemplateChanged += OnTemplateChanged;
            _mapProjectManager.ActiveMapChanged += WhenActiveMapActiveMapChanges;
            _navigatorManager.Navigator.NavigationPathCompleted += WhenNavigationPathCompletes;
            _navigatorManager.Navigator.CurrentCollectorPieceChanged += WhenCollectorPieceMoves;
            _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged += WhenActiveCollectorChanges;

            // Attaches to whichever collector is already active, since WhenActiveCollectorChanges
            // only runs on later changes.
            HookDevice();
            CheckTemplate();
        }

        /// <summary>
        /// Detaches the handlers from the collector that is active at the time of disposal and from
        /// its attached collectors, then from the navigator, map and plugin events.
        /// </summary>
        public void Dispose()
        {
            if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface != null)
            {
                IPlotCollector collector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
                
                collector.PlotCompleted -= OnPlotCompleted;
                collector.CycleCompleted -= OnCycleCompleted;

                if (collector is ITarableDevice asTarableDevice)
                {
                    asTarableDevice.TareWarning -= WhenTareWarningOccurs;
                }

                // Only attached devices that are themselves collectors had handlers to remove.
                foreach (var attachedDevice in collector.AttachedDevices)
                {
                    if (attachedDevice is IPlotCollector attachedPlotCollector)
                    {
                        attachedPlotCollector.PlotCompleted -= OnPlotCollectorPlotCompleted;
                        attachedPlotCollector.CycleCompleted -= OnPlotCollectorCycleCompleted;
                    }
                }
            }

            _navigatorManager.Navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceMoves;
            _mapProjectManager.MapAccess.TemplateChanged -= OnTemplateChanged;
            _mapProjectManager.ActiveMapChanged -= WhenActiveMapActiveMapChanges;
            _navigatorManager.Navigator.NavigationPathCompleted -= WhenNavigationPathCompletes;
            _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged -= WhenActiveCollectorChanges;
        }

        /// <summary>
        /// Wraps a save-to-map action with retry logic for transient failures.
        /// The action returns a list of save errors. Retries if any errors occur.
        /// </summary>
        /// <param name="storageAction">Action that performs the map save operation and returns any save errors.</param>
        /// <returns>Task that completes when save succeeds or after all retries exhausted.</returns>
        private async Task SaveToMapWithResilience(
            Func<IGeoMapStorage, Task<IReadOnlyList<MapSaveError>>> storageAction)
        {
            // The pipeline is rebuilt from the shared builder on every call. Polly retries a
            // thrown exception or a non-empty error list, up to 5 more attempts, so the whole
            // storage action can run six times. Delays start near 50 ms, double with jitter, and
            // are capped at 3 s. Once retries are exhausted, a remaining error list is turned
            // into an exception here, so the caller sees the failure.
            var remainingErrors = await DataSaveRetryPipelineBuilder.Build().ExecuteAsync(async _ =>
            {
                // Storage is read from MapAccess on each attempt, so a retry uses whichever
                // storage is current then. The result is copied into a List because the pipeline's
                // result predicate only matches List<MapSaveError>; any other list type would end
                // the retries at once.
                var result = await storageAction(_mapProjectManager.MapAccess.Storage).ConfigureAwait(false);
                return result.ToList();
            });

            // For example, if the sixth attempt still returns two errors, this throws "2 value(s)
            // failed to save to the map."
            if (remainingErrors.Count > 0)
            {
                throw new InvalidOperationException($"{remainingErrors.Count} value(s) failed to save to the map.");
            }
        }
        
        /// <summary>
        /// Reads the template only while a map is loaded, then sets the flags from trait names.
        /// Example: traits "Weight" (repetitive), "Moisture" and "TestWeightEop" give weight
        /// repetitive true and moisture true. Test weight stays false because names containing
        /// "Eop" are excluded; a trait named "TestWeight" would set it true.
        /// </summary>
        private void CheckTemplate()
        {
            Template? template = null;

            if (_mapProjectManager.MapAccess.IsLoaded)
            {
                template = _templateContext.Template;
            }

            if (template != null)
            {
                _traits = template.AllTraits;
                // Exact, case-sensitive name match; the first match decides whether weight is
                // repetitive.
                var weightTrait = _traits.FirstOrDefault(trait => trait.Name == "Weight");
                _weightIsRepetitive = weightTrait != null && weightTrait.Repetitive;
                _moistureEnabled = _traits.FirstOrDefault(trait => trait.Name == "Moisture") is not null;
                // Substring match, unlike the exact matches for weight and moisture.
                var testWeightTrait = _traits.FirstOrDefault(trait => trait.Name.Contains("TestWeight") && !trait.Name.Contains("Eop"));
                _testWeightEnabled = testWeightTrait is not null;
            }
            else
            {
                // A new empty list, so the previous template's trait list is left as it was.
                _traits = new List<Trait>();
                _weightIsRepetitive = false;
                _moistureEnabled = false;
                _testWeightEnabled = false;
            }
        }

        /// <summary>
        /// Detaches from the last hooked collector, then attaches to the current active one. If
        /// they are the same instance, its handlers are removed and added back, so they are never
        /// registered twice. _currentCollector is assigned last, so the next call detaches from
        /// exactly what this call attached.
        /// </summary>
        private void HookDevice()
        {
             if ( _currentCollector != null )
             {
                 _currentCollector.PlotCompleted -= OnPlotCompleted;
                 _currentCollector.CycleCompleted -= OnCycleCompleted;

                 if (_currentCollector is ITarableDevice asTarable)
                 {
                    asTarable.TareWarning -= WhenTareWarningOccurs;
                 }

                 if (_currentCollector is ISubCycleDevice asSubCycle)
                 {
                    asSubCycle.SubCycleCompleted -= OnSubCycleCompleted;
                 }

                 // The attached devices are read at detach time, so devices that were attached or
                 // removed since hooking are listed as they are now.
                 foreach (var attachedDevice in _currentCollector.AttachedDevices)
                 {
                     if (attachedDevice is IPlotCollector attachedPlotCollector)
                     {
                         attachedPlotCollector.CycleCompleted -= OnPlotCollectorCycleCompleted;
                     }
                 }
             }

             // May be null, in which case the old handlers are removed and nothing is attached.
             var collector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;

             if ( collector != null )
             {
                 collector.PlotCompleted += OnPlotCompleted;
                 collector.CycleCompleted += OnCycleCompleted;

                 if (collector is ITarableDevice asTarable)
                 {
                     asTarable.TareWarning += WhenTareWarningOccurs;
                 }
                 
                 if (collector is ISubCycleDevice asSubCycle)
                 {
                    asSubCycle.SubCycleCompleted += OnSubCycleCompleted;
                 }

                 foreach (var attachedDevice in collector.AttachedDevices)
                 {
                     if (attachedDevice is IPlotCollector attachedPlotCollector)
                     {
                         attachedPlotCollector.CycleCompleted += OnPlotCollectorCycleCompleted;
                     }
                 }
             }

             _currentCollector = collector;
        }

        private void OnTemplateChanged(object? sender, Storage.Map.TemplateChangedEventArgs e)
        {
            CheckTemplate();
        }

        private void WhenActiveCollectorChanges( object? sender, EventArgs e )
        {
            HookDevice();
        }

        /// <summary>
        /// Captures the navigation state on the raising thread, so the snapshot matches this piece
        /// change. The storage write then runs on the thread pool, and the handler does not wait
        /// for it.
        /// </summary>
        private void WhenCollectorPieceMoves(object? sender, CurrentCollectorPieceChangedEventArgs e)
        {
            var executedNavigationData = new ExecutedNavigationData
            {
                SerializedNavigationData = _navigatorManager.ActiveNavigationService.GetCurrentNavigationData().Serialize(),
                ExecutionTime = DateTime.Now,
                NavigationOrder = _pluginAccessor.Plugins.NavigationServices.NavigationOrder,
                NavigationServiceName = _navigatorManager.ActiveNavigationService.Name
            };

            Task.Run(() => _mapProjectManager.MapAccess.Storage.AddOrUpdateExecutedNavigations(executedNavigationData))
                .SafeFireAndForget();
        }

        /// <summary>
        /// When a navigation path finishes, the three "current" collection settings are cleared in
        /// one transaction, then the active collector is stopped. The stop happens only after the
        /// transaction's await has finished.
        /// </summary>
        private async void WhenNavigationPathCompletes( object? sender, AsyncEventArgs e )
        {
            await e.HandleAsync(async () =>
            {
                await _mapProjectManager.MapAccess.Storage.DoInTransaction(async _ =>
                {
                    await _mapProjectManager.MapAccess.Storage.SetCurrentCollectionMode(null)
                        .ConfigureAwait(false);
                    await _mapProjectManager.MapAccess.Storage.SetCurrentMoistureCurveName(string.Empty)
                        .ConfigureAwait(false);
                    await _mapProjectManager.MapAccess.Storage.SetCurrentTemplateName(string.Empty)
                        .ConfigureAwait(false);
                }).ConfigureAwait(false);

                // No collector may be active, in which case only the stored settings are cleared.
                if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface != null)
                {
                    await _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.StopCollection()
                        .ConfigureAwait(false);
                }
            }).ConfigureAwait(false);
        }

        private void WhenActiveMapActiveMapChanges( object? sender, EventArgs e )
        {
            CheckTemplate();
        }
        
        /// <summary>
        /// Builds a three-field row: the local timestamp, the localized warning label, and the
        /// property name with the tare value converted to display units. The row always goes to the
        /// backup log. It is also appended to the current plot's quick note, but only if the sender
        /// is a collector with collection enabled and there is a current observer plot.
        /// </summary>
        private void WhenTareWarningOccurs(object? sender, TareWarningEventArgs e)
        {
            var tareWarningData = new List<string>
            {
                DateTime.Now.ToString(CultureInfo.CurrentCulture),
                Resource.WarningPanelViewModel_OnTareWarning_Tare_Warning,
                $"{e.DeviceProperty.DisplayName}: {DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(e.DeviceProperty.Formatter, e.DeviceProperty.DevicePropertyUnits, e.TareValue)}"
            };

            _backupLogManager.Logger.LogData(tareWarningData);

            if (sender is IPlotCollector plotCollector && plotCollector.CollectionEnabled && _navigatorManager.Navigator.CurrentObserverPlot != null)
            {
                // The plot key is captured before Task.Run, so later navigation cannot change
                // which plot receives the note.
                var plotKey = new PlotKey(_navigatorManager.Navigator.CurrentObserverPlot.Range, _navigatorManager.Navigator.CurrentObserverPlot.Row);

                Task.Run(async () =>
                {
                    // The note is keyed the same way as weight data: by today when the weight
                    // trait is repetitive, otherwise by none.
                    var traitRepetitiveId = _weightIsRepetitive ? RepetitiveId.Today : RepetitiveId.None;
                    try
                    {
                        // The read and the write share one transaction, so the appended text
                        // builds on the note that was just read. Example: an existing note "A"
                        // becomes "A : t, w, p: v", and an empty note becomes "t, w, p: v".
                        await _mapProjectManager.MapAccess.Storage.DoInTransaction(async _ =>
                        {
                            var quickNote = await _mapProjectManager.MapAccess.Storage
                                .GetQuickNote(plotKey, traitRepetitiveId).ConfigureAwait(false);
                            await _mapProjectManager.MapAccess.Storage.SaveQuickNote(
                                $"{quickNote}{(string.IsNullOrEmpty(quickNote) ? string.Empty : " : ")}{string.Join(", ", tareWarningData)}",
                                plotKey, traitRepetitiveId).ConfigureAwait(false);
                        }).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        // A failure is only logged; the tare warning has already reached the
                        // backup log.
                        Log.ErrorSavingTareWarningQuickNote(_logger, ex, plotKey);
                    }
                }).SafeFireAndForget();
            }
        }

        /// <summary>
        /// Reads one value per enabled data source for this observer, cycle and plot, and adds each
        /// non-null value with its dependency values to the shared builder.
        /// </summary>
        private void GatherCycleDataFromDevice(IDevice device, IGrainMeasurer? grainMeasurer, ImmutableList<DataSourceCycleValue>.Builder cycleValuesBuilder, PlotKey plotKey, CollectionEventArgs e)
        {
            var dataSources = device.DataSources.Where(d => d.IsEnabled);

            foreach (IDataSourceProperty dataSource in dataSources)
            {
                // The measurer's weight, moisture and test weight sources are skipped here. The
                // bundle carries those readings in its own Weight, Moisture and TestWeight fields,
                // which are saved separately.
                if (grainMeasurer != null && dataSource == grainMeasurer.WeightDataSource ||
                    dataSource == grainMeasurer?.MoistureDataSource || dataSource == grainMeasurer?.TestWeightDataSource)
                {
                    continue;
                }
                
                // Each source has its own try, so one failing source is logged and skipped without
                // losing the values of the others.
                try
                {
                    var value = device.GetCycleValue(dataSource, e.Observer, e.CurrentCycle, plotKey.PlotRange, plotKey.PlotRow);

                    if (value != null)
                    {
                        cycleValuesBuilder.Add(new (new DevicePropertyValueCapture(dataSource, value.Value), value.DependencyValues));
                    }
                }
                catch (Exception ex)
                {
                    CycleDataLog.CaptureDataError(_cycleLogger, ex, dataSource.Name);
                }
            }
        }

        /// <summary>
        /// Handles a finished cycle from the main collector. If no map is loaded, it logs and
        /// returns before e.HandleAsync is used.
        /// </summary>
        private async void OnCycleCompleted(object? sender, CollectionEventArgs e)
        {
            if (!_mapProjectManager.MapAccess.IsLoaded)
            {
                CycleDataLog.StorageNotLoaded(_cycleLogger);
                return;
            }

            CycleDataLog.GatheringCycleData(_cycleLogger, e.CurrentCycle, e.Observer, e.FlushCycle);

            await e.HandleAsync(async () =>
            {
                // Started before the lock is taken, so the logged duration includes any wait for
                // the lock.
                var startTimestamp = new Timestamp();
                CycleDataBundle? bundle = null;

                try
                {
                    // Acquire lock to ensure thread-safe gathering of cycle data
                    using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
                    {
                        // Gathering holds the lock while saving does not; a null bundle means
                        // there is nothing to save.
                        bundle = await GatherCycleData(e).ConfigureAwait(false);
                    }

                    if (bundle == null)
                    {
                        return;
                    }

                    //I/O Bound - The actual saving to storage and backup log
                    await SaveCycleBundle(e, bundle).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any failure in gathering or saving is logged and shown to the user as a
                    // toast, instead of escaping the async void handler.
                    CycleDataLog.CycleDataProcessingError(_cycleLogger, ex);
                    await ToastNotification.ShowError(Resource.ErrorSavingCycleData).ConfigureAwait(false);
                }
                finally
                {
                    // Runs on every path. Cycle number, observer and flush are null when no bundle
                    // was built.
                    CycleDataLog.CycleDataSaved(_cycleLogger, bundle?.CycleData.CycleNumber, bundle?.Observer,
                        bundle?.CycleData.IsFlush, startTimestamp.ElapsedMilliseconds);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as OnCycleCompleted, for collectors attached to the main collector. It shares
        /// the same _lock and differs only in its log messages.
        /// </summary>
        private async void OnPlotCollectorCycleCompleted( object? sender, CollectionEventArgs e )
        {
            if (!_mapProjectManager.MapAccess.IsLoaded)
            {
                CycleDataLog.StorageNotLoaded(_cycleLogger);
                return;
            }

            CycleDataLog.GatheringData(_cycleLogger, e.CurrentCycle, e.Observer, e.FlushCycle);

            await e.HandleAsync(async () =>
            {
                var startTimestamp = new Timestamp();
                CycleDataBundle? bundle = null;

                try
                {
                    // Acquire lock to ensure thread-safe gathering of cycle data
                    using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
                    {
                        bundle = await GatherCycleData(e).ConfigureAwait(false);
                    }

                    if (bundle == null)
                    {
                        return;
                    }

                    //I/O Bound - The actual saving to storage and backup log
                    await SaveCycleBundle(e, bundle).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CycleDataLog.CycleDataProcessingError(_cycleLogger, ex);
                    await ToastNotification.ShowError(Resource.ErrorSavingCycleData).ConfigureAwait(false);
                }
                finally
                {
                    CycleDataLog.DataSaved(_cycleLogger, bundle?.CycleData.CycleNumber, bundle?.Observer,
                        bundle?.CycleData.IsFlush, startTimestamp.ElapsedMilliseconds);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The map save and the backup log save run at the same time on the thread pool. Each one
        /// catches and reports its own failure, so neither one's failure stops the other.
        /// </summary>
        private async Task SaveCycleBundle(
            CollectionEventArgs e,
            CycleDataBundle bundle)
        {
            // Separate concerns: Map storage save vs Backup log save
            // Map storage operations can fail and need retry/error handling
            // Backup log operations are simple file writes, short-circuit on failure
            var mapSaveTask = Task.Run(async () =>
            {
                try
                {
                    await SaveCycleBundleToMapStorage(bundle).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CycleDataLog.SaveToMapError(_cycleLogger, ex);
                    await ToastNotification.ShowError(Resource.ErrorSavingCycleDataToMap).ConfigureAwait(false);
                }
            });

            var backupTask = Task.Run(async () =>
            {
                try
                {
                    await SaveCycleBundleToBackupLog(bundle).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    CycleDataLog.SaveToBackupLogError(_cycleLogger, ex);
                    await ToastNotification.ShowError(Resource.ErrorSavingCycleDataToBackupLog).ConfigureAwait(false);
                }
            });

            // Wait for both tasks to complete (WhenAll ensures both finish even if one has exceptions)
            try
            {
                // Because each task catches its own exceptions, this await normally completes
                // without throwing.
                await Task.WhenAll(mapSaveTask, backupTask).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // This shouldn't happen since we catch within each task, but handle just in case
                CycleDataLog.PlotDataSavingError(_cycleLogger, ex);
            }

            // Always notify subscribers when data has been processed, regardless of save success/failure
            try
            {
                // The position is looked up after both saves have finished, so subscribers are
                // notified only after storage has been attempted.
                var dataPosition = await DataPositionHelper.GetDataPosition(
                    bundle.PlotPosition.Range,
                    bundle.PlotPosition.Row,
                    _mapProjectManager.MapAccess,
                    _identifierContext,
                    _navigatorManager.Navigator).ConfigureAwait(false);

                // Passes the cycle data from the bundle, whether or not it reached storage.
                await RaiseCycleDataSaved(new CycleDataSavedEventArgs(dataPosition, e.Observer, bundle.CycleData)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                CycleDataLog.PropagateSubCycleDataError(_cycleLogger, ex);
                await ToastNotification.ShowError(Resource.ErrorNotifyingSubCycleDataSaved).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Polly reruns the whole lambda on a retry, so the weight, moisture and test weight writes
        /// happen again along with the rest. An exception from one of those direct writes aborts
        /// the attempt and triggers a retry. Failures of individual data-source values are
        /// collected in the errors list instead.
        /// </summary>
        private Task SaveCycleBundleToMapStorage(CycleDataBundle bundle)
        {
            return SaveToMapWithResilience(async (IGeoMapStorage storage) =>
            {
                // Made fresh for each attempt, so the final result lists only the failures of the
                // last attempt.
                var errors = new List<MapSaveError>();

                if (bundle.CycleData.Weight != null)
                {
                    CycleDataLog.SavingCycleData(_cycleLogger, bundle.CycleData.Weight.GrainGageValue, "Weight",
                        bundle.PlotKey, bundle.CycleData.CycleNumber, bundle.RepetitiveId);

                    await storage.SaveCycleData(
                        bundle.CycleData.Weight.GrainGageValue,
                        new TraitDataKey("Weight", bundle.RepetitiveId, bundle.PlotKey),
                        bundle.CycleData.CycleNumber).ConfigureAwait(false);

                    await SaveCycleDependencies(storage, bundle.CycleData.Weight, bundle.PlotKey, bundle.CycleData.CycleNumber, errors)
                        .ConfigureAwait(false);
                }

                if (bundle.CycleData.Moisture != null)
                {
                    CycleDataLog.SavingCycleData(_cycleLogger, bundle.CycleData.Moisture.GrainGageValue, "Moisture",
                        bundle.PlotKey, bundle.CycleData.CycleNumber, bundle.RepetitiveId);

                    await storage.SaveCycleData(
                        bundle.CycleData.Moisture.GrainGageValue,
                        new TraitDataKey("Moisture", bundle.RepetitiveId, bundle.PlotKey),
                        bundle.CycleData.CycleNumber).ConfigureAwait(false);

                    await SaveCycleDependencies(storage, bundle.CycleData.Moisture, bundle.PlotKey, bundle.CycleData.CycleNumber, errors)
                        .ConfigureAwait(false);
                }

                if (bundle.CycleData.TestWeight != null)
                {
                    CycleDataLog.SavingCycleData(_cycleLogger, bundle.CycleData.TestWeight.GrainGageValue, "TestWeight",
                        bundle.PlotKey, bundle.CycleData.CycleNumber, bundle.RepetitiveId);

                    await storage.SaveCycleData(
                        bundle.CycleData.TestWeight.GrainGageValue,
                        new TraitDataKey("TestWeight", bundle.RepetitiveId, bundle.PlotKey),
                        bundle.CycleData.CycleNumber).ConfigureAwait(false);

                    await SaveCycleDependencies(storage, bundle.CycleData.TestWeight, bundle.PlotKey, bundle.CycleData.CycleNumber, errors)
                        .ConfigureAwait(false);
                }

                // Additional values are saved in order after the three fixed traits. A failure in
                // one is recorded and the loop continues with the next.
                foreach (var plotValue in bundle.CycleData.AdditionalData)
                {
                    await SaveCycleValue(storage, plotValue, bundle.PlotKey, bundle.CycleData.CycleNumber, errors)
                        .ConfigureAwait(false);
                }

                return errors;
            });
        }

        /// <summary>
        /// A data-source value is saved as property data. Its dependency values are saved for every
        /// kind of cycle value.
        /// </summary>
        private async Task SaveCycleValue(
            IGeoMapStorage storage,
            CycleValue plotValue, 
            PlotKey plotKey,
            int cycleNumber,
            List<MapSaveError> errors)
        {
            if (plotValue is DataSourceCycleValue dataSourceCycleValue)
            {
                await SaveCycleDataSourceData(
                    storage,
                    dataSourceCycleValue.Capture.Property,
                    plotValue.Value,
                    plotKey,
                    cycleNumber,
                    errors).ConfigureAwait(false);
            }

            await SaveCycleDependencies(storage, plotValue, plotKey, cycleNumber, errors)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// A null value is skipped without an error. Otherwise the trait bound to the property is
        /// looked up and the value is saved against it, with both steps inside the try.
        /// </summary>
        private async Task SaveCycleDataSourceData(
            IGeoMapStorage storage,
            IDeviceProperty? property,
            object? propertyValue,
            PlotKey plotKey,
            int cycleNumber,
            List<MapSaveError> errors)
        {
            if (propertyValue == null)
            {
                return;
            }

            try
            {
                var boundTrait = await _templateContext.GetTraitForDataSource(property)
                    .ConfigureAwait(false);

                await storage.SaveCyclePropertyData(
                    _cycleLogger,
                    property,
                    propertyValue,
                    plotKey,
                    cycleNumber,
                    boundTrait).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // ExceptionDispatchInfo keeps the original stack trace with the failing property.
                // Adding the error here makes the returned list non-empty, which starts a retry.
                errors.Add(new MapSaveError(ExceptionDispatchInfo.Capture(ex), property));
            }
        }
    }
}
