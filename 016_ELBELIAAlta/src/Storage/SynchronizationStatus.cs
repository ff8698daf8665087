/*
 * The outcomes a synchronization run can report, including that it has not run.
 */
namespace ELBELIA.Alta;

public enum SynchronizationStatus
{
    NotRunning,
    Succeeded,
    Cancelled,
    Failed,
}
