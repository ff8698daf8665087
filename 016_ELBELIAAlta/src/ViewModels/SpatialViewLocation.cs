namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// Where a spatial view is shown; its name keys the view's saved zoom and trait settings.
/// </summary>
public enum SpatialViewLocation
{
    Main,
    FirstQuadrant,
    SecondQuadrant,
    ThirdQuadrant,
    FourthQuadrant,
    Relocation,
    Observations,
    TitleCenterHeader,
    BestFit
}
