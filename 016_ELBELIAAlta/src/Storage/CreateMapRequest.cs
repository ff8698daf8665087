using DorneBex.Mvvm;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Storage;

/// <summary>
/// Asks for a new map project on this device: its map, description and the work that fills the
/// new map (an import) before it is listed.
/// </summary>
public record CreateMapRequest(MapInfo MapInfo, string? Description = null, Func<IGeoMapStorage, IProgressNotifier, Task>? InitializeMap = null)
{
    public IProgressNotifier? ProgressNotifier { get; init; }

    /// <summary>
    /// The project's virtual folder ("/" is the root).
    /// </summary>
    public string FolderPath { get; init; } = "/";
}

/// <summary>
/// Asks for a new map project in the cloud.
/// </summary>
public record CreateCloudMapRequest(MapInfo MapInfo, string? Description = null, Func<IGeoMapStorage, IProgressNotifier, Task>? InitializeMap = null)
    : CreateMapRequest(MapInfo, Description, InitializeMap);
