/*
 * Runs cloud synchronization for map projects through sessions, keyed by project identifier in an
 * immutable dictionary. The controller creates each session under a semaphore, opening the
 * project's storage and rejecting storage that cannot sync to the cloud. It raises the started
 * event for each new session and the completed event when a session is removed. A session checks
 * license and cloud access, then runs one background sync task that broadcasts status messages
 * every second. Sync failures reported by the storage are handled one at a time by asking the user
 * to discard, retry or abort, and a database backup is taken before the first discard or retry. A
 * session removes itself from the controller when its task ends or when it is disposed.
 */
using System.IO;
using System.Net.Http;
using ELBELIA.Alta.Cloud;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels.Maps;
using Microsoft.Datasync.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AsyncAwaitBestPractices;
using DotNext.Threading;
using DorneBex.Core;
using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.DataSync.CloudSync;
using DorneBex.Licensing;
using DorneBex.Licensing.Subscription;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.WebApi.Shared.Models.Enums;
using System.Runtime.ExceptionServices;
using DorneBex.Mvvm.Notification;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta;

/// <summary>
/// Registered both as ISynchronizationController and as itself. It holds the session table and the
/// failure-notification state that sessions use through their back reference.
/// </summary>
[Injectable<ISynchronizationController>(InjectAs.ForwardSingleton)]
[Injectable(InjectAs.Singleton)]
public class SynchronizationController : ISynchronizationController
{
    private readonly IAccountManager _accountManager;
    private readonly IAnalytics _analytics;

    private readonly IMapProjectImportService _importService;
    private readonly ILogger _logger;
    private readonly ILoggerFactory _loggerFactory;

    private readonly IMapProjectManager _mapProjectManager;
    /// <summary>
    /// The last exception seen by HandleUnknownSyncError. A later failure with the same type and
    /// message skips the notification branch and is only logged.
    /// </summary>
    private ExceptionDispatchInfo? _lastFailure;

    /// <summary>
    /// Counts HttpRequestExceptions that reach the notification branch. Only the call that brings
    /// it to exactly 2 shows a toast: counts 1, 3, 4 and so on return early.
    /// </summary>
    private int _networkFailCount;
    /// <summary>
    /// Replaced, never mutated, under _synchronizationSessionLock. This lets
    /// SynchronizationSessions read a consistent snapshot without taking the lock.
    /// </summary>
    private ImmutableDictionary<MapProjectIdentifier, SynchronizationSession>
        _synchronizationSessions = ImmutableDictionary<MapProjectIdentifier, SynchronizationSession>.Empty;

    public TimeSpan SynchronizationInterval { get; set; } = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Guards both dictionary replacements and the storage open in
    /// GetOrCreateSynchronizationSession, so two concurrent calls cannot open the same project
    /// twice.
    /// </summary>
    private readonly SemaphoreSlim _synchronizationSessionLock = new(1, 1);


    public SynchronizationController(IMapProjectManager mapProjectManager, IMapProjectImportService importService, IAccountManager accountManager,
        IAnalytics analytics, ILoggerFactory loggerFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _importService = importService ?? throw new ArgumentNullException(nameof(importService));
        _analytics = analytics ?? throw new ArgumentNullException(nameof(analytics));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
        _logger = loggerFactory.CreateLogger<SynchronizationController>();
    }

    /// <summary>
    /// Built from the immutable dictionary's values, so the returned list does not change when
    /// sessions are added or removed later.
    /// </summary>
    public ImmutableList<ISynchronizationSession> SynchronizationSessions =>
        _synchronizationSessions.Values.Cast<ISynchronizationSession>().ToImmutableList();

    public event EventHandler<SynchronizationSessionEventArgs>? SynchronizationSessionCompleted;
    public event EventHandler<SynchronizationSessionEventArgs>? SynchronizationSessionStarted;


