using System;
using System.Collections.Generic;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    ///     <para>
    ///         This class is used to navigate a <see cref="Field" /> in a harvesting crawler.
    ///     </para>
    ///     <para>
    ///         The behavior is defined below:
    ///     </para>
    ///     <para>
    ///         A single harvesting crawler can start at any plot in a four corners sprayer
    ///         (field) and navigate the field in a serpentine pattern while
    ///         collecting observations on crops in plot directions 2 and 3 points. A direction
    ///         is defined as a series of plots that start at the crawler's beginning plot that
    ///         terminate when the end of the field is encountered.
    ///     </para>
    ///     <para>
    ///         After the starting plot is determined the pattern navigator will naviagate in
    ///         the 'right' direction towards the end of the field. After an end of the field
    ///         is hit a new set of plots are calculated (in the left direction) that intersect the
    ///         initial set of plots at one plot position. Once the next set of plot positons are calculated, the
    ///         process is repeated until the entire field is covered.
    ///     </para>
    ///     <para>
    ///         Each set of plot positions can be considered a logical unit that represents different number
    ///         of observations to take depending an the value of <see cref="CollectorPiece.NumberOfCollecters"/>. When the crawling mode is
    ///         <see cref="NavigationOrder.Harvest"/> and <see cref="CollectorPiece.NumberOfCollecters"/> is greater than 1 the next logical 
    ///         grouping of plot positons will overlap the current positions. When the crawler mode is <see cref="NavigationOrder.NoteTaking"/>
    ///         then the next set of plots will abut the current positions. In either crawler mode the plot posistions are always maintained
    ///         in their original order. The order of the postions within a set defined in <see cref="CollectorPiece.Collectors"/>.
    ///     </para>
    /// </summary>
    public class SerpentinePatternNavigator : IPatternNavigator
    {
        /// <summary>
        /// Signature shared by MoveNextPosition and MovePreviousPosition so MoveToPosition can
        /// choose its stepping function once and then loop.
        /// </summary>
        private delegate CollectorPiece MoveDelegate(CollectorPiece currentPiece);

        /// <summary>
        /// Defines the right boundary if the <see cref="NavigationDirection"/>.
        /// </summary>
        public int RightBoundary { get; set; }

        /// <summary>
        /// Navigate to the next position in the <see cref="SerpentinePatternNavigator"/>.
        /// </summary>
        /// <param name="currentPiece">The current collector piece</param>
        /// <returns>If successful the next position, null otherwise</returns>
        public CollectorPiece MoveNextPosition(CollectorPiece currentPiece)
        {
            // MoveNext advances the index before checking it, so a piece of N collectors yields
            // N-1 further positions here before the navigator builds a new piece.
            if (currentPiece.MoveNext())
            {
                // There is an available collector in the current piece so it can be used in this processing iteration.
                return currentPiece;
            }

            // The current piece has been exhausted so we'll need a new piece.
            currentPiece.Reset();
            // A step along the current primary direction is tried first; only when it runs past
            // the field edge does the navigator turn, and a null from both means the end of the
            // field.
            return MovePrimaryDirection(currentPiece) ?? MoveSecondaryDirection(currentPiece);
        }

        /// <summary>
        /// Navigate to the previous position in the <see cref="SerpentinePatternNavigator"/>.
        /// </summary>
        /// <param name="currentPiece">The current collector piece.</param>
        /// <returns>If successful the previous position, null otherwise.</returns>
        public CollectorPiece MovePreviousPosition(CollectorPiece currentPiece)
        {
            // MovePrevious decrements first, so after index 0 the index is -1 and CurrentCollector
            // returns null until Reset is called.
            if (currentPiece.MovePrevious())
            {
                // There is an available collector in the current piece so it can be used in this processing iteration.
                return currentPiece;
            }

            // The current piece has been exhausted so we'll need a new piece.
            currentPiece.Reset();

            // There are the following steps when moving back.
            // 1. Flip the current collectors
            var displayingPiece = new CollectorPiece(currentPiece);
            // The copy is flipped rather than the caller's piece, so the piece that was passed in
            // keeps its collector order if no previous piece exists.
            displayingPiece.FlipCollectors();

            // 2. Flip the current direction
            CurrentPrimaryDirection = FlipDirection(CurrentPrimaryDirection);
            // Both directions are reversed so the forward-building methods walk the pattern
            // backwards; they must be restored afterwards or later forward moves would go the
            // wrong way.
            CurrentSecondaryDirection = FlipDirection(CurrentSecondaryDirection);

            // 3. Navigate an addditional step in the New current direction.
            var piece = MovePrimaryDirection(displayingPiece) ?? MoveSecondaryDirection(displayingPiece);

            // 4. Flip the direction of travel in the collector piece.
            if(piece != null) piece.ReversePieceDirection();

            // Change the direction back
            CurrentPrimaryDirection = FlipDirection(CurrentPrimaryDirection);
            // Restores the directions flipped above. MoveSecondaryDirection may already have
            // flipped CurrentPrimaryDirection during the backward step, and this flip is applied
            // on top of that, so the turn is kept.
            CurrentSecondaryDirection = FlipDirection(CurrentSecondaryDirection);

            // A null result means the first piece of the pattern was already reached.
            return piece;
        }

        /// <summary>
        /// Move to the given <see cref="PlotPosition"/> by navigating forward.
        /// </summary>
        /// <param name="position">The position to move to</param>
        /// <returns>Null if the position is not in this navigation pattern, the collector piece otherwise</returns>
        public CollectorPiece MoveToPosition(PlotPosition position)
        {
            // Seeking forward first suits the usual case where the target lies ahead of the start
            // position.
            return MoveToPosition(position, NavigationSequenceDirection.Forward);
        }

        /// <summary>
        /// Move to the given <see cref="PlotPosition"/>
        /// </summary>
        /// <param name="position">The position to move to</param>
        /// <param name="seekDirection">The direction to search for the position</param>
        /// <returns>Null if the position is not in this navigation pattern, the collector piece otherwise</returns>
        public CollectorPiece MoveToPosition(PlotPosition position, NavigationSequenceDirection seekDirection)
        {
            // The search always replays the pattern from StartPosition, so its cost grows with the
            // distance from the start and the earlier current piece is discarded.
            CurrentPrimaryDirection = StartingPrimaryDirection;
            // GetStartPiece also resets both current directions, so each search begins from the
            // starting orientation.
            var retVal = GetStartPiece(CollectionOrder, CollectorCount, StartPosition);
            if (retVal.CurrentCollector != position)
            {
                // Plot positions are compared with the == operator, so the match depends on how
                // PlotPosition defines equality.
                var move = seekDirection == NavigationSequenceDirection.Forward ? (MoveDelegate) MoveNextPosition : MovePreviousPosition;
                // The loop ends either on the target or on null when the pattern runs out in this
                // direction.
                while (retVal != null && retVal.CurrentCollector != position)
                {
                    retVal = move(retVal);
                }

                // A position lying behind the start cannot be reached by walking forward, so the
                // search is tried once more in the other direction.
                if (retVal == null) // Did not find it on the first attempt.
                {
                    // A fresh start piece is needed because the first loop changed the piece and
                    // the navigator directions.
                    retVal = GetStartPiece(CollectionOrder, CollectorCount, StartPosition);
                    move = seekDirection == NavigationSequenceDirection.Forward ? (MoveDelegate) MovePreviousPosition : MoveNextPosition;
                    while (retVal != null && retVal.CurrentCollector != position)
                    {
                        retVal = move(retVal);
                    }
                }
            }

            // Null when neither direction reaches the position, for example when it lies outside
            // the map or the boundaries.
            return retVal;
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
            // No boundaries are passed, so LeftBoundary and RightBoundary keep whatever values
            // they already hold.
            return Start(collectors, collectionOrder, start, current, currrentPrimaryCollector, null, null);
        }

        /// <summary>
        /// Initial a navigation pattern using the gieven values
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
            // These must be set before MoveToPosition, which reads them through GetStartPiece.
            CollectionOrder = collectionOrder;
            StartPosition = start;
            CollectorCount = collectors;

            // A null boundary leaves the earlier value in place rather than clearing it.
            if (rightBoundary != null) RightBoundary = (int)rightBoundary;
            if (leftBoundary != null) LeftBoundary = (int)leftBoundary;

            // When the current position cannot be found, navigation falls back to the start piece.
            return MoveToPosition(current) ?? GetStartPiece(collectionOrder, collectors, start);
        }

        /// <summary>
        /// Map size used to calculate movement.
        /// </summary>
        public MapSize MapSize { get; set; }

        /// <summary>
        /// Current primary collector direction.
        /// </summary>
        public NavigationDirection CurrentPrimaryDirection { get; set; }

        /// <summary>
        /// Current secondary direction.
        /// </summary>
        public NavigationDirection CurrentSecondaryDirection { get; set; }

        /// <summary>
        /// Initial primary direction of movement.
        /// </summary>
        public NavigationDirection StartingPrimaryDirection { get; set; }

        /// <summary>
        /// Starting seconary direction to move
        /// </summary>
        public NavigationDirection StartingSecondaryDirection { get; set; }

        /// <summary>
        /// Order of movement.
        /// </summary>
        public NavigationOrder CollectionOrder { get; set; }

        /// <summary>
        /// Start position
        /// </summary>
        public PlotPosition StartPosition { get; set; }

        /// <summary>
        /// Defines the left boundary if the <see cref="NavigationDirection"/>
        /// is going right.
        /// </summary>
        public int LeftBoundary { get; set; }

        /// <summary>
        /// Number of collectors used in movement.
        /// </summary>
        public int CollectorCount { get; set; }

        #region Private Methods

        /// <summary>
        /// Used both for the serpentine turn and for walking the pattern backwards; only the four
        /// cardinal directions are valid.
        /// </summary>
        private NavigationDirection FlipDirection(NavigationDirection current)
        {
            switch (current)
            {
                case NavigationDirection.Up:
                    return NavigationDirection.Down;
                case NavigationDirection.Down:
                    return NavigationDirection.Up;
                case NavigationDirection.Left:
                    return NavigationDirection.Right;
                case NavigationDirection.Right:
                    return NavigationDirection.Left;
                default:
                    throw new ArgumentOutOfRangeException("current");
            }
        }

        /// <summary>
        /// Builds the first piece at the start position, using zero as the increment so the primary
        /// builders widen it in place without moving.
        /// </summary>
        private CollectorPiece GetStartPiece(NavigationOrder collectionOrder, int collectors, PlotPosition start)
        {
            // Resetting the directions here makes every restart independent of earlier navigation.
            CurrentPrimaryDirection = StartingPrimaryDirection;
            CurrentSecondaryDirection = StartingSecondaryDirection;

            // If the CurrentSecondaryDirection is the Left and we are doing note taking mode OR
            // If the CurrentPrimaryDirection is down and we are doing an Harvest.
            // Then start with IsFlipped as true
            List<PlotPosition> pp = new List<PlotPosition>(collectors);
            // Every entry is the start position; only the count matters, because the builder below
            // reads NumberOfCollecters and CurrentCollector and creates the real positions.
            pp.Add(start);
            for (int i = 1; i < collectors; i++)
            {
                pp.Add(start);
            }

            bool IsFlipped = false;
            // In Harvest mode a primary direction of Down or Right flips the piece. In NoteTaking
            // mode a secondary direction of Left or Down flips it. A flipped piece grows toward
            // lower row or range numbers.
            if ((StartingSecondaryDirection.Equals(NavigationDirection.Left) && collectionOrder.Equals(NavigationOrder.NoteTaking))
                || (CurrentPrimaryDirection.Equals(NavigationDirection.Down) && collectionOrder.Equals(NavigationOrder.Harvest))
                || (CurrentPrimaryDirection.Equals(NavigationDirection.Right) && collectionOrder.Equals(NavigationOrder.Harvest))
                || (StartingSecondaryDirection.Equals(NavigationDirection.Down) && collectionOrder.Equals(NavigationOrder.NoteTaking))
            )
            {
                IsFlipped = true;
            }

            // The temporary piece starts at index 0, so CurrentCollector is the start position for
            // the builder.
            CollectorPiece retVal = new CollectorPiece(pp, IsFlipped);
            switch (StartingPrimaryDirection)
            {
                case NavigationDirection.Up:
                    retVal = CreateNavigationPiecePrimaryDirectionUp(retVal, 0);
                    break;
                case NavigationDirection.Down:
                    retVal = CreateNavigationPiecePrimaryDirectionDown(retVal, 0);
                    break;
                case NavigationDirection.Right:
                    retVal = CreateNavigationPiecePrimaryDirectionRight(retVal, 0);
                    break;
                case NavigationDirection.Left:
                    retVal = CreateNavigationPiecePrimaryDirectionLeft(retVal, 0);
                    break;
                default:
                    throw new NavigationException(Resource.UnknownNavigationDirectionError);
            }

            return retVal;
        }

        /// <summary>
        /// Performs primary navigation logic in the current primary direction.
        /// </summary>
        /// <param name="currentPiece"></param>
        /// <returns>Null if not able to create a new navigation piece, the new navigation piece otherwise</returns>
        private CollectorPiece MovePrimaryDirection(CollectorPiece currentPiece)
        {
            // An increment of 1 moves the leading plot one step forward; the rest of the piece is
            // rebuilt across the direction of travel.
            CollectorPiece retVal;
            switch (CurrentPrimaryDirection)
            {
                case NavigationDirection.Up:
                    retVal = CreateNavigationPiecePrimaryDirectionUp(currentPiece, 1);
                    break;
                case NavigationDirection.Down:
                    retVal = CreateNavigationPiecePrimaryDirectionDown(currentPiece, 1);
                    break;
                case NavigationDirection.Right:
                    retVal = CreateNavigationPiecePrimaryDirectionRight(currentPiece, 1);
                    break;
                case NavigationDirection.Left:
                    retVal = CreateNavigationPiecePrimaryDirectionLeft(currentPiece, 1);
                    break;
                default:
                    throw new NavigationException(Resource.UnknownNavigationDirectionError);
            }

            if (retVal != null)
            {
                // The sound tells the observer whether this was a straight step or a turn.
                retVal.CurrentCollectorSound = NavSounds.Sound.Forward;
            }

            return retVal;
        }

        /// <summary>
        /// Creates a new <see cref="CollectorPiece"/> using the Primary Direction of <see cref="NavigationDirection.Up"/>
        /// </summary>
        /// <param name="currentPiece">The current <see cref="CollectorPiece"/></param>
        /// <param name="plotIncrement">The increment size to change the x position</param>
        /// <returns>Null if not a new valid <see cref="CollectorPiece"/>, the new <see cref="CollectorPiece"/> otherwise</returns>
        private CollectorPiece CreateNavigationPiecePrimaryDirectionUp(CollectorPiece currentPiece, int plotIncrement)
        {
            // Ranges are numbered from 1 to MapSize.RangesDeep; leaving that range returns null,
            // which makes the caller try a turn.
            if ((currentPiece.CurrentCollector.Range + plotIncrement) > MapSize.RangesDeep)
            {
                return null;
            }

            var collectors = new List<PlotPosition>(currentPiece.NumberOfCollecters);
            var firstPosition = new PlotPosition(currentPiece.CurrentCollector.Range + plotIncrement, currentPiece.CurrentCollector.Row);
            collectors.Add(firstPosition);
            // Positions that fall outside the field are skipped, so near an edge the piece can
            // hold fewer plots than the collector count. For example, row 5 of 6 with 3 collectors
            // gives rows 5 and 6.
            for (int i = 1; i < currentPiece.NumberOfCollecters; i++)
            {
                int y;
                if (currentPiece.IsFlipped)
                {
                    y = firstPosition.Row - i;
                    if (y >= 1)
                    {
                        PlotPosition position = new PlotPosition(firstPosition.Range, y);
                        collectors.Add(position);
                    }
                }
                else
                {
                    y = firstPosition.Row + i;
                    if (y <= MapSize.RowsWide)
                    {
                        PlotPosition position = new PlotPosition(firstPosition.Range, y);
                        collectors.Add(position);
                    }
                }
            }

            return new CollectorPiece(collectors, currentPiece.IsFlipped);
        }

        /// <summary>
        /// Creates a new <see cref="CollectorPiece"/> using the Primary Direction of <see cref="NavigationDirection.Down"/>
        /// </summary>
        /// <param name="currentPiece">The current <see cref="CollectorPiece"/></param>
        /// <param name="plotIncrement">The increment size to change the x position</param>
        /// <returns>Null if not a new valid <see cref="CollectorPiece"/>, the new <see cref="CollectorPiece"/> otherwise</returns>
        private CollectorPiece CreateNavigationPiecePrimaryDirectionDown(CollectorPiece currentPiece, int plotIncrement)
        {
            // Range 1 is the lowest valid range, so moving down from range 1 returns null.
            if ((currentPiece.CurrentCollector.Range - plotIncrement) < 1)
            {
                return null;
            }

            var collectors = new List<PlotPosition>(currentPiece.NumberOfCollecters);
            var firstPosition = new PlotPosition(currentPiece.CurrentCollector.Range - plotIncrement, currentPiece.CurrentCollector.Row);
            collectors.Add(firstPosition);
            for (int i = 1; i < currentPiece.NumberOfCollecters; i++)
            {
                int y;
                if (currentPiece.IsFlipped)
                {
                    y = firstPosition.Row - i;
                    if (y >= 1)
                    {
                        PlotPosition position = new PlotPosition(firstPosition.Range, y);
                        collectors.Add(position);
                    }
                }
                else
                {
                    y = firstPosition.Row + i;
                    if (y <= MapSize.RowsWide)
                    {
                        PlotPosition position = new PlotPosition(firstPosition.Range, y);
                        collectors.Add(position);
                    }
                }
            }

            // In NoteTaking with a Left secondary direction the new piece is always flipped,
            // whatever the incoming piece was.
            var isFlipped = CollectionOrder.Equals(NavigationOrder.NoteTaking) && CurrentSecondaryDirection.Equals(NavigationDirection.Left)
                                ? true
                                : currentPiece.IsFlipped;

            return new CollectorPiece(collectors, isFlipped);
        }

        /// <summary>
        /// Creates a new <see cref="CollectorPiece"/> using the Primary Direction of <see cref="NavigationDirection.Left"/>
        /// </summary>
        /// <param name="currentPiece">The current <see cref="CollectorPiece"/></param>
        /// <param name="plotIncrement">The increment size to change the x position</param>
        /// <returns>Null if not a new valid <see cref="CollectorPiece"/>, the new <see cref="CollectorPiece"/> otherwise</returns>
        private CollectorPiece CreateNavigationPiecePrimaryDirectionLeft(CollectorPiece currentPiece, int plotIncrement)
        {
            // Rows run from 1 to MapSize.RowsWide; in the Left and Right builders the extra plots
            // are spread across ranges instead of rows.
            if ((currentPiece.CurrentCollector.Row - plotIncrement) < 1)
            {
                return null;
            }

            var collectors = new List<PlotPosition>(currentPiece.NumberOfCollecters);
            var firstPosition = new PlotPosition(currentPiece.CurrentCollector.Range, currentPiece.CurrentCollector.Row - plotIncrement);
            collectors.Add(firstPosition);
            for (int i = 1; i < currentPiece.NumberOfCollecters; i++)
            {
                int x;
                if (currentPiece.IsFlipped)
                {
                    x = firstPosition.Range - i;
                    if (x >= 1)
                    {
                        PlotPosition position = new PlotPosition(x, firstPosition.Row);
                        collectors.Add(position);
                    }
                }
                else
                {
                    x = firstPosition.Range + i;
                    if (x <= MapSize.RangesDeep)
                    {
                        PlotPosition position = new PlotPosition(x, firstPosition.Row);
                        collectors.Add(position);
                    }
                }
            }

            return new CollectorPiece(collectors, currentPiece.IsFlipped);
        }

        /// <summary>
        /// Creates a new <see cref="CollectorPiece"/> using the Primary Direction of <see cref="NavigationDirection.Right"/>
        /// </summary>
        /// <param name="currentPiece">The current <see cref="CollectorPiece"/></param>
        /// <param name="plotIncrement">The increment size to change the x position</param>
        /// <returns>Null if not a new valid <see cref="CollectorPiece"/>, the new <see cref="CollectorPiece"/> otherwise</returns>
        private CollectorPiece CreateNavigationPiecePrimaryDirectionRight(CollectorPiece currentPiece, int plotIncrement)
        {
            // Moving right past RowsWide ends this primary pass.
            if ((currentPiece.CurrentCollector.Row + plotIncrement) > MapSize.RowsWide)
            {
                return null;
            }

            var collectors = new List<PlotPosition>(currentPiece.NumberOfCollecters);
            var firstPosition = new PlotPosition(currentPiece.CurrentCollector.Range, currentPiece.CurrentCollector.Row + plotIncrement);
            collectors.Add(firstPosition);
            for (int i = 1; i < currentPiece.NumberOfCollecters; i++)
            {
                int x;
                if (currentPiece.IsFlipped)
                {
                    x = firstPosition.Range - i;
                    if (x >= 1)
                    {
                        PlotPosition position = new PlotPosition(x, firstPosition.Row);
                        collectors.Add(position);
                    }
                }
                else
                {
                    x = firstPosition.Range + i;
                    if (x <= MapSize.RangesDeep)
                    {
                        PlotPosition position = new PlotPosition(x, firstPosition.Row);
                        collectors.Add(position);
                    }
                }
            }

            return new CollectorPiece(collectors, currentPiece.IsFlipped);
        }

        /// <summary>
        /// Performs the secondary direction navigation logic for a set of plot positions.
        /// </summary>
        /// <param name="currentPiece">Current plot position piece</param>
        /// <returns>Null if not able to move in secondary direction, new position otherwise</returns>
        private CollectorPiece MoveSecondaryDirection(CollectorPiece currentPiece)
        {
            CollectorPiece retVal;
            switch (CurrentSecondaryDirection)
            {
                case NavigationDirection.Up:
                    retVal = CreateNavigationPieceSecondaryDirectionUp(currentPiece);
                    break;
                case NavigationDirection.Down:
                    retVal = CreateNavigationPieceSecondaryDirectionDown(currentPiece);
                    break;
                case NavigationDirection.Right:
                    retVal = CreateNavigationPieceSecondaryDirectionRight(currentPiece);
                    break;
                case NavigationDirection.Left:
                    retVal = CreateNavigationPieceSecondaryDirectionLeft(currentPiece);
                    break;
                default:
                    throw new NavigationException(Resource.UnknownNavigationDirectionError);
            }

            if (retVal != null)
            {
                retVal.CurrentCollectorSound = NavSounds.Sound.ChangeDirection;
                // After a turn the primary direction is reversed, which produces the
                // back-and-forth serpentine path; the secondary direction stays the same.
                CurrentPrimaryDirection = FlipDirection(CurrentPrimaryDirection);
            }

            return retVal;
        }

        private CollectorPiece CreateNavigationPieceSecondaryDirectionLeft(CollectorPiece currentPiece)
        {
            // The number of rows left on the turning side limits how many collectors the next
            // piece can have.
            int remainingSerpentine = RemainingSerpentine(currentPiece);
            if (remainingSerpentine < 1)
            {
                return null;
            }

            // The last pass can hold fewer plots. For example, 3 collectors with only 2 rows left
            // gives a piece of 2.
            int collectors = Math.Min(CollectorCount, remainingSerpentine);
            var newCollectors = new List<PlotPosition>(collectors);

            int initialXPosition;
            short xPositionAddend = -1;

            // Harvest Method & There is More Serpentine Left after this one
            if (CollectionOrder.Equals(NavigationOrder.Harvest) && remainingSerpentine > 1)
            {
                // In Harvest mode with more passes still to come, the next piece lies a whole
                // width further over. For example, an unflipped piece at rows 5,4,3 gives a
                // starting row of 4, and the order is then flipped.
                initialXPosition = currentPiece.IsFlipped
                                                    ? currentPiece.LastCollector.Row - collectors
                                                    : currentPiece.CurrentCollector.Row - 1;
                // The current piece's order is flipped before the step sign is chosen below, so
                // the new piece is laid out from that flipped state.
                currentPiece.FlipCollectors();
            }
            //Note Taking Method OR This is only piece of serpentine left to cover.
            else
            {
                // In NoteTaking mode, or on the last pass, the new piece starts just beyond the
                // outer edge of the current one, so the pieces touch without overlapping.
                initialXPosition = currentPiece.IsFlipped
                                                    ? currentPiece.LastCollector.Row - 1
                                                    : currentPiece.CurrentCollector.Row - 1;
            }

            if (currentPiece.IsFlipped)
            {
                xPositionAddend = 1;
            }

            // The range is kept from the current piece, so a turn shifts only across rows.
            var firstCollectorPosition = new PlotPosition(currentPiece.CurrentCollector.Range, initialXPosition);
            newCollectors.Add(firstCollectorPosition);
            for (int i = 1; i < collectors; i++)
            {
                // The step sign follows IsFlipped: each collector after the first is one row
                // further in the direction set above.
                var newCollectorPosition = new PlotPosition(firstCollectorPosition.Range, initialXPosition - (i * xPositionAddend));
                newCollectors.Add(newCollectorPosition);
            }

            return new CollectorPiece(newCollectors, currentPiece.IsFlipped);
        }

        private CollectorPiece CreateNavigationPieceSecondaryDirectionRight(CollectorPiece currentPiece)
        {
            int remainingSerpentine = RemainingSerpentine(currentPiece);
            if (remainingSerpentine < 1)
            {
                return null;
            }

            int collectors = Math.Min(CollectorCount, remainingSerpentine);
            var newCollectors = new List<PlotPosition>(collectors);

            int initialXPosition;
            int xPositionAddend = 1;

            // Harvest Method & Note Taking
            if (CollectionOrder.Equals(NavigationOrder.Harvest))
            {
                // In Harvest mode, turning right from an unflipped piece at rows 1..3 with 3
                // collectors starts at row 3 + 3 = 6, and the order is then flipped.
                initialXPosition = (currentPiece.IsFlipped
                                                    ? currentPiece.CurrentCollector.Row + 1
                                                    : currentPiece.LastCollector.Row + collectors);
                currentPiece.FlipCollectors();
            }
            else
            {
                initialXPosition = (currentPiece.IsFlipped
                                                    ? currentPiece.CurrentCollector.Row + 1
                                                    : currentPiece.LastCollector.Row + 1);
            }

            if (currentPiece.IsFlipped)
            {
                xPositionAddend = -1;
            }

            var firstCollectorPosition = new PlotPosition(currentPiece.CurrentCollector.Range, initialXPosition);
            newCollectors.Add(firstCollectorPosition);
            for (int i = 1; i < collectors; i++)
            {
                var newCollectorPosition = new PlotPosition(firstCollectorPosition.Range, initialXPosition + (i * xPositionAddend));
                newCollectors.Add(newCollectorPosition);
            }

            return new CollectorPiece(newCollectors, currentPiece.IsFlipped);
        }

        private CollectorPiece CreateNavigationPieceSecondaryDirectionUp(CollectorPiece currentPiece)
        {
            int remainingSerpentine = RemainingSerpentine(currentPiece);
            if (remainingSerpentine < 1)
            {
                return null;
            }

            int collectors = Math.Min(CollectorCount, remainingSerpentine);
            var newCollectors = new List<PlotPosition>(collectors);

            int initialYPosition;
            short yPositionAddend = 1;

            // Harvest & Note Taking
            if (CollectionOrder.Equals(NavigationOrder.Harvest))
            {
                // This mirrors the Right turn but works on ranges. For example, an unflipped piece
                // ending at range 4 with 2 collectors starts at range 6.
                initialYPosition = (currentPiece.IsFlipped
                                                    ? currentPiece.CurrentCollector.Range + 1
                                                    : currentPiece.LastCollector.Range + collectors);
                currentPiece.FlipCollectors();
            }
            else
            {
                initialYPosition = (currentPiece.IsFlipped
                                                    ? currentPiece.CurrentCollector.Range + 1
                                                    : currentPiece.LastCollector.Range + 1);
            }

            if (currentPiece.IsFlipped)
            {
                yPositionAddend = -1;
            }

            var firstCollectorPosition = new PlotPosition(initialYPosition, currentPiece.CurrentCollector.Row);
            newCollectors.Add(firstCollectorPosition);
            for (int i = 1; i < collectors; i++)
            {
                var newCollectorPosition = new PlotPosition(initialYPosition + (i * yPositionAddend), firstCollectorPosition.Row);
                newCollectors.Add(newCollectorPosition);
            }

            return new CollectorPiece(newCollectors, currentPiece.IsFlipped);
        }

        private CollectorPiece CreateNavigationPieceSecondaryDirectionDown(CollectorPiece currentPiece)
        {
            int remainingSerpentine = RemainingSerpentine(currentPiece);
            if (remainingSerpentine < 1)
            {
                return null;
            }

            int collectors = Math.Min(CollectorCount, remainingSerpentine);
            var newCollectors = new List<PlotPosition>(collectors);

            short yPositionAddend = -1;
            int initialYPosition;
            if (CollectionOrder.Equals(NavigationOrder.Harvest))
            {
                initialYPosition = (currentPiece.IsFlipped
                                                    ? currentPiece.LastCollector.Range - collectors
                                                    : currentPiece.CurrentCollector.Range - 1);
                currentPiece.FlipCollectors();
            }
            //Note Taking
            else
            {
                // In NoteTaking mode the next piece always starts one range below LastCollector,
                // whether or not the piece is flipped.
                initialYPosition = (currentPiece.LastCollector.Range - 1);
            }

            if (currentPiece.IsFlipped)
            {
                yPositionAddend = 1;
            }

            var firstCollectorPosition = new PlotPosition(initialYPosition, currentPiece.CurrentCollector.Row);
            newCollectors.Add(firstCollectorPosition);
            for (int i = 1; i < collectors; i++)
            {
                var newCollectorPosition = new PlotPosition(initialYPosition - (i * yPositionAddend), firstCollectorPosition.Row);
                newCollectors.Add(newCollectorPosition);
            }

            return new CollectorPiece(newCollectors, currentPiece.IsFlipped);
        }

        /// <summary>
        /// Counts the plots still unvisited across the direction of travel on the turning side,
        /// measured from the outer collector of the piece. For example, 10 rows with the outer
        /// collector on row 7 leaves 3.
        /// </summary>
        private int RemainingSerpentine(CollectorPiece currentPiece)
        {
            int retVal = 0;
            switch (CurrentPrimaryDirection)
            {
                case NavigationDirection.Up:
                case NavigationDirection.Down:
                    if (CurrentSecondaryDirection == NavigationDirection.Right)
                    {
                        // In a flipped piece CurrentCollector holds the highest row, so it is used
                        // for the count toward RowsWide.
                        retVal = currentPiece.IsFlipped ? MapSize.RowsWide - currentPiece.CurrentCollector.Row : MapSize.RowsWide - currentPiece.LastCollector.Row;
                    }
                    else
                    {
                        retVal = currentPiece.IsFlipped ? currentPiece.LastCollector.Row - 1 : currentPiece.CurrentCollector.Row - 1;
                    }
                    break;

                case NavigationDirection.Left:
                case NavigationDirection.Right:
                    if (CurrentSecondaryDirection == NavigationDirection.Up)
                    {
                        retVal = currentPiece.IsFlipped ? MapSize.RangesDeep - currentPiece.CurrentCollector.Range : MapSize.RangesDeep - currentPiece.LastCollector.Range;
                    }
                    else
                    {
                        retVal = currentPiece.IsFlipped ? currentPiece.LastCollector.Range - 1 : currentPiece.CurrentCollector.Range - 1;
                    }
                    break;
            }

            return retVal;
        }

        #endregion
    }
}
