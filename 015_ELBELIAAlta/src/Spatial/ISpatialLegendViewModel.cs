using System.Collections.ObjectModel;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// A spatial provider's legend: the elements its view lists.
    /// </summary>
    public interface ISpatialLegendViewModel
    {
        ReadOnlyCollection<LegendElement> LegendElements { get; }
    }
}
