// Stands in for DorneBex.DataSync.CloudSync.AbortSyncException (the maker's data sync library): the user stopped a sync.
namespace DorneBex.DataSync.CloudSync;

public class AbortSyncException(string message) : OperationCanceledException(message);
