// Stands in for DorneBex.DataSync.IProjectRegistry (the maker's data sync library): the projects known on this device and where their databases are.
using DorneBex.Core.IO;

namespace DorneBex.DataSync;

public interface IProjectRegistry
{
    /// <summary>
    /// The cloud projects the service listed last for the signed-in user.
    /// </summary>
    IReadOnlyList<CloudStorageInfo> CachedCloudProjects { get; }

    /// <summary>
    /// The project last made current, or null.
    /// </summary>
    string? CurrentProjectId { get; }

    Task<IReadOnlyList<LocalStorageInfo>> GetProjects();

    Task<LocalStorageInfo?> FindProject(string projectId);

    Task AddOrReplaceStorageInfo(LocalStorageInfo storageInfo, bool makeCurrentProject);

    Task RemoveProject(string projectId);

    /// <summary>
    /// The folder a project's database lives in; it is not created here.
    /// </summary>
    Task<DirectoryPath> GetProjectDirectory(string projectId);

    string GetProjectFileName(string projectName);
}
