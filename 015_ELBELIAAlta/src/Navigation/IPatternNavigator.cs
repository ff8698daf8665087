/*
 * Contract for one pattern's layout of collector pieces over a map. Start records the collector
 * count, order, start position and boundaries, then returns the first piece. MoveNextPosition and
 * MovePreviousPosition step that piece, and MoveToPosition jumps to a plot. In the sequential
 * implementation each of these returns null when no piece lies beyond, or when the position is off
 * the map.
 */
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Lays out the collector pieces of one navigation pattern over a map.
    /// </summary>
    public interface IPatternNavigator
    {
        NavigationOrder CollectionOrder { get; }

        int CollectorCount { get; }

        NavigationDirection CurrentPrimaryDirection { get; }

        NavigationDirection CurrentSecondaryDirection { get; }

        int LeftBoundary { get; set; }

        MapSize MapSize { get; set; }

        int RightBoundary { get; set; }

        NavigationDirection StartingPrimaryDirection { get; set; }

        NavigationDirection StartingSecondaryDirection { get; set; }

        PlotPosition StartPosition { get; }

        CollectorPiece MoveNextPosition(CollectorPiece currentPiece);

        CollectorPiece MovePreviousPosition(CollectorPiece currentPiece);

        CollectorPiece MoveToPosition(PlotPosition position);

        CollectorPiece Start(int collectors, NavigationOrder collectionOrder, PlotPosition start, PlotPosition current, PlotPosition currrentPrimaryCollector);

        /// <summary>
        /// A null boundary leaves LeftBoundary or RightBoundary as it was.
        /// </summary>
        CollectorPiece Start(int collectors, NavigationOrder collectionOrder, PlotPosition start, PlotPosition current, PlotPosition currrentPrimaryCollector, int? leftBoundary, int? rightBoundary);
    }
}
