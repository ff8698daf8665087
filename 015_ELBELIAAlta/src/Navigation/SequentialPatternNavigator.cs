using System;
using System.Collections.Generic;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    ///     <para>
    ///         Navigates a field in a sequential pattern: every pass runs in the starting primary
    ///         direction, from the edge of the field where that direction begins to the opposite edge.
    ///         At the end of a pass the collectors step across, in the secondary direction, to the
    ///         plots next to the ones just covered and the next pass starts again at the first edge.
    ///         The first pass starts at the start position.
    ///     </para>
    ///     <para>
    ///         The plots side by side in a piece form a band across the secondary axis. The order
    ///         of the collectors in a piece is fixed at the start, as in <see cref="SerpentinePatternNavigator"/>,
    ///         and never flips, since the crawler never turns around.
    ///     </para>
    /// </summary>
    public class SequentialPatternNavigator : IPatternNavigator
    {
        /// <summary>
        /// Order of movement.
        /// </summary>
        public NavigationOrder CollectionOrder { get; set; }

        /// <summary>
        /// Number of collectors used in movement.
        /// </summary>
        public int CollectorCount { get; set; }

        /// <summary>
        /// The primary direction never changes in a sequential pattern.
        /// </summary>
        public NavigationDirection CurrentPrimaryDirection
        {
            get { return StartingPrimaryDirection; }
        }

        /// <summary>
        /// The secondary direction never changes in a sequential pattern.
        /// </summary>
        public NavigationDirection CurrentSecondaryDirection
        {
            get { return StartingSecondaryDirection; }
        }

        /// <summary>
        /// Kept for the navigator; the sequential pattern does not narrow the field.
        /// </summary>
        public int LeftBoundary { get; set; }

        /// <summary>
        /// Map size used to calculate movement.
        /// </summary>
        public MapSize MapSize { get; set; }

        /// <summary>
        /// Kept for the navigator; the sequential pattern does not narrow the field.
        /// </summary>
        public int RightBoundary { get; set; }

        /// <summary>
        /// Direction of every pass.
        /// </summary>
        public NavigationDirection StartingPrimaryDirection { get; set; }

        /// <summary>
        /// Direction in which the passes follow each other.
        /// </summary>
        public NavigationDirection StartingSecondaryDirection { get; set; }

        /// <summary>
        /// Start position
        /// </summary>
        public PlotPosition StartPosition { get; set; }

        #region Public Methods

        /// <summary>
        /// Navigate to the next position in the <see cref="SequentialPatternNavigator"/>.
        /// </summary>
        /// <param name="currentPiece">The current collector piece</param>
        /// <returns>If successful the next position, null otherwise</returns>
        public CollectorPiece MoveNextPosition(CollectorPiece currentPiece)
        {
            if (currentPiece.MoveNext())
            {
                return currentPiece;
            }

            currentPiece.Reset();
            var bands = GetBands();
            int band = FindBand(bands, Across(currentPiece.CurrentPrimaryCollector));
            int along = Along(currentPiece.CurrentPrimaryCollector);
            if (band < 0)
            {
                return null;
            }

            if (along != PassEnd)
            {
                return CreatePiece(bands[band], along + PassStep, NavSounds.Sound.Forward);
            }

            // The end of the pass: the next band starts again at the first edge.
            return band + 1 < bands.Count ? CreatePiece(bands[band + 1], PassStart, NavSounds.Sound.ChangeDirection) : null;
        }

        /// <summary>
        /// Navigate to the previous position in the <see cref="SequentialPatternNavigator"/>.
        /// </summary>
        /// <param name="currentPiece">The current collector piece.</param>
        /// <returns>If successful the previous position with its last collector current, null otherwise.</returns>
        public CollectorPiece MovePreviousPosition(CollectorPiece currentPiece)
        {
            if (currentPiece.MovePrevious())
            {
                return currentPiece;
            }

            currentPiece.Reset();
            var bands = GetBands();
            int band = FindBand(bands, Across(currentPiece.CurrentPrimaryCollector));
            int along = Along(currentPiece.CurrentPrimaryCollector);
            CollectorPiece piece = null;
            if (band < 0)
            {
                return null;
            }

            if (along != PassStart)
            {
                piece = CreatePiece(bands[band], along - PassStep, NavSounds.Sound.Forward);
            }
            else if (band > 0)
            {
                piece = CreatePiece(bands[band - 1], PassEnd, NavSounds.Sound.ChangeDirection);
            }

            if (piece != null) piece.MoveToLastCollector();
            return piece;
        }

        /// <summary>
        /// Move to the given <see cref="PlotPosition"/>.
        /// </summary>
        /// <param name="position">The position to move to</param>
        /// <returns>Null if the position is not in this navigation pattern, the collector piece otherwise</returns>
        public CollectorPiece MoveToPosition(PlotPosition position)
        {
            return MoveToPosition(position, NavigationSequenceDirection.Forward);
        }

        /// <summary>
        /// Move to the given <see cref="PlotPosition"/>. Every plot of the field lies in exactly one
        /// piece, so the direction of search does not change the result.
        /// </summary>
        /// <param name="position">The position to move to</param>
        /// <param name="seekDirection">The direction to search for the position</param>
        /// <returns>Null if the position is not in this navigation pattern, the collector piece otherwise</returns>
        public CollectorPiece MoveToPosition(PlotPosition position, NavigationSequenceDirection seekDirection)
        {
            if (position == null || position.Range < 1 || position.Range > MapSize.RangesDeep || position.Row < 1 || position.Row > MapSize.RowsWide)
            {
                return null;
            }

            var bands = GetBands();
            int band = FindBand(bands, Across(position));
            if (band < 0)
            {
                return null;
            }

            var piece = CreatePiece(bands[band], Along(position), NavSounds.Sound.Forward);
            piece.CurrentCollector = position;
            return piece;
        }

        /// <summary>
        /// Initial a navigation pattern using the given values.
        /// </summary>
        /// <param name="collectors">The number of collectors</param>
        /// <param name="collectionOrder">The order of collector movement</param>
        /// <param name="start">The plot start position</param>
        /// <param name="current">The current plot position</param>
        /// <param name="currrentPrimaryCollector">The current primary collector</param>
        /// <returns></returns>
        public CollectorPiece Start(int collectors, NavigationOrder collectionOrder, PlotPosition start, PlotPosition current, PlotPosition currrentPrimaryCollector)
        {
            return Start(collectors, collectionOrder, start, current, currrentPrimaryCollector, null, null);
        }

        /// <summary>
        /// Initial a navigation pattern using the given values
        /// </summary>
        /// <param name="collectors">The number of collectors</param>
        /// <param name="collectionOrder">The order of collector movement</param>
        /// <param name="start">The plot start position</param>
        /// <param name="current">The current plot position</param>
        /// <param name="currrentPrimaryCollector">The current primary collector</param>
        /// <param name="leftBoundary"></param>
        /// <param name="rightBoundary"></param>
        /// <returns></returns>
        public CollectorPiece Start(int collectors, NavigationOrder collectionOrder, PlotPosition start, PlotPosition current, PlotPosition currrentPrimaryCollector, int? leftBoundary, int? rightBoundary)
        {
            CollectionOrder = collectionOrder;
            StartPosition = start;
            CollectorCount = collectors;

            if (rightBoundary != null) RightBoundary = (int)rightBoundary;
            if (leftBoundary != null) LeftBoundary = (int)leftBoundary;

            return MoveToPosition(current) ?? MoveToPosition(start);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// True when the passes run along ranges (Up or Down), so a piece spans rows.
        /// </summary>
        private bool PassAlongRanges
        {
            get
            {
                switch (StartingPrimaryDirection)
                {
                    case NavigationDirection.Up:
                    case NavigationDirection.Down:
                        return true;
                    case NavigationDirection.Left:
                    case NavigationDirection.Right:
                        return false;
                    default:
                        throw new NavigationException(Resource.UnknownNavigationDirectionError);
                }
            }
        }

        /// <summary>
        /// Up and Right count upward, Down and Left count downward.
        /// </summary>
        private int PassStep
        {
            get { return StartingPrimaryDirection == NavigationDirection.Up || StartingPrimaryDirection == NavigationDirection.Right ? 1 : -1; }
        }

        private int PassStart
        {
            get { return PassStep > 0 ? 1 : AlongSize; }
        }

        private int PassEnd
        {
            get { return PassStep > 0 ? AlongSize : 1; }
        }

        private int AlongSize
        {
            get { return PassAlongRanges ? MapSize.RangesDeep : MapSize.RowsWide; }
        }

        private int AcrossSize
        {
            get { return PassAlongRanges ? MapSize.RowsWide : MapSize.RangesDeep; }
        }

        private int Along(PlotPosition position)
        {
            return PassAlongRanges ? position.Range : position.Row;
        }

        private int Across(PlotPosition position)
        {
            return PassAlongRanges ? position.Row : position.Range;
        }

        /// <summary>
        /// Same rule as the serpentine start piece: in Harvest a primary direction of Down or
        /// Right flips the piece, in NoteTaking a secondary direction of Left or Down does. A
        /// flipped piece grows toward lower row or range numbers.
        /// </summary>
        private bool IsFlipped
        {
            get
            {
                return (CollectionOrder.Equals(NavigationOrder.Harvest) && (StartingPrimaryDirection == NavigationDirection.Down || StartingPrimaryDirection == NavigationDirection.Right))
                       || (CollectionOrder.Equals(NavigationOrder.NoteTaking) && (StartingSecondaryDirection == NavigationDirection.Left || StartingSecondaryDirection == NavigationDirection.Down));
            }
        }

        /// <summary>
        /// The bands of the pattern in the order they are visited, each as its lowest and highest
        /// coordinate across the passes. The first band is laid out from the start position; the
        /// bands after it follow in the secondary direction, the ones before it lie on the other
        /// side. A band next to the edge of the field can hold fewer plots than the collector count.
        /// </summary>
        private List<int[]> GetBands()
        {
            int size = AcrossSize;
            int collectors = Math.Max(1, CollectorCount);
            int start = Math.Min(Math.Max(Across(StartPosition), 1), size);
            int step = StartingSecondaryDirection == NavigationDirection.Right || StartingSecondaryDirection == NavigationDirection.Up ? 1 : -1;

            var first = IsFlipped
                ? new[] { Math.Max(start - collectors + 1, 1), start }
                : new[] { start, Math.Min(start + collectors - 1, size) };

            var bands = new List<int[]> { first };
            for (var band = first; (band = NextBand(band, step, collectors, size)) != null;)
            {
                bands.Add(band);
            }

            for (var band = first; (band = NextBand(band, -step, collectors, size)) != null;)
            {
                bands.Insert(0, band);
            }

            return bands;
        }

        private static int[] NextBand(int[] band, int step, int collectors, int size)
        {
            if (step > 0)
            {
                return band[1] < size ? new[] { band[1] + 1, Math.Min(band[1] + collectors, size) } : null;
            }

            return band[0] > 1 ? new[] { Math.Max(band[0] - collectors, 1), band[0] - 1 } : null;
        }

        private static int FindBand(List<int[]> bands, int across)
        {
            return bands.FindIndex(b => across >= b[0] && across <= b[1]);
        }

        private CollectorPiece CreatePiece(int[] band, int along, NavSounds.Sound sound)
        {
            bool flipped = IsFlipped;
            var positions = new List<PlotPosition>(band[1] - band[0] + 1);
            for (int i = 0; i <= band[1] - band[0]; i++)
            {
                int across = flipped ? band[1] - i : band[0] + i;
                positions.Add(PassAlongRanges ? new PlotPosition(along, across) : new PlotPosition(across, along));
            }

            return new CollectorPiece(positions, flipped) { CurrentCollectorSound = sound };
        }

        #endregion
    }
}
