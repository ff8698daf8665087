// Stands in for DorneBex.DataSync.CloudSyncDirection (the maker's data sync library): which way a project is synchronized.
namespace DorneBex.DataSync;

public enum CloudSyncDirection
{
    Bidirectional,
    PushOnly,
    PullOnly,
    Full = Bidirectional,
    Download = PullOnly,
}
