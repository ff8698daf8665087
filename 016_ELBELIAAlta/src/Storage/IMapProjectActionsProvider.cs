namespace ELBELIA.Alta.Storage;

/// <summary>
/// The actions a map project offers (download, sync, manage users ...).
/// </summary>
public interface IMapProjectActionsProvider
{
    Task<IReadOnlyList<MapProjectAction>> GetActionsForMapProject(MapProjectIdentifier mapProjectIdentifier);
}
