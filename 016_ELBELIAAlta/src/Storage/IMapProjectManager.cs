using DorneBex.Licensing.Model;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Storage;

/// <summary>
/// The program's map projects: listing, creating, opening and deleting them, and the map that is
/// active in the harvest.
/// </summary>
public interface IMapProjectManager
{
    /// <summary>
    /// Raised after the active map was activated, deactivated or disposed.
    /// </summary>
    event EventHandler<AsyncEventArgs> ActiveMapChanged;

    /// <summary>
    /// Raised when the user with cloud access changes.
    /// </summary>
    event EventHandler<AsyncEventArgs> ActiveUserChanged;

    /// <summary>
    /// Raised after a project was created, deleted, moved or synchronized.
    /// </summary>
    event EventHandler<MapProjectEventArgs> MapProjectChanged;

    /// <summary>
    /// The signed-in user with a valid licence, or null.
    /// </summary>
    UserAccount ActiveUser { get; }

    /// <summary>
    /// The active map; not loaded while no map is active.
    /// </summary>
    IMapStorageAccess MapAccess { get; }

    ISystemStorage SystemStorage { get; }

    Task ActivateMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier);

    Task DeactivateMap();

    Task<MapProjectIdentifier> CreateNewMap(CreateMapRequest createMapRequest);

    Task DeleteMap(MapProjectIdentifier mapProjectIdentifier);

    Task DeleteSubMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier);

    IAsyncEnumerable<SystemMapInfo> GetAllMaps();

    Task<SystemMapInfo> GetMap(MapProjectIdentifier mapProjectIdentifier);

    Task<DateTime?> GetModifiedTime(MapProjectIdentifier mapProjectIdentifier);

    /// <summary>
    /// Opens a project without activating it. The caller disposes the access it gets.
    /// </summary>
    Task<IMapStorageAccess> OpenMapProject(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier);
}
