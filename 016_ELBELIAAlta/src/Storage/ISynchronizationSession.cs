using System.Runtime.ExceptionServices;
using DorneBex.Mvvm;

namespace ELBELIA.Alta;

/// <summary>
/// One synchronization of a map project with the cloud.
/// </summary>
public interface ISynchronizationSession : IAsyncDisposable
{
    MapProjectIdentifier MapProjectIdentifier { get; }

    SynchronizationStatus Status { get; }

    ExceptionDispatchInfo? SynchronizationError { get; }

    event EventHandler? SessionCompleted;

    IDisposable AttachProgressNotifier(IProgressNotifier progressNotifier);

    Task Cancel();

    Task WaitForCompletion(CancellationToken cancellationToken);
}
