using DorneBex.DataSync;
using DorneBex.DataSync.CloudSync;
using DorneBex.DataSync.Model;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Cloud;

/// <summary>
/// A map project's store that synchronizes with its cloud project.
/// </summary>
public interface ICloudMapStorage : IGeoMapStorage
{
    event EventHandler Disposed;

    event EventHandler<SyncFailedEventArgs> SyncFailed;

    event EventHandler<SyncCompletedEventArgs> SyncCompleted;

    bool IsDisposed { get; }

    bool IsOfflineOnly { get; }

    bool SyncInProgress { get; }

    int PendingPushOperations { get; }

    /// <summary>
    /// Null until the service told how many changes wait to be pulled.
    /// </summary>
    int? PendingPullOperations { get; }

    string? ActiveDatabasePath { get; }

    LocalStorageInfo StorageInfo { get; }

    IProjectUser CurrentUser { get; }

    Task Sync(SynchronizeOptions options, CancellationToken cancellationToken);

    Task SyncUserTable(CancellationToken cancellationToken);

    Task Reinitialize();
}
