namespace ELBELIA.Alta.Storage;

/// <summary>
/// Names the map project that changed.
/// </summary>
public class MapProjectEventArgs(MapProjectIdentifier mapProjectIdentifier) : AsyncEventArgs
{
    public MapProjectIdentifier MapProjectIdentifier { get; } = mapProjectIdentifier;
}
