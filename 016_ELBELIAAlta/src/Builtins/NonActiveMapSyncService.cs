/*
 * Runs a hosted loop that waits, then walks the cached cloud project list and fully synchronizes
 * each downloaded map that is not the currently loaded one, pausing between maps and between
 * cycles. Each wait ends after the configured delay or on a manual trigger through a shared reset
 * event. While a map syncs, its session, its identifier and a per-map cancellation source are kept
 * in fields, so the active-map-changed event and the shutdown-pending message can see it and stop
 * it. Cycles are skipped while cloud sync is disabled. When the loop ends, both handlers are
 * detached and the per-map source is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.System;
using DorneBex.DataSync;
using DorneBex.Mvvm.Notification;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using DotNext.Threading;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Builtins;

/// <summary>
/// Background service that periodically synchronizes downloaded cloud maps other than the active map.
/// </summary>
public sealed class NonActiveMapSyncService : BackgroundService
{
  private readonly IMapProjectManager _mapProjectManager;
  private readonly IProjectRegistry _projectRegistry;
  private readonly ISynchronizationController _synchronizationController;
  private readonly ISettings _settings;
  private readonly IOptions<BackgroundSyncSettings> _syncSettings;
  private readonly ILogger<NonActiveMapSyncService> _logger;
  /// <summary>
  /// TriggerSyncCycle sets this event. WaitForNextCycleAsync resets it before each wait, so only a
  /// trigger that arrives during the wait shortens it.
  /// </summary>
  private readonly AsyncManualResetEvent _triggerSync = new(false);
  /// <summary>
  /// Linked to the stopping token and replaced for each map; cancelling it ends the wait on the
  /// current session. It stays alive after a map finishes until the next map replaces it or the
  /// service stops.
  /// </summary>
  private CancellationTokenSource? _currentMapCancellationTokenSource;
  private MapProjectIdentifier? _currentSyncingMapId;
  /// <summary>
  /// Set only while SyncMapAsync awaits a session; both event handlers read it to decide whether
  /// anything is in progress.
  /// </summary>
  private ISynchronizationSession? _currentSession;

  public NonActiveMapSyncService(
      IMapProjectManager mapProjectManager,
      IProjectRegistry projectRegistry,
      ISynchronizationController synchronizationController,
      ISettings settings,
      IOptions<BackgroundSyncSettings> syncSettings,
      ILogger<NonActiveMapSyncService> logger)
  {
    _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
    _projectRegistry = projectRegistry ?? throw new ArgumentNullException(nameof(projectRegistry));
    _synchronizationController = synchronizationController ?? throw new ArgumentNullException(nameof(synchronizationController));
    _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    _syncSettings = syncSettings ?? throw new ArgumentNullException(nameof(syncSettings));
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
  }

  /// <summary>
  /// Triggers an immediate sync cycle, bypassing the normal delay between cycles.
  /// </summary>
  public void TriggerSyncCycle()
  {
    _triggerSync.Set();
  }

  /// <inheritdoc />
  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
    try
    {
      // Subscribed inside the try so the finally block detaches both handlers however the loop
      // ends.
      _mapProjectManager.ActiveMapChanged += OnActiveMapChanged;

      WeakReferenceMessengerExtensions.RegisterSafe(WeakReferenceMessenger.Default, this,
          new MessageHandler<object, ShutdownPendingMessage>(OnShutdownPending));

      var firstCycle = true;
      while (!stoppingToken.IsCancellationRequested)
      {
        try
        {
          // The first pass waits a full delay, or for a trigger, before syncing, so no map is
          // synced right at startup.
          if (firstCycle)
          {
            firstCycle = false;
            await WaitForNextCycleAsync(stoppingToken).ConfigureAwait(false);
          }

          // Cancellations not caused by stopping are absorbed below and the loop continues; any
          // other exception is logged, so one failing cycle does not end the loop.
          if (!stoppingToken.IsCancellationRequested && _settings.CloudSyncBehavior != CloudSyncBehavior.Disabled)
          {
            try
            {
              await SyncAllNonActiveMapsAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!stoppingToken.IsCancellationRequested)
            {
              // Expected — sync was cancelled externally (ShutdownPending, active map change, etc.)
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
              _logger.LogWarning(ex, "Unexpected error in non-active map sync cycle");
            }
          }

          if (stoppingToken.IsCancellationRequested)
          {
            break;
          }

          // After the initial wait before the first cycle, this is the only wait between sync
          // cycles, so a trigger arriving here starts the next cycle at once.
          await WaitForNextCycleAsync(stoppingToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
          // Normal shutdown path
        }
      }
    }
    finally
    {
      _mapProjectManager.ActiveMapChanged -= OnActiveMapChanged;
      WeakReferenceMessenger.Default.UnregisterAll(this);

      // Swapped to null before cancelling so the source is cancelled and disposed once, here.
      var cts = _currentMapCancellationTokenSource;
      _currentMapCancellationTokenSource = null;

      if (cts is not null)
      {
        await cts.CancelAsync();
        cts.Dispose();
      }

      _logger.LogDebug("Non-active map sync service stopped");
    }
  }

  /// <summary>
  /// Waits until either the configured delay has elapsed or <see cref="TriggerSyncCycle"/>
  /// has been called, without busy-waiting.
  /// </summary>
  private async Task WaitForNextCycleAsync(CancellationToken stoppingToken)
  {
    stoppingToken.ThrowIfCancellationRequested();
    // Cleared first so a trigger that fired during the previous sync does not end this wait at
    // once.
    _triggerSync.Reset();
    // This linked source only stops the delay timer once the trigger wins; the CancelAsync after
    // WhenAny does that.
    using var delayCts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
    // WhenAny does not throw when either task is cancelled, so the final check turns a stop into
    // OperationCanceledException.
    await Task.WhenAny(
        Task.Delay(_syncSettings.Value.DelayBetweenCycles, delayCts.Token),
        _triggerSync.WaitAsync(stoppingToken).AsTask()).ConfigureAwait(false);
    await delayCts.CancelAsync().ConfigureAwait(false);
    stoppingToken.ThrowIfCancellationRequested();
  }

  /// <summary>
  /// Runs as async void, so failures are caught here. It asks the user only when a session was
  /// active when the message arrived.
  /// </summary>
  private async void OnShutdownPending(object recipient, ShutdownPendingMessage message)
  {
    try
    {
      var session = _currentSession;
      if (session is not null)
      {
        await message.HandleAsync(async () =>
          {
            // Checked again because the sync may have finished before the handler ran.
            if (_currentSession is null)
            {
              return;
            }

            // Stop does nothing and lets shutdown go on; Cancel sets message.Cancel to true so the
            // application keeps running. The session itself is not stopped here.
            var result = await DorneBex.Mvvm.Notification.BlockingUserNotification.ShowWarning(
                Resource.SynchronizationStatusViewModel_Data_is_being_synchronized__Would_you_like_to_stop_and_exit_the_application_,
                string.Empty, NotificationPriority.Default,
                NotificationAction.NoOp(Resource.Stop),
                NotificationAction.ForAction(() => message.Cancel = true, Resource.Cancel, true));
            await result;
          });
      }
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, "Error handling shutdown pending notification");
    }
  }

  private async void OnActiveMapChanged(object? sender, AsyncEventArgs e)
  {
    // Nothing is syncing, so a map change cannot collide with a sync.
    if(this._currentSyncingMapId is null)
    {
        return;
    }

    MapProjectIdentifier? activeMapId = _mapProjectManager.MapAccess.IsLoaded
        ? _mapProjectManager.MapAccess.Storage.MapProjectIdentifier
        : null;

    // Only a switch to the map being synced matters; a change to any other map leaves the sync
    // running.
    if(activeMapId != null && activeMapId == _currentSyncingMapId)
    {
        await e.HandleAsync(async () =>
        {
            var session = _currentSession;
            if (session is not null && session.MapProjectIdentifier == activeMapId)
            {
                _logger.LogInformation("Cancelling sync for map {MapId} because it became the active map",
                    session.MapProjectIdentifier.Id);
                // The session is asked to stop and given up to five seconds to finish; a timeout
                // is swallowed.
                await session.Cancel();
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                    await session.WaitForCompletion(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }

                // Cancelling the per-map source makes WaitForCompletion in SyncMapAsync throw
                // OperationCanceledException. SyncAllNonActiveMapsAsync swallows it because
                // stopping was not requested, so the cycle moves on to the next map.
                _currentMapCancellationTokenSource?.Cancel();
            }
        });
    }
  }

  private async Task SyncAllNonActiveMapsAsync(CancellationToken stoppingToken)
  {
    // Reads the registry's cached list; nothing here refreshes it.
    IReadOnlyList<CloudStorageInfo> projects = _projectRegistry.CachedCloudProjects;

    foreach (CloudStorageInfo cloudProject in projects)
    {
      stoppingToken.ThrowIfCancellationRequested();

      // Checked again for each map so that disabling cloud sync stops a cycle partway through.
      if (_settings.CloudSyncBehavior == CloudSyncBehavior.Disabled)
      {
        break;
      }

      // Read again for each map because the active map can change during a cycle. A project whose
      // ProjectId equals the loaded map's Id is skipped; with no map loaded, none is skipped.
      MapProjectIdentifier? activeMapId = _mapProjectManager.MapAccess.IsLoaded
          ? _mapProjectManager.MapAccess.Storage.MapProjectIdentifier
          : null;

      if (activeMapId != null && cloudProject.ProjectId == activeMapId.Id)
      {
        continue;
      }

      var mapIdentifier = new MapProjectIdentifier(cloudProject.Name, cloudProject.ProjectId);
      var systemMapInfo = await _mapProjectManager.GetMap(mapIdentifier).ConfigureAwait(false);
      // Maps that are not cloud maps, or not yet downloaded, are skipped without the per-map
      // delay.
      if (systemMapInfo is SystemCloudMapInfo cloudMapInfo && cloudMapInfo.IsDownloaded)
      {
        try
        {
          await SyncMapAsync(cloudProject, stoppingToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!stoppingToken.IsCancellationRequested)
        {
        }

        stoppingToken.ThrowIfCancellationRequested();
        // Pauses after each attempted map, whether it succeeded, failed or was cancelled by a map
        // change.
        await Task.Delay(_syncSettings.Value.DelayBetweenMaps, stoppingToken).ConfigureAwait(false);
      }
    }
  }

  private async Task SyncMapAsync(CloudStorageInfo cloudProject, CancellationToken stoppingToken)
  {
    stoppingToken.ThrowIfCancellationRequested();

    var mapIdentifier = new MapProjectIdentifier(cloudProject.Name, cloudProject.ProjectId);
    var cts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);

    // Exchange swaps in the new source atomically; the previous map's source is disposed without
    // being cancelled.
    CancellationTokenSource? previousCts = Interlocked.Exchange(ref _currentMapCancellationTokenSource, cts);
    if (previousCts is not null)
    {
      previousCts.Dispose();
    }

    _currentSyncingMapId = mapIdentifier;
    try
    {
      _logger.LogDebug("Syncing non-active map {MapId}", cloudProject.ProjectId);

      await using (var session = await _synchronizationController.Synchronize(mapIdentifier, CloudSyncDirection.Full).ConfigureAwait(false))
      {
        _currentSession = session;

        // Only the per-map token ends this wait early, from a stop or an active-map change.
        await session.WaitForCompletion(cts.Token).ConfigureAwait(false);
        _logger.LogDebug("Completed sync for non-active map {MapId}", cloudProject.ProjectId);
      }
    }
    catch (Exception ex) when (ex is not OperationCanceledException)
    {
      // Sync failures are logged and the map is skipped; cancellations pass through to the caller.
      _logger.LogWarning(ex, "Failed to sync non-active map {MapId}; skipping", cloudProject.ProjectId);
    }
    finally
    {
      // Cleared on every exit path, after the session is disposed, so the handlers see no sync in
      // progress.
      _currentSession = null;
      _currentSyncingMapId = null;
    }
  }
}
