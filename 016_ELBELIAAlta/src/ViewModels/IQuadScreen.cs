namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// A view model shown in a quadrant of the quad screen, told which quadrant it is in.
/// </summary>
public interface IQuadScreen
{
    SpatialViewLocation? SpatialViewLocation { get; set; }
}
