using DorneBex.Core;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Storage;

/// <summary>
/// The storage manager that the plugin framework's services take (the collection-aware service
/// manager): the program's active map project, seen through the older storage interface. The
/// storage changes whenever the active map does.
/// </summary>
public sealed class MapProjectStorageManager : IStorageManager
{
    private readonly IMapProjectManager _mapProjectManager;

    public MapProjectStorageManager(IMapProjectManager mapProjectManager, SQLiteMapFactory mapFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        MapFactory = mapFactory ?? throw new ArgumentNullException(nameof(mapFactory));
        _mapProjectManager.ActiveMapChanged += WhenActiveMapChanges;
    }

    public event EventHandler? StorageChanged;

    public bool IsStorageLoaded => _mapProjectManager.MapAccess is not MapStorageAccessWrapper { IsLoaded: false };

    /// <summary>
    /// Null while no map is loaded, as the plugin framework's managers expect.
    /// </summary>
    public IMapStorageAccess MapAccess => IsStorageLoaded ? _mapProjectManager.MapAccess : null;

    public ISystemStorage SystemStorage => _mapProjectManager.SystemStorage;

    public IMapFactory MapFactory { get; }

    /// <summary>
    /// The program opens maps only through <see cref="IMapProjectManager.ActivateMap"/>.
    /// </summary>
    public void ChangeStorage(IMapStorage storage, string subMapName) =>
        throw new NotSupportedException("Maps are activated through the map project manager.");

    public void Dispose() => _mapProjectManager.ActiveMapChanged -= WhenActiveMapChanges;

    private void WhenActiveMapChanges(object? sender, AsyncEventArgs e) => StorageChanged?.Invoke(this, EventArgs.Empty);
}
