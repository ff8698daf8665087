/*
 * A group of collector plot positions with the current, current primary and last collector, a
 * count, and whether the group is flipped.
 */
using System.Collections.Generic;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    public interface ICollectorPiece
    {
        IReadOnlyList<PlotPosition> Collectors { get; }
        PlotPosition CurrentCollector { get; }
        PlotPosition CurrentPrimaryCollector { get; }
        bool IsFlipped { get; }
        PlotPosition LastCollector { get; }
        int NumberOfCollecters { get; }
    }
}
