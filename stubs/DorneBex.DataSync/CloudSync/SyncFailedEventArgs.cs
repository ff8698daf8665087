// Stands in for DorneBex.DataSync.CloudSync.SyncFailedEventArgs (the maker's data sync library): the items a sync pass could not push.
namespace DorneBex.DataSync.CloudSync;

public class SyncFailedEventArgs(List<SyncError> failures) : SyncHandlingEventArgs
{
    public List<SyncError> Failures { get; } = failures;

    public bool Handled { get; set; }
}
