namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// The kinds of map the new map wizard makes.
/// </summary>
public enum NewMapType
{
    RangeRow,
    FourRow,
    StandardPlotId,
    Submap,
}
