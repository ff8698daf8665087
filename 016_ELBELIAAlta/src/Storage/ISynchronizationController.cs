/*
 * Exposes the running synchronization sessions as an immutable list, events for their start and
 * completion, and Synchronize, which defaults to both directions and may return no session.
 */
using System.Collections.Immutable;
using DorneBex.DataSync;

namespace ELBELIA.Alta;

/// <summary>
/// Starts and tracks cloud synchronizations of map projects.
/// </summary>
public interface ISynchronizationController : IDisposable
{
    ImmutableList<ISynchronizationSession> SynchronizationSessions { get; }

    event EventHandler<SynchronizationSessionEventArgs>? SynchronizationSessionCompleted;

    event EventHandler<SynchronizationSessionEventArgs>? SynchronizationSessionStarted;

    Task<ISynchronizationSession?> Synchronize(MapProjectIdentifier mapProjectIdentifier, CloudSyncDirection direction = CloudSyncDirection.Bidirectional);
}
