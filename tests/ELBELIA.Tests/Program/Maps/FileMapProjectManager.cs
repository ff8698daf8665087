/*
 * Implements IMapProjectManager over a temporary folder, where a map named X lives at
 * Folder/X/X.hmf. Files are created and opened through a MapFactory whose .hmf extension is
 * registered to SQLiteMapFactory. An in-memory list of SystemMapInfo records each map this
 * instance has created. GetMap and OpenMapProject look maps up in that list, so a map must be
 * created through the same instance before it can be opened. Members the maps screens do not need
 * throw NotSupportedException, and Dispose deletes the folder.
 */
using DorneBex.Licensing.Model;
using DorneBex.Mvvm;
using ELBELIA.Alta;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SQLite;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Tests.Program.Maps;

/// <summary>
/// The map projects of a folder, as the maps screens see them: map files created and opened through
/// the SQLite map factory, with no cloud and no active map.
/// </summary>
internal sealed class FileMapProjectManager : IMapProjectManager, IDisposable
{
    private readonly MapFactory _factory = new();
    private readonly List<SystemMapInfo> _maps = new();

    public FileMapProjectManager()
    {
        // The .hmf registration must exist before CreateMap or OpenMap is called with .hmf paths.
        _factory.RegisterExtension(".hmf", new SQLiteMapFactory());
    }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "elbelia-mapsvm-" + Guid.NewGuid().ToString("N"));

    public event EventHandler<AsyncEventArgs>? ActiveMapChanged;

    public event EventHandler<AsyncEventArgs>? ActiveUserChanged;

    public event EventHandler<MapProjectEventArgs>? MapProjectChanged;

    public UserAccount ActiveUser => null!;

    public IMapStorageAccess MapAccess => throw new NotSupportedException();

    public ISystemStorage SystemStorage => throw new NotSupportedException();

    public async Task<MapProjectIdentifier> CreateNewMap(CreateMapRequest createMapRequest)
    {
        var name = createMapRequest.MapInfo.Name;
        Directory.CreateDirectory(Path.Combine(Folder, name));
        var file = Path.Combine(Folder, name, name + ".hmf");
        // The name serves as both parts of the identifier and as the folder and file name. Two
        // maps with the same name would share one file, and GetMap's Single would then throw.
        var id = new MapProjectIdentifier(name, name);
        // The storage is disposed once InitializeMap finishes, which closes the new file before
        // the map is listed.
        using (var storage = new GeoMapStorageAdapter(_factory.CreateMap(createMapRequest.MapInfo, file), id))
        {
            if (createMapRequest.InitializeMap is not null)
            {
                await createMapRequest.InitializeMap(storage, createMapRequest.ProgressNotifier ?? new NoOpProgressNotifier());
            }
        }

        // The map is listed, and MapProjectChanged raised, only after initialization completes
        // without throwing.
        _maps.Add(new SystemMapInfo(id, createMapRequest.Description ?? string.Empty, DateTime.Now));
        await MapProjectChanged.InvokeAsync(this, new MapProjectEventArgs(id));
        return id;
    }

    public async IAsyncEnumerable<SystemMapInfo> GetAllMaps()
    {
        // The loop enumerates a copy, so the list can change during enumeration without breaking
        // it.
        foreach (var map in _maps.ToList())
        {
            yield return map;
        }

        // This await only gives the async iterator something to await; it does no work.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Single throws when no map, or more than one map, has this identifier.
    /// </summary>
    public Task<SystemMapInfo> GetMap(MapProjectIdentifier mapProjectIdentifier) => Task.FromResult(_maps.Single(m => m.ProjectIdentifier == mapProjectIdentifier));

    public async Task<IMapStorageAccess> OpenMapProject(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier)
    {
        var file = Path.Combine(Folder, mapProjectIdentifier.Name, mapProjectIdentifier.Name + ".hmf");
        var storage = new GeoMapStorageAdapter(_factory.OpenMap(file), mapProjectIdentifier);
        // The opened storage is handed to MapStorageAccess.Create, and callers dispose the
        // returned access, as the tests do with using.
        return await MapStorageAccess.Create(storage, await GetMap(mapProjectIdentifier), subMapIdentifier);
    }

    public Task ActivateMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier) => throw new NotSupportedException();

    public Task DeactivateMap() => throw new NotSupportedException();

    public Task DeleteMap(MapProjectIdentifier mapProjectIdentifier) => throw new NotSupportedException();

    public Task DeleteSubMap(MapProjectIdentifier mapProjectIdentifier, SubMapIdentifier subMapIdentifier) => throw new NotSupportedException();

    public Task<DateTime?> GetModifiedTime(MapProjectIdentifier mapProjectIdentifier) => throw new NotSupportedException();

    public void Dispose()
    {
        if (Directory.Exists(Folder))
        {
            Directory.Delete(Folder, true);
        }
    }
}
