namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// A sort order of the map list; its Name is what the map list saves as the chosen order.
/// </summary>
public interface IMapSorter : IComparer<MapInfoViewModel>
{
    string Name { get; }

    string DisplayName { get; }
}
