using DorneBex.Core.IO;
using DorneBex.DataSync;
using DorneBex.DataSync.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Storage.DataSync;

/// <summary>
/// The project registry and its entries as the program names projects (by <see cref="MapProjectIdentifier"/>).
/// </summary>
public static class ProjectRegistryExtensions
{
    public static Task<LocalStorageInfo?> FindProject(this IProjectRegistry projectRegistry, MapProjectIdentifier mapProjectIdentifier) =>
        projectRegistry.FindProject(mapProjectIdentifier.Id);

    public static Task RemoveProject(this IProjectRegistry projectRegistry, MapProjectIdentifier mapProjectIdentifier) =>
        projectRegistry.RemoveProject(mapProjectIdentifier.Id);

    /// <summary>
    /// Where the project's database is, or would be once downloaded; also known after the project left the registry.
    /// </summary>
    public static async Task<FilePath> GetProjectFilePath(this IProjectRegistry projectRegistry, MapProjectIdentifier mapProjectIdentifier)
    {
        var info = await projectRegistry.FindProject(mapProjectIdentifier.Id).ConfigureAwait(false);
        if (!string.IsNullOrEmpty(info?.Filepath))
        {
            return new FilePath(info.Filepath);
        }

        var directory = await projectRegistry.GetProjectDirectory(mapProjectIdentifier.Id).ConfigureAwait(false);
        return directory.CombineWithFilePath(projectRegistry.GetProjectFileName(mapProjectIdentifier.Name));
    }

    /// <summary>
    /// A cloud project's role is the one the service gave; a project of this device is its user's own.
    /// </summary>
    public static Role GetUserRole(this LocalStorageInfo storageInfo, IProjectRegistry projectRegistry) =>
        storageInfo is CloudStorageInfo cloudStorageInfo ? cloudStorageInfo.Role : Role.Owner;

    public static bool UserHasPermission(this LocalStorageInfo storageInfo, Permissions permissions, IProjectRegistry projectRegistry) =>
        (storageInfo.GetUserRole(projectRegistry).GetPermissions() & permissions) == permissions;

    /// <summary>
    /// Takes the signed-in user off the cloud project.
    /// </summary>
    public static async Task LeaveCloudProject(this CloudStorageInfo cloudStorageInfo, IAccountManager accountManager, ICloudProjectManager cloudProjectManager, ILogger logger)
    {
        var user = await accountManager.GetActiveUserInfo(cloudStorageInfo.Role).ConfigureAwait(false);
        logger.LogInformation("Leaving cloud project {ProjectId}", cloudStorageInfo.ProjectId);
        await cloudProjectManager.RevokeUserFromProject(cloudStorageInfo.ProjectId, user.Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Removes a project's files: a legacy map's file, or a registered project's folder.
    /// </summary>
    public static Task SafeDeleteProject(this MapProjectIdentifier mapProjectIdentifier, FilePath filePath, IMelbevoPathsProvider melbevoPathsProvider)
    {
        ArgumentNullException.ThrowIfNull(filePath);
        if (mapProjectIdentifier.TryGetLegacyFilePath(out _))
        {
            if (filePath.Exists)
            {
                filePath.Delete();
            }

            return Task.CompletedTask;
        }

        // A registered project owns the folder named by its id; any other folder is left alone.
        var folder = filePath.Parent;
        if (string.Equals(folder.Name, mapProjectIdentifier.Id, StringComparison.Ordinal) && folder.Exists)
        {
            folder.DeleteRecursive();
        }
        else if (filePath.Exists)
        {
            filePath.Delete();
        }

        return Task.CompletedTask;
    }
}
