// Stands in for DorneBex.DataSync.LocalStorageInfo (the maker's data sync library): where a project's database is and whose it is.
namespace DorneBex.DataSync;

public class LocalStorageInfo
{
    /// <summary>
    /// The subscription of projects made while no licence is selected.
    /// </summary>
    public const string UnlicensedSubscriptionId = "unlicensed";

    public LocalStorageInfo(string name, string subscriptionId, string projectId, bool isLocal, string filepath, string userId, string? color, int? icon,
        string? folderPath = null, Uri? backendUri = null)
    {
        Name = name;
        SubscriptionId = subscriptionId;
        ProjectId = projectId;
        IsLocal = isLocal;
        Filepath = filepath;
        UserId = userId;
        Color = color;
        Icon = icon;
        FolderPath = folderPath;
        BackendUri = backendUri;
    }

    public string Name { get; }

    public string ProjectName => Name;

    public string SubscriptionId { get; }

    public string ProjectId { get; }

    /// <summary>
    /// True for a project that lives on this machine only.
    /// </summary>
    public bool IsLocal { get; }

    public string Filepath { get; init; }

    public string UserId { get; init; }

    public string? Color { get; }

    public int? Icon { get; }

    /// <summary>
    /// The project's virtual folder ("/" is the root).
    /// </summary>
    public string? FolderPath { get; }

    public Uri? BackendUri { get; }

    public StorageType StorageType { get; init; } = StorageType.OperationsQueue;

    public StorageMode? Mode { get; init; }
}
