/*
 * Wraps an opened SQLite map file together with its project identifier through the adapter base.
 * OpenReadOnly fails at once when the file is missing, logs the project and user, opens the file
 * with SQLiteMapFactory and returns an already finished task.
 */
using System.IO;
using DorneBex.DataSync;
using DorneBex.DataSync.Model;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Storage.DataSync;

/// <summary>
/// A map project's store on this device: its SQLite map file.
/// </summary>
public sealed class GeoMapStorage : GeoMapStorageAdapter
{
    public GeoMapStorage(IMapStorage mapStorage, MapProjectIdentifier mapProjectIdentifier)
        : base(mapStorage, mapProjectIdentifier)
    {
    }

    /// <summary>
    /// Opens the project's map file to read it.
    /// </summary>
    public static Task<GeoMapStorage> OpenReadOnly(LocalStorageInfo storageInfo, IProjectUser user,
        IAuthorizationTokenProvider authorizationTokenProvider, ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(storageInfo);
        // Checking the file first gives a FileNotFoundException naming the path, rather than an
        // error from the SQLite factory.
        if (!File.Exists(storageInfo.Filepath))
        {
            throw new FileNotFoundException("The project's map file does not exist", storageInfo.Filepath);
        }

        // user?.Id lets the log line accept a null user.
        loggerFactory.CreateLogger<GeoMapStorage>().LogDebug("Opening {ProjectId} for {User}", storageInfo.ProjectId, user?.Id);
        return Task.FromResult(new GeoMapStorage(new SQLiteMapFactory().OpenMap(storageInfo.Filepath),
            new MapProjectIdentifier(storageInfo.Name, storageInfo.ProjectId)));
    }
}
