using ELBELIA.Alta.Spatial;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    /// <summary>
    /// A spatial provider that gives the spatial screen a caption to show over the map.
    /// </summary>
    public interface ICaptionedSpatialProvider : ISpatialProvider
    {
        string GetCaption();
    }
}
