// Stands in for DorneBex.DataSync.CloudStorageInfo (the maker's data sync library): a project that lives in the cloud, and its local copy.
namespace DorneBex.DataSync;

public class CloudStorageInfo : LocalStorageInfo
{
    public CloudStorageInfo(string projectId, string name, string subscriptionId, Role role, string? color, int? icon, string? path, Uri backendUri,
        DateTimeOffset createdAt, string? metaData)
        : base(name, subscriptionId, projectId, false, string.Empty, string.Empty, color, icon, path, backendUri)
    {
        Role = role;
        CreatedAt = createdAt;
        MetaData = metaData;
    }

    public Role Role { get; }

    public DateTimeOffset CreatedAt { get; }

    public string? MetaData { get; }
}
