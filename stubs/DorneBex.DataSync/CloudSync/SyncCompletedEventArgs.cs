// Stands in for DorneBex.DataSync.CloudSync.SyncCompletedEventArgs (the maker's data sync library): a sync pass ended.
namespace DorneBex.DataSync.CloudSync;

public class SyncCompletedEventArgs : SyncHandlingEventArgs;
