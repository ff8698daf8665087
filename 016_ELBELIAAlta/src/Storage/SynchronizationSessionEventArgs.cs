/*
 * Event arguments that carry the synchronization session an asynchronous event is about.
 */
namespace ELBELIA.Alta;

public class SynchronizationSessionEventArgs(ISynchronizationSession session) : AsyncEventArgs
{
    public ISynchronizationSession Session { get; } = session;
}
