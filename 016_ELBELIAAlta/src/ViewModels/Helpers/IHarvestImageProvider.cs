using System.Windows.Media;

namespace ELBELIA.Alta.ViewModels.Helpers
{
    /// <summary>
    /// Hands out the image of a harvest screen icon.
    /// </summary>
    public interface IHarvestImageProvider
    {
        ImageSource GetImageSource(HarvestImage image);
    }
}