    /// <summary>
    /// Returns once the session's background sync has signalled that it started, or right away when
    /// the license or cloud-access checks fail. It does not wait for the sync to finish; use
    /// WaitForCompletion for that. An ArgumentException comes out of
    /// GetOrCreateSynchronizationSession when the project's storage cannot sync to the cloud.
    /// </summary>
    public async Task<ISynchronizationSession?> Synchronize(MapProjectIdentifier mapProjectIdentifier,
        CloudSyncDirection direction = CloudSyncDirection.Bidirectional)
    {
        var session = await GetOrCreateSynchronizationSession(mapProjectIdentifier);

        await session.StartSynchronization(direction);

        return session;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only logs when disposing. Sessions are not tracked or disposed here.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _logger.LogDebug("Disposing sync controller");
        }
    }

    /// <summary>
    /// Decides whether a sync exception becomes a user toast. Timeouts, early network errors and
    /// name-resolution failures are only logged, and a repeat of the previous failure skips the
    /// toast.
    /// </summary>
    private void HandleUnknownSyncError(Exception ex)
    {
        // A failure with the same type and message as _lastFailure skips straight to the capture
        // and logging below, without touching _networkFailCount.
        if (_lastFailure is null || _lastFailure.SourceException.Message != ex.Message || _lastFailure.SourceException.GetType() != ex.GetType())
        {
            switch (ex)
            {
                // Returns before _lastFailure is captured, so consecutive timeouts all take this
                // path and are only logged.
                case TimeoutException:
                    _logger.LogWarning("Silently failing sync timeout exception");
                    return;
                case HttpRequestException:
                    _logger.LogWarning("Assuming http exception is network related");
                    // Example: the first HTTP error makes the count 1 and returns. The second
                    // makes it 2 and falls through to the toast. A third makes it 3 and returns
                    // again. None of these early returns record _lastFailure.
                    _networkFailCount++;
                    if (_networkFailCount != 2)
                    {
                        return;
                    }

                    break;
            }

            // Prefers the inner exception's message, because that is where the name-resolution
            // text is checked.
            var msg = ex.InnerException?.Message ?? ex.Message;
            if (msg.Contains("remote name could not be resolved"))
            {
                _logger.LogWarning(ex, "Silently failing cloud sync failure");
                return;
            }

            var notificationMessage = Resource.SynchronizationController_Failed_to_synchronize_database_with_cloud__Check_internet_connection_;
            // A 401 response from the datasync service swaps the generic connectivity text for the
            // access-level message.
            if (ex is DatasyncInvalidOperationException
                {
                    Response: { StatusCode: System.Net.HttpStatusCode.Unauthorized }
                })
            {
                notificationMessage =
                    Resource.SynchronizationController_You_don_t_seem_to_have_access_to_this_project__Please_confirm_your_access_level_and_if_you_still_have_problems_try_logging_out_and_back_into_your_account_;
            }

            // Not awaited, so the caller is not held up while the toast is displayed.
            ToastNotification.ShowWarning(notificationMessage, string.Empty).SafeFireAndForget();
        }

        // Recorded for the repeat check above only on paths that did not return early.
        _lastFailure = ExceptionDispatchInfo.Capture(ex);

        _logger.LogWarning(ex, "Error occurred during synchronization");
        if (_logger.IsEnabled(LogLevel.Debug))
        {
            // Under debug logging the exception is written a second time with a different message.
            _logger.LogWarning(ex, "Unknown sync error");
        }
    }


    /// <summary>
    /// Returns the existing session for the identifier, or opens the project's storage and creates
    /// one. Only a newly created session raises SynchronizationSessionStarted.
    /// </summary>
    private async Task<SynchronizationSession> GetOrCreateSynchronizationSession(
        MapProjectIdentifier mapProjectIdentifier)
    {
        SynchronizationSession? session;
        // The lock is held across OpenMapProject, so a second caller for the same project waits
        // and then finds the session already stored.
        using (await _synchronizationSessionLock.WaitAsyncAsDisposable())
        {
            if (_synchronizationSessions.TryGetValue(mapProjectIdentifier, out session))
            {
                return session;
            }

            var storageAccess = await _mapProjectManager.OpenMapProject(mapProjectIdentifier, SubMapIdentifier.None);
            // The opened access is disposed before throwing, so a rejected project does not keep
            // its storage open.
            if (storageAccess.Storage is not ICloudMapStorage)
            {
                storageAccess.Dispose();
                throw new ArgumentException("The specified map project identifier is not for a synchronizable map");
            }

            session = new SynchronizationSession(storageAccess,
                this,
                _importService,
                _analytics,
                _loggerFactory.CreateLogger<SynchronizationSession>());
            // Stored under the storage's own identifier, which is also the key CompleteSession
            // removes by.
            _synchronizationSessions = _synchronizationSessions.Add(storageAccess.Storage.MapProjectIdentifier, session);
        }

        // Raised after the lock is released, so handlers can call back into the controller without
        // deadlocking on the semaphore.
        await SynchronizationSessionStarted.InvokeAsync(this, new SynchronizationSessionEventArgs(session));
        return session;
    }

    /// <summary>
    /// Can run twice for one session: from the background task's finally block and again from
    /// DisposeAsync. ImmutableDictionary.Remove leaves the dictionary as it is when the key is
    /// already gone.
    /// </summary>
    private async Task CompleteSession(SynchronizationSession session)
    {
        // The dictionary is replaced under _synchronizationSessionLock, so a concurrent
        // GetOrCreateSynchronizationSession call cannot overwrite this removal.
        using (await _synchronizationSessionLock.WaitAsyncAsDisposable())
        {
            _synchronizationSessions =
                _synchronizationSessions.Remove(session.MapProjectIdentifier);
        }
        // Raised on every call, including the second call described above.
        await SynchronizationSessionCompleted.InvokeAsync(this, new SynchronizationSessionEventArgs(session));
    }

    /// <summary>
    /// One project's synchronization run. It owns the storage access passed in and disposes it in
    /// DisposeAsync. It also keeps per-run state for the discard, retry and abort dialog.
    /// </summary>
    public sealed class SynchronizationSession : ISynchronizationSession, IAsyncDisposable
    {
        private readonly IAnalytics _analytics;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Sync errors whose discard is deferred until the next SyncCompleted event. There they are
        /// cleaned up in reverse order and then cleared.
        /// </summary>
        private readonly List<SyncError> _failedDiscard = [];
        private readonly ILogger<SynchronizationSession> _logger;
        private readonly IMapProjectImportService _mapProjectImportService;
        private readonly IMapStorageAccess _storageAccess;
        /// <summary>
        /// Set when the background task finishes. It is also set by the ContinueWith when
        /// cancellation stops the task before its body runs, so WaitForCompletion cannot hang in
        /// that case.
        /// </summary>
        private readonly AsyncManualResetEvent _syncCompleted = new(false);
        private readonly SemaphoreSlim _syncLock = new(1, 1);
        /// <summary>
        /// Released when SynchronizeAsync begins the actual sync or exits, or by the cancellation
        /// registration in StartSynchronization.
        /// </summary>
        private readonly AsyncManualResetEvent _syncStarted = new(false);
        private readonly SynchronizationController _synchronizationController;
        /// <summary>
        /// Holds a DiscardAll or RetryAll choice made with the dialog's checkbox, so later failure
        /// batches in this session reuse it. Abort clears it, and so does the cleanup after
        /// SyncCompleted.
        /// </summary>
        private SyncFailureUserResponse? _applyToAll;
        /// <summary>
        /// Set by BackupProject so only one backup is taken per failure episode, and reset in
        /// OnSyncCompletedAfterFailedDiscard. While it is true, a failed discard is not logged as
        /// critical.
        /// </summary>
        private bool _backupInProgress;

        private CloudSyncDirection _direction;
        /// <summary>
        /// An int rather than a bool so DisposeAsync can flip it atomically with
        /// Interlocked.CompareExchange.
        /// </summary>
        private int _disposed;

        /// <summary>
        /// Assigned once and not cleared here. Later StartSynchronization calls on the same session
        /// therefore only wait on _syncStarted instead of starting another run.
        /// </summary>
        private Task? _syncTask;

        public SynchronizationSession(IMapStorageAccess mapStorageAccess, SynchronizationController synchronizationController,
            IMapProjectImportService mapProjectImportService, IAnalytics analytics, ILogger<SynchronizationSession> logger)
        {
            _synchronizationController = synchronizationController ?? throw new ArgumentNullException(nameof(synchronizationController));
            _mapProjectImportService = mapProjectImportService ?? throw new ArgumentNullException(nameof(mapProjectImportService));
            _analytics = analytics ?? throw new ArgumentNullException(nameof(analytics));
            _logger = logger;
            _cancellationTokenSource = new CancellationTokenSource();
            _storageAccess = mapStorageAccess;
            // The session needs the cloud storage interface for sync, pending counts and events,
            // so any other storage is rejected at construction.
            MapStorage = (mapStorageAccess.Storage as ICloudMapStorage) ??
                         throw new ArgumentException(
                             "The provided map storage access does not support cloud synchronization",
                             nameof(mapStorageAccess));
            MapProjectIdentifier = MapStorage.MapProjectIdentifier;
            Status = SynchronizationStatus.NotRunning;
        }

        public ICloudMapStorage MapStorage { get; }

        public ExceptionDispatchInfo? SynchronizationError { get; private set; }

        public async ValueTask DisposeAsync()
        {
            // Only the first caller gets past this check, so cancellation, removal and storage
            // disposal happen once.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
            {
                return;
            }

            // A running sync is cancelled and given up to five seconds to finish. Any exception
            // from that wait, including its own timeout, is swallowed so disposal continues.
            if (!_syncCompleted.IsSet)
            {
                await Cancel();
                try
                {
                    await WaitForCompletion(new CancellationTokenSource(TimeSpan.FromSeconds(5)).Token);
                }
                catch
                {
                }
            }

            // The session is removed from the controller before its storage access is disposed.
            await _synchronizationController.CompleteSession(this);
            await _storageAccess.TryDisposeAsync();
        }

        public SynchronizationStatus Status { get; private set; }

        public MapProjectIdentifier MapProjectIdentifier { get; }

        /// <summary>
        /// Uses _direction, which keeps its default value until StartSynchronization sets it. The
        /// caller owns the returned subscription and disposes it to stop progress updates; it is
        /// also disposed when the storage is disposed.
        /// </summary>
        public IDisposable AttachProgressNotifier(IProgressNotifier progressNotifier)
        {
            var progressSubscription = WireUpProgress(MapStorage, progressNotifier, _direction);
            return progressSubscription;
        }

        /// <summary>
        /// Cancels the single token shared by Task.Run, SynchronizeAsync and the start wait in
        /// StartSynchronization. Once cancelled, the token is never renewed.
        /// </summary>
        public Task Cancel()
        {
            return _cancellationTokenSource.CancelAsync();
        }

        public event EventHandler? SessionCompleted;

        public async Task WaitForCompletion(CancellationToken cancellationToken)
        {
            await _syncCompleted.WaitAsync(cancellationToken);
        }

        /// <summary>
        /// Checks access, starts the background task on the first call, then waits until the sync
        /// has begun. _syncLock serializes callers, so _syncTask is assigned only once.
        /// </summary>
        public async Task StartSynchronization(CloudSyncDirection direction)
        {
            using (await _syncLock.WaitAsyncAsDisposable())
            {
                // Both access checks run on every call, before _syncTask is looked at. A failing
                // check sets Status to Cancelled and returns before the start wait below.
                if (!await _synchronizationController._accountManager.ActiveUserHasAccessTo(default(LicenseScope)))
                {
                    _logger.LogWarning("User does not have a valid license so cloud sync will be skipped");
                    Status = SynchronizationStatus.Cancelled;
                    return;
                }

                var account = _synchronizationController._accountManager.ActiveAccount;
                if (!account.HasCloudAccess())
                {
                    _logger.LogWarning("User does not have cloud access, skipping sync");
                    Status = SynchronizationStatus.Cancelled;
                    return;
                }

                if (_syncTask is null)
                {
                    // Cleared so the wait at the end of this method blocks until this new run
                    // signals it.
                    _syncStarted.Reset();
                    _direction = direction;
                    // The token is passed to Task.Run, so cancelling before the task is scheduled
                    // skips the body entirely. The OnlyOnCanceled continuation then sets
                    // _syncCompleted, because the finally block never runs.
                    _syncTask = Task.Run(async () =>
                        {
                            try
                            {
                                // StartWith sends one status message on subscription, and the
                                // zero-due timer sends another shortly after and then once a
                                // second. Disposing the subscription when the using block ends
                                // stops the broadcasts.
                                using (Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1)).Select(_ => Unit.Default)
                                           .StartWith(Unit.Default)
                                           .Subscribe(_ =>
                                           {
                                               WeakReferenceMessenger.Default.Send(new MapSyncStatusUpdatedMessage(MapStorage.MapProjectIdentifier, MapStorage.PendingPushOperations,
                                                                               MapStorage.PendingPullOperations, MapStorage.SyncInProgress));
                                           }))
                                {
                                    // Subscribed before Sync starts so failures raised during it
                                    // reach the user dialog. It is removed in the finally block.
                                    MapStorage.SyncFailed += WhenSyncFailed;
                                    await SynchronizeAsync(MapStorage, direction, _syncStarted, _logger, _cancellationTokenSource.Token);
                                    // Also reached when the storage is offline-only, because
                                    // SynchronizeAsync returns without syncing.
                                    Status = SynchronizationStatus.Succeeded;
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                SynchronizationError = null;
                                Status = SynchronizationStatus.Cancelled;
                            }
                            catch (Exception ex)
                            {
                                _logger.LogWarning(ex, "Background synchronization failed");
                                _ = await ToastNotification.ShowWarning(Resource
                                        .SynchronizationController_A_background_synchronization_attempt_was_unsuccessful_);
                                SynchronizationError = ExceptionDispatchInfo.Capture(ex);
                                Status = SynchronizationStatus.Failed;
                            }
                            finally
                            {
                                // The finally block unsubscribes, broadcasts completion and raises
                                // SessionCompleted. It sets _syncCompleted before removing the
                                // session from the controller, so waiters are released even if
                                // removal is slow.
                                MapStorage.SyncFailed -= WhenSyncFailed;
                                WeakReferenceMessenger.Default.Send(new MapSyncSessionCompletedMessage(MapStorage.MapProjectIdentifier));
                                await SessionCompleted.InvokeAsync(this);
                                _syncCompleted.Set();
                                await _synchronizationController.CompleteSession(this);
                            }
                        }, _cancellationTokenSource.Token)
                        .ContinueWith(_ => _syncCompleted.Set(), TaskContinuationOptions.OnlyOnCanceled);
                }
                else if (_direction != direction)
                {
                    _logger.LogWarning("Synchronization requested with different sync direction that existing session");
                }
            }

            // The registration sets _syncStarted on cancellation, so this wait ends if the session
            // is cancelled before the sync signals its start.
            using (_cancellationTokenSource.Token.Register(s => ((AsyncManualResetEvent?)s)?.Set(), _syncStarted))
            {
                await _syncStarted.WaitAsync(_cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Static and given its collaborators as parameters. It only translates the direction into
        /// push and pull flags and runs the storage sync.
        /// </summary>
        private static async Task SynchronizeAsync(ICloudMapStorage storage, CloudSyncDirection direction, AsyncManualResetEvent syncStarted,
            ILogger logger, CancellationToken cancellationToken)
        {
            try
            {
                if (storage.IsOfflineOnly)
                {
                    logger.LogDebug("No need to sync offline only database");
                    return;
                }

                logger.LogDebug("Beginning cloud sync operation with direction {SyncDirection}", direction);
                // Signalled before Sync runs, so StartSynchronization returns while the sync is
                // still in progress.
                syncStarted.Set();
                // Bidirectional sets both flags, PullOnly sets only pull, and PushOnly sets only
                // push.
                var performPull = direction is CloudSyncDirection.Bidirectional or CloudSyncDirection.PullOnly;
                var performPush = direction is CloudSyncDirection.Bidirectional or CloudSyncDirection.PushOnly;
                var syncOptions = new SynchronizeOptions(performPush, performPull);
                await storage.Sync(syncOptions, cancellationToken);
            }
            finally
            {
                // Also signals on the offline-only return and when Sync throws, so a waiter in
                // StartSynchronization is always released.
                syncStarted.Set();
            }
        }

        /// <summary>
        /// Builds one disposable that shows failure toasts and pushes push and pull progress to the
        /// notifier every second. It tears itself down when the storage reports that it is
        /// disposed.
        /// </summary>
        private static CompositeDisposable WireUpProgress(ICloudMapStorage storage, IProgressNotifier progressNotifier,
            CloudSyncDirection direction)
        {
            var onSyncFailed = Observable.FromEventPattern<SyncFailedEventArgs>(
                    h => storage.SyncFailed += h,
                    h => storage.SyncFailed -= h)
                .Select(x => x.EventArgs)
                .Subscribe(error =>
                {
                    // Sends one error toast per failure message.
                    error.Failures.ForEach(f => ToastNotificationPost.SendError(f.Message));
                });

            var compositeDisposable = new CompositeDisposable(onSyncFailed);
            // The pull count is nullable. A null or zero count leaves the starting value null, so
            // the first positive count seen later becomes the baseline.
            var startingPullOperations = storage.PendingPullOperations > 0 ? storage.PendingPullOperations : null;
            // The push total is captured once here, while the pull total can still be set later by
            // the timer.
            double totalPendingPull = startingPullOperations.GetValueOrDefault();
            double totalPendingPush = storage.PendingPushOperations;
            progressNotifier.UpdateStatusWithEllipsis(Resource.Syncing);

            // Publish and RefCount let the pull and push subscriptions share one timer. The timer
            // stops when both are disposed.
            var refreshTimer = Observable
                .Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1))
                .Select(_ => Unit.Default)
                .Publish()
                .RefCount();

            ProgressSplitter? splitter = null;
            IProgressNotifier pushProgressNotifier;
            IProgressNotifier pullProgressNotifier;
            // In bidirectional mode each direction fills half of the parent notifier. A single
            // direction reports into the whole notifier.
            if (direction == CloudSyncDirection.Bidirectional)
            {
                splitter = new ProgressSplitter(progressNotifier);
                pushProgressNotifier = splitter.Split(0.5);
                pullProgressNotifier = splitter.Split(0.5);
            }
            else
            {
                pushProgressNotifier = progressNotifier;
                pullProgressNotifier = progressNotifier;
            }

            if (direction is CloudSyncDirection.Bidirectional or CloudSyncDirection.PullOnly)
            {
                // Example: the baseline starts null and the first tick sees 40 pending pulls, so
                // total becomes 40 and progress (40-40)/40 = 0. A later tick with 10 pending gives
                // 0.75. While the count stays null, progress is indeterminate. A count of 0 with
                // no baseline falls through to Complete.
                var updatePullProgress = refreshTimer.StartWith(Unit.Default).Subscribe(_ =>
                {
                    if (startingPullOperations is null)
                    {
                        if (storage.PendingPullOperations is null)
                        {
                            pullProgressNotifier.UpdateProgress(Progress.Indeterminate);
                            return;
                        }

                        if (storage.PendingPullOperations > 0)
                        {
                            startingPullOperations = storage.PendingPullOperations;
                            totalPendingPull = startingPullOperations.Value;
                            pullProgressNotifier.UpdateProgress(totalPendingPull > 0
                                                                    ? Progress.FromRatio((totalPendingPull - storage.PendingPullOperations).Value / totalPendingPull)
                                                                    : Progress.Complete);
                            return;
                        }
                    }

                    // If the pending count becomes null after a baseline is set, GetValueOrDefault
                    // makes the ratio 0.
                    pullProgressNotifier.UpdateProgress(totalPendingPull > 0
                                                            ? Progress.FromRatio((totalPendingPull - storage.PendingPullOperations).GetValueOrDefault() / totalPendingPull)
                                                            : Progress.Complete);
                });
                compositeDisposable.Add(updatePullProgress);
            }

            if (direction is CloudSyncDirection.Bidirectional or CloudSyncDirection.PushOnly)
            {
                var updatePushProgress = refreshTimer.StartWith(Unit.Default).Subscribe(_ =>
                {
                    // Example: a push total of 20 with 5 pending gives (20-5)/20 = 0.75. A total
                    // of 0 reports Complete straight away.
                    pushProgressNotifier.UpdateProgress(totalPendingPush > 0
                                                            ? Progress.FromRatio(
                                                                (totalPendingPush - storage.PendingPushOperations) / totalPendingPush)
                                                            : Progress.Complete);
                });
                compositeDisposable.Add(updatePushProgress);
            }

            if (splitter is not null)
            {
                compositeDisposable.Add(splitter);
            }

            // Disposed events are mapped to the IsDisposed flag, and only a true value tears down
            // the whole composite, including this subscription.
            var onDispose = Observable
                .FromEventPattern(h => storage.Disposed += h, h => storage.Disposed -= h)
                .Select(_ => storage.IsDisposed)
                .DistinctUntilChanged()
                .Where(d => d)
                .Subscribe(_ => compositeDisposable.Dispose());
            compositeDisposable.Add(onDispose);
            return compositeDisposable;
        }

        /// <summary>
        /// Failures already marked handled by another subscriber are skipped. Otherwise the user
        /// prompt is registered as a handling task on the event args.
        /// </summary>
        private void WhenSyncFailed(object sender, SyncFailedEventArgs e)
        {
            if (e.Handled)
            {
                _logger.LogWarning("Sync error was handled previously");
                return;
            }

            e.AddHandlingTask(() => NotifyUserAndHandleFailures(e), false);
        }


        /// <summary>
        /// Handles the batch's failures one at a time, awaiting each dialog. failureCount counts
        /// down so the checkbox text shows how many items remain. Example: three new failures
        /// prompt with counts 3, 2 and 1, and the last has no checkbox.
        /// </summary>
        private async Task NotifyUserAndHandleFailures(SyncFailedEventArgs e)
        {
            var failureCount = e.Failures.Count;
            _logger.LogDebug("Processing {FailureCount} sync failures", failureCount);
            // Starts from the apply-to-all choice stored by an earlier batch, if one exists.
            var lastResponse = _applyToAll ?? default;
            foreach (var failure in e.Failures)
            {
                {
                    // An item already queued in _failedDiscard, matched by id, table and status,
                    // is not prompted again and is not counted in the remaining total.
                    if (_failedDiscard.Any(f => f.ItemId == failure.ItemId && f.Error.TableName == failure.Error.TableName &&
                                                f.Error.Status == failure.Error.Status))
                    {
                        _logger.LogWarning(
                            "The handling of error for {ErrorTableName} {FailureItemId} is already pending",
                            failure.Error.TableName, failure.ItemId);
                        --failureCount;
                        continue;
                    }
                }
                // The post-decrement passes the current remaining count and then lowers it for the
                // next item.
                lastResponse = await HandleSyncFailure(failure, failureCount--, lastResponse);
            }

            // Set only after every failure is processed. An abort throws out of the loop first and
            // leaves Handled false.
            e.Handled = true;
        }

        /// <summary>
        /// Takes the server's version when the error carries a result containing this item's id.
        /// Otherwise, or when that update throws, the error is queued for cleanup after the next
        /// SyncCompleted event.
        /// </summary>
        private async Task DiscardErroredItem(SyncError syncError)
        {
            _logger.LogInformation("User confirmed item discard: {ErrorItem}", syncError.Error.Item);
            try
            {
                if (syncError.Error.Result is not null && syncError.Error.RawResult.Contains(syncError.ItemId))
                {
                    _logger.LogWarning("Accepting server version and discarding local version");
                    await syncError.Error.CancelAndUpdateItemAsync(syncError.Error.Result);
                    _logger.LogInformation("Successfully discarded change to {TableName}", syncError.Error.TableName);
                }
                else
                {
                    _logger.LogWarning(
                        "Queueing discard of {ErrorTableName} {SyncErrorItemId} because foreign keys may prevent deletion",
                        syncError.Error.TableName, syncError.ItemId);
                    // Queue it up!
                    MapStorage.SyncCompleted -= OnSyncCompletedAfterFailedDiscard;
                    MapStorage.SyncCompleted += OnSyncCompletedAfterFailedDiscard;
                    _failedDiscard.Add(syncError);
                }

                // Tracked for both the immediate discard and the queued one, but not when the
                // update throws.
                _analytics.TrackEvent("discard_conflict", new Dictionary<string, string>
                {
                    { "table", syncError.Error.TableName }
                });
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Failed to discard push item: {Item}", syncError.Error.Item);
                if (!_backupInProgress)
                {
                    _logger.LogCritical(ex, "Tried to discard item but failed.");
                }

                // A discard that throws is queued the same way as one deferred for foreign keys.
                _failedDiscard.Add(syncError);
                // Queue it up!
                MapStorage.SyncCompleted -= OnSyncCompletedAfterFailedDiscard;
                MapStorage.SyncCompleted += OnSyncCompletedAfterFailedDiscard;
            }
        }


        /// <summary>
        /// A one-shot handler that unsubscribes itself on the first SyncCompleted. With nothing
        /// queued it only resets the backup flag and the apply-to-all choice.
        /// </summary>
        private void OnSyncCompletedAfterFailedDiscard(object sender, SyncCompletedEventArgs e)
        {
            _logger.LogWarning("Sync completed after failed discards");
            MapStorage.SyncCompleted -= OnSyncCompletedAfterFailedDiscard;

            if (_failedDiscard.Count == 0)
            {
                _backupInProgress = false;
                _applyToAll = null;
                return;
            }

            e.AddHandlingTask(async () =>
            {
                _logger.LogWarning("Project reset still has {FailedDiscardCount} items to clean up", _failedDiscard.Count);

                // Reversed in place, so the most recently queued error is cleaned up first.
                _failedDiscard.Reverse();
                await CleanupFailedDiscards(_failedDiscard);
                // The storage is reinitialized after cleanup and before the list is cleared and
                // the flags are reset.
                await MapStorage.Reinitialize();
                _failedDiscard.Clear();
                _backupInProgress = false;
                _applyToAll = null;
            }, false);
        }

        /// <summary>
        /// Tries every queued discard and keeps going when one throws. Each failure is logged and
        /// tracked, and a single error toast is shown at the end if any failed.
        /// </summary>
        private async Task CleanupFailedDiscards(List<SyncError> failedDiscard)
        {
            var failed = false;
            foreach (var syncError in failedDiscard.NotNull())
            {
                try
                {
                    _logger.LogInformation("Cleaning up failed discard of {ErrorTableName} {ErrorItemId}", syncError.Error.TableName, syncError.ItemId);
                    await syncError.SafeCancelAndDiscardItemAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to cleanup user discarded item");
                    failed = true;
                    _analytics.TrackEvent("discard_conflict_failed", new Dictionary<string, string>
                    {
                        { "table", syncError.Error.TableName }
                    });
                }
            }

            if (failed)
            {
                _ = await ToastNotification.ShowError(Resource
                    .SynchronizationController_You_may_need_to_delete_your_project_locally_and_download_it_again_from_the_cloud,string.Empty);
            }
        }

        /// <summary>
        /// RetryAll returns without acting, which leaves the item in place for the next sync.
        /// DiscardAll discards without asking. Otherwise a blocking dialog is shown, and the
        /// response chosen there is returned for the next failure.
        /// </summary>
        private async Task<SyncFailureUserResponse> HandleSyncFailure(SyncError syncError, int failureCount, SyncFailureUserResponse lastResponse)
        {
            if (lastResponse is SyncFailureUserResponse.RetryAll)
            {
                _logger.LogInformation("Continuing retry all");
                return SyncFailureUserResponse.RetryAll;
            }

            if (lastResponse is SyncFailureUserResponse.DiscardAll)
            {
                _logger.LogInformation("Continuing discard all");
                await DiscardErroredItem(syncError);
                return lastResponse;
            }

            var syncFailureUserResponse = SyncFailureUserResponse.NotSet;
            // Despite its name, this holds the detail text for the message. It defaults to "." and
            // uses the error's message if there is one, otherwise the table and the item's "name"
            // field.
            var tableName = ".";
            if (syncError.Message is not null)
            {
                tableName = string.Format(Resource.SynchronizationSession_HandleSyncFailure_because__0_, syncError.Message);
            }
            else if (syncError.Error.Item?.TryGetValue("name", out var name) ?? false)
            {
                tableName = string.Format(Resource.SynchronizationSession_HandleSyncFailure_on_table__0__with_item_name__1_,
                    syncError.Error.TableName, name.Value<string>());
            }

            var errorMessage = string.Format(Resource.SynchronizationSession_HandleSyncFailure_error_message, tableName);
            var notification = new BlockingUserNotification(errorMessage, string.Empty)
            {
                CheckBoxMessage = failureCount > 1
                    ? string.Format(Resource.SynchronizationSession_HandleSyncFailure_Do_this_for_this_and_all_subsequent_items___0__,
                        failureCount)
                    : null
            };
            // The backup runs before the discard, so the local database is copied before any local
            // change is dropped.
            var discardAction = NotificationAction.ForAction(async () =>
            {
                if (notification.CheckBoxIsChecked)
                {
                    syncFailureUserResponse = SyncFailureUserResponse.DiscardAll;
                    _applyToAll = syncFailureUserResponse;
                }

                await BackupProject();
                await DiscardErroredItem(syncError);
            }, Resource.Discard, abortNotificationOnCompletion: true);

            // Retry takes the backup too, but changes no data, so the item is sent again on the
            // next sync.
            var retryAction = NotificationAction.ForAction(async () =>
            {
                _logger.LogInformation("Retrying sync for errored item");
                if (notification.CheckBoxIsChecked)
                {
                    syncFailureUserResponse = SyncFailureUserResponse.RetryAll;
                    _applyToAll = syncFailureUserResponse;
                }

                await BackupProject();
            }, Resource.retry, abortNotificationOnCompletion: true);

            var abortAction = NotificationAction.ForAction(() =>
            {
                _logger.LogError("Aborting sync operation");
                syncFailureUserResponse = SyncFailureUserResponse.Abort;
                _applyToAll = null;
            }, Resource.Abort, abortNotificationOnCompletion: true);
            notification.SetUserActions(discardAction, retryAction, abortAction);

            // Show displays the dialog, and awaiting the notification itself waits until the user
            // picks an action.
            await notification.Show();
            await notification;

            _synchronizationController._analytics.TrackEvent("unresolvable_conflict", new Dictionary<string, string>
            {
                { "table", syncError.Error.TableName },
                { "user_response", syncFailureUserResponse.ToString() },
            });

            // Abort reinitializes the storage and then throws. The exception propagates out of the
            // handling task and leaves the failure batch unhandled.
            if (syncFailureUserResponse == SyncFailureUserResponse.Abort)
            {
                await MapStorage.Reinitialize();
                throw new AbortSyncException("User chose to abort cloud sync");
            }

            // If no action set the response, NotSet is returned and the next failure prompts
            // again.
            return syncFailureUserResponse;
        }

        /// <summary>
        /// Runs once until _backupInProgress is reset after SyncCompleted. It copies the active
        /// database file beside the original and imports the copy as a separate project. With no
        /// active path, no copy is made, but the flag stays set.
        /// </summary>
        private async Task BackupProject()
        {
            if (_backupInProgress)
            {
                _logger.LogInformation("Backup already created");
                return;
            }
            _logger.LogWarning("Creating project backup");
            _backupInProgress = true;
            if (MapStorage.ActiveDatabasePath is { } activeDbPath)
            {
                var newPath = GetBackupFilepath(activeDbPath);

                // File.Copy without overwrite throws if the target exists. Two backups of the same
                // file within one second would collide on the timestamp.
                File.Copy(activeDbPath, newPath);

                var resultProjectId = await _mapProjectImportService.ImportProjectFromFile(new FilePath(newPath), new NoOpProgressNotifier());

                _ = await ToastNotification.ShowSuccess(Resource.SynchronizationController_A_project_backup_snapshot_has_been_created);
            }
        }

        /// <summary>
        /// Example: "site.db" in a given folder becomes "site - BACKUP &lt;local time as
        /// yyyyMMdd_HHmmss&gt;.db" in the same folder.
        /// </summary>
        private static string GetBackupFilepath(string inputFilePath)
        {
            // A root path yields a null directory, which becomes empty, so Path.Combine returns
            // just the new file name.
            var directory = Path.GetDirectoryName(inputFilePath) ?? string.Empty;
            var originalFileName = Path.GetFileNameWithoutExtension(inputFilePath);
            var extension = Path.GetExtension(inputFilePath);
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var newFileName = $"{originalFileName} - BACKUP {timestamp}{extension}";
            var newFilePath = Path.Combine(directory, newFileName);
            return newFilePath;
        }
    }
}
