/*
 * Moves a group of side-by-side collectors through a grid of ranges (1 to RangesDeep) and rows (1
 * to RowsWide). It works in passes that run through the ranges, and each pass starts at the
 * opposite edge of the still-unvisited band of rows, so the band shrinks from both sides toward
 * the middle. Start validates the configuration and must be called before MoveNextPosition or
 * MovePreviousPosition. LeftBoundary and RightBoundary are exclusive limits of the unvisited rows.
 * MoveNextPosition advances through a CollectorPiece, then shifts the piece one range, then jumps
 * to the other edge with the primary direction reversed, narrowing the boundaries as it goes.
 * MovePreviousPosition retraces this and widens them again, and MoveToPosition replays the pattern
 * from StartPosition, so all moves share the current directions and boundaries.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using JS.Common.Logging;

namespace ELBELIA.Alta.Navigation
{
    public class NewCircularPatternNavigator : IPatternNavigator
    {
        /// <summary>
        /// The starting directions have separate set flags because an enum field always holds some
        /// value. The flags are the only way Start and MoveToPosition can tell whether a caller
        /// assigned the directions.
        /// </summary>
        private NavigationDirection _startingPrimaryDirection;
        private NavigationDirection _startingSecondaryDirection;
        private bool _startingPrimarySet;
        private bool _startingSecondarySet;
        /// <summary>
        /// Only Start sets this flag. ThrowIfNotStarted checks it, and the four-argument
        /// MoveToPosition resets the boundaries itself while it is false.
        /// </summary>
        private bool _navigationPatternStarted;
        /// <summary>
        /// Holds the optional boundaries passed to Start. ResetBoundaries uses them only when both
        /// have values; otherwise it falls back to 0 and RowsWide + 1.
        /// </summary>
        public int? StartingRightBoundary { get; private set; }
        public int? StartingLeftBoundary { get; private set; }

        #region Constructors and Destructors

        private JS.Common.Logging.ILogger _logger;

        public NewCircularPatternNavigator()
        {
        }

        public NewCircularPatternNavigator(JS.Common.Logging.ILogger logger)
        {
            _logger = logger;
        }

        #endregion

        #region Properties

        /// <summary>
        /// When no logger was given to the constructor, the first access creates a DebugLogger and
        /// caches it, so the parameterless constructor still has a logger.
        /// </summary>
        public JS.Common.Logging.ILogger Logger => _logger ?? (_logger = new JS.Common.DebugLogger());

        /// <summary>
        ///   Order that the collections should be done
        /// </summary>
        public NavigationOrder CollectionOrder { get; set; }

        /// <summary>
        ///   Number of collectors going across at the same time
        /// </summary>
        public int CollectorCount { get; set; }

        /// <summary>
        /// This is Up or Down for the current pass. TryMoveSecondary and TryMovePreviousSecondary
        /// reverse it at every change of pass, and reverse it back if the new piece cannot be
        /// built.
        /// </summary>
        public NavigationDirection CurrentPrimaryDirection { get; private set; }

        /// <summary>
        /// Names the edge of the unvisited band where the next pass will be placed. Left means just
        /// above LeftBoundary and Right means just below RightBoundary. While it is Left, visited
        /// rows lower RightBoundary; while it is Right, they raise LeftBoundary.
        /// </summary>
        public NavigationDirection CurrentSecondaryDirection { get; private set; }

        public MapSize MapSize { get; set; }

        public NavigationDirection StartingPrimaryDirection
        {
            get => _startingPrimaryDirection;
            set
            {
                _startingPrimaryDirection = value;
                // Start and MoveToPosition check this flag, so assigning the property, even to its
                // default value, counts as setting the direction.
                _startingPrimarySet = true;
            }
        }

        public NavigationDirection StartingSecondaryDirection
        {
            get => _startingSecondaryDirection;
            set
            {
                _startingSecondaryDirection = value;
                _startingSecondarySet = true;
            }
        }

        public PlotPosition StartPosition { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        ///   Move to and set the next forward position
        /// </summary>
        public CollectorPiece MoveNextPosition(CollectorPiece currentPiece)
        {
            ThrowIfNotStarted();

            // The collector is captured before MoveNext so that the boundaries are updated with
            // the collector just finished, not the one advanced to.
            var lastCollector = currentPiece.CurrentCollector;
            // The collectors inside the piece are used up first. The piece itself only moves once
            // MoveNext reports that it has no further collector.
            if (currentPiece.MoveNext())
            {
                UpdateLastVisitedRows(lastCollector);
                return currentPiece;
            }
            currentPiece.MoveToLastCollector();
            UpdateLastVisitedRows(lastCollector);
            CollectorPiece movedPiece;

            // TryMoveDirection keeps every row and changes only the range, so the rows recorded
            // here are the same ones the moved piece occupies.
            if (TryMoveDirection(currentPiece, out movedPiece, CurrentPrimaryDirection))
            {
                UpdateLastVisitedRows(currentPiece.CurrentPrimaryCollector);
                return movedPiece;
            }

            // The pass has hit the map edge in the primary direction, so the last collector's row
            // is recorded before jumping to the other edge of the band. A null return means no
            // unvisited row is left, which ends the pattern.
            UpdateLastVisitedRows(currentPiece.LastCollector);

            return TryMoveSecondary(currentPiece, out movedPiece) ? movedPiece : null;
        }

        /// <summary>
        /// This is the exclusive upper limit of unvisited rows. It starts at RowsWide + 1 and is
        /// lowered while the secondary direction is Left. Up pieces built with boundaries enforced
        /// may not use rows at or above it.
        /// </summary>
        public int RightBoundary { get; set; }

        /// <summary>
        /// This is the exclusive lower limit of unvisited rows. It starts at 0 and is raised while
        /// the secondary direction is Right. Down pieces built with boundaries enforced may not use
        /// rows at or below it.
        /// </summary>
        public int LeftBoundary { get; set; }

        /// <summary>
        ///   Move to and set the next back position
        /// </summary>
        public CollectorPiece MovePreviousPosition(CollectorPiece piece)
        {
            ThrowIfNotStarted();

            // This steps back within the piece. When the step lands on the primary collector at
            // the range where a pass begins (range 1 for Up, RangesDeep for Down), the boundary
            // that the pass narrowed is widened again so its rows reopen.
            if (piece.MovePrevious())
            {
                if (piece.CurrentCollector == piece.CurrentPrimaryCollector)
                {
                    switch (CurrentPrimaryDirection)
                    {
                        case NavigationDirection.Up:
                            if (piece.CurrentCollector.Range == 1)
                            {
                                switch (CurrentSecondaryDirection)
                                {
                                    case NavigationDirection.Left:
                                        // With the secondary direction Left, this pass lowered
                                        // RightBoundary, so the limit is raised past the piece.
                                        // For example, primary row 8 with CollectorCount 3 gives
                                        // 11, which replaces RightBoundary only if it is larger.
                                        var row = piece.CurrentPrimaryCollector.Row + CollectorCount;
                                        if (row > RightBoundary)
                                        {
                                            RightBoundary = row;
                                        }
                                        break;
                                    case NavigationDirection.Right:
                                        // With the secondary direction Right, this pass raised
                                        // LeftBoundary, so the limit is lowered to the primary
                                        // collector's row when that row is smaller.
                                        var row1 = piece.CurrentPrimaryCollector.Row;
                                        if (row1 < LeftBoundary)
                                        {
                                            LeftBoundary = row1;
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            break;
                        case NavigationDirection.Down:
                            // A Down pass begins at the deepest range, so that is the point where
                            // its rows are reopened.
                            if (piece.CurrentCollector.Range == MapSize.RangesDeep)
                            {
                                switch (CurrentSecondaryDirection)
                                {
                                    case NavigationDirection.Left:
                                        var row = piece.CurrentPrimaryCollector.Row + CollectorCount;
                                        if (row > RightBoundary)
                                        {
                                            RightBoundary = row;
                                        }
                                        break;
                                    case NavigationDirection.Right:
                                        var row1 = piece.CurrentPrimaryCollector.Row;
                                        if (row1 < LeftBoundary)
                                        {
                                            LeftBoundary = row1;
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                return piece;
            }

            // The piece has no earlier collector. A pass is retraced by shifting the piece one
            // range against the primary direction, starting from its last collector.
            piece.MoveToLastCollector();

            //  find first collector other way
            var direction = TogglePrimaryDirection(CurrentPrimaryDirection);

            CollectorPiece movedPiece;
            if (TryMoveDirection(piece, out movedPiece, direction))
            {
                // The shifted piece is placed on its last collector so that later backward steps
                // walk through its collectors from the end.
                movedPiece.MoveToLastCollector();
                return movedPiece;
            }

            //  go back on secondary pattern
            if (TryMovePreviousSecondary(piece, out movedPiece))
            {
                // The pass was retraced back to its first range, so the piece has jumped to the
                // previous pass at the other edge. MoveOutBoundary now reopens the rows of the
                // piece just left.
                MoveOutBoundary(movedPiece, piece);
                return movedPiece;
            }

            //  or return null at beginning of collection grid
            return null;
        }

        /// <summary>
        ///   Moves through collectors until the position is reached
        /// </summary>
        public CollectorPiece MoveToPosition(
      PlotPosition position)
        {
            // Seeks forward from StartPosition and records no path.
            return this.MoveToPosition(position, NavigationSequenceDirection.Forward);
        }

        /// <summary>
        ///   Moves through collectors until the position is reached
        /// </summary>
        public CollectorPiece MoveToPosition(
            PlotPosition position,
            NavigationSequenceDirection seekDirection)
        {
            return this.MoveToPosition(position, seekDirection, null);
        }

        public CollectorPiece Start(int collectors, NavigationOrder collectionOrder, PlotPosition start, PlotPosition current,
            PlotPosition currrentPrimaryCollector)
        {
            // Passing no boundaries makes ResetBoundaries apply the defaults of 0 and RowsWide +
            // 1.
            return this.Start(collectors, collectionOrder, start, current,
                      currrentPrimaryCollector, null, null);
        }
        public CollectorPiece Start(int collectors, NavigationOrder collectionOrder, PlotPosition start, PlotPosition current,
            PlotPosition currrentPrimaryCollector, int? leftBoundary, int? rightBoundary)
        {
            // Every check runs before any state is assigned, so a Start that throws leaves the
            // navigator unstarted and unchanged.
            if (!this._startingPrimarySet || !this._startingSecondarySet)
            {
                throw new System.InvalidOperationException(Resource
                            .TheStartingPrimaryAndSecondaryDirectionsMustBeSetBeforeCallingStart);
            }

            if (this.MapSize == (MapSize)null)
            {
                throw new System.InvalidOperationException(
                    Resource.TheMapSizeMustBeSetBeforeCallingStart);
            }

            // The primary direction must be Up or Down and the secondary Left or Right. Passes
            // shift pieces by range, and jumps between passes shift them by row.
            if ((this.StartingPrimaryDirection == NavigationDirection.Right) || (this.StartingPrimaryDirection == NavigationDirection.Left))
            {
                throw new System.NotSupportedException(Resource
                      .TheCircularPatternNavigatorDoesNotSupportRightOrLeftAsPrimaryDirections);
            }

            if ((StartingSecondaryDirection == StartingPrimaryDirection)
                || (StartingSecondaryDirection == NavigationDirection.Up)
                || (StartingSecondaryDirection == NavigationDirection.Down))
            {
                throw new System.NotSupportedException(Resource
                        .TheCircularPatternNavigatorDoesNotSupportUpOrDownAsSecondaryDirections);
            }

            if (start == (PlotPosition)null)
            {
                throw new ArgumentNullException(nameof(start));
            }

            if ((currrentPrimaryCollector != (PlotPosition)null)
                && (currrentPrimaryCollector != current))
            {
                throw new System.NotImplementedException(
                        "I don't see a reason for the currentPrimaryCollector paramemter in the start method, but as far as I can tell the current and currentPrimaryCollector should be the same.");
            }

            StartingLeftBoundary = leftBoundary;
            StartingRightBoundary = rightBoundary;

            _navigationPatternStarted = true;
            this.CollectionOrder = collectionOrder;
            this.CollectorCount = collectors;
            this.StartPosition = start;
            this.CurrentPrimaryDirection = this.StartingPrimaryDirection;
            this.CurrentSecondaryDirection = this.StartingSecondaryDirection;

            // The supplied boundaries are used only as a pair. With one or none, ResetBoundaries
            // applies the defaults, because it also requires both values.
            if (leftBoundary.HasValue && rightBoundary.HasValue)
            {
                this.LeftBoundary = leftBoundary.Value;
                this.RightBoundary = rightBoundary.Value;
            }
            else
            {
                ResetBoundaries();
            }

            // The start piece ignores the boundaries, so it is still built when StartPosition lies
            // on rows that custom boundaries mark as visited.
            var piece = this.CreateCollectorPiece(this.StartPosition, this.StartingPrimaryDirection, ignoreBoundaries: true);

            // To resume at another position, MoveToPosition replays the pattern from StartPosition
            // so that the directions and boundaries match that point. The piece built above is
            // then discarded, and the result is null if the position is never reached.
            if ((current != (PlotPosition)null) && (current != StartPosition))
            {
                return this.MoveToPosition(current);
            }

            return piece;
        }

        private void ThrowIfNotStarted()
        {
            if (!this._navigationPatternStarted)
            {
                var exception = new System.InvalidOperationException("The navigation pattern must be started before moving within the navigation pattern.  Call the start method before using this method");
                Logger.Error(exception);
                throw exception;
            }
        }

        #endregion
        /// <summary>
        /// Narrows the unvisited band with a row just visited. With the secondary direction Left,
        /// RightBoundary drops to the row; with Right, LeftBoundary rises to it. For example,
        /// RightBoundary 11 and row 8 give 8, which keeps later Up pieces below row 8.
        /// </summary>
        private void UpdateLastVisitedRows(PlotPosition currentPiece, NavigationDirection secondaryDirection)
        {
            switch (secondaryDirection)
            {
                case NavigationDirection.Left:
                    if (currentPiece.Row < RightBoundary)
                    {
                        RightBoundary = currentPiece.Row;
                    }
                    // When a pass reaches row 1 while the secondary direction is Left,
                    // LeftBoundary also rises from 0 to 1, so row 1 counts as visited from both
                    // sides.
                    if (currentPiece.Row == 1 && LeftBoundary == 0)
                    {
                        LeftBoundary = 1;
                    }
                    break;
                case NavigationDirection.Right:
                    if (currentPiece.Row > LeftBoundary)
                    {
                        LeftBoundary = currentPiece.Row;
                    }
                    // Symmetrically, reaching the last row pulls RightBoundary in from RowsWide +
                    // 1 to RowsWide.
                    if (currentPiece.Row == MapSize.RowsWide && RightBoundary > MapSize.RowsWide)
                    {
                        RightBoundary = MapSize.RowsWide;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Uses the current secondary direction. MoveNextPosition calls this before
        /// TryMoveSecondary flips that direction, so rows are charged to the pass that visited
        /// them.
        /// </summary>
        private void UpdateLastVisitedRows(PlotPosition currentPiece)
        {
            UpdateLastVisitedRows(currentPiece, CurrentSecondaryDirection);
        }

        /// <summary>
        /// Starts the next pass just inside the opposite boundary, reverses the primary direction
        /// and flips the secondary direction to the other side. It returns false and leaves both
        /// directions as they were when no row lies between the boundaries or the new piece cannot
        /// be built.
        /// </summary>
        private bool TryMoveSecondary(CollectorPiece currentPiece, out CollectorPiece movedCollectorPiece)
        {
            switch (CurrentSecondaryDirection)
            {
                case NavigationDirection.Left:
                    // No unvisited row remains between the boundaries. For example, LeftBoundary 3
                    // and RightBoundary 4 stop here, while 3 and 5 leave row 4.
                    if ((LeftBoundary + 1 >= RightBoundary) || (LeftBoundary + 1 > MapSize.RowsWide))
                    {
                        movedCollectorPiece = null;
                        return false;
                    }
                    PlotPosition nextPosition;

                    switch (CurrentPrimaryDirection)
                    {
                        // The new pass will be Down, and its collectors extend to lower rows than
                        // the primary. So the primary sits CollectorCount rows in: LeftBoundary 4
                        // with a count of 3 puts it on row 7.
                        case NavigationDirection.Up:
                            var newCount = CollectorCount;
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                                LeftBoundary + this.CollectorCount);
                            // Pulls the primary down until it is below RightBoundary. With
                            // LeftBoundary 4, RightBoundary 6 and count 3, rows 7 and 6 are
                            // rejected and row 5 is used. If the count reaches 0, there is no
                            // room.
                            while (nextPosition.Row >= RightBoundary)
                            {
                                newCount--;
                                if (newCount <= 0)
                                {
                                    movedCollectorPiece = null;
                                    return false;
                                }
                                nextPosition = new PlotPosition(nextPosition.Range,
                                    LeftBoundary + newCount);
                            }
                            break;
                        case NavigationDirection.Down:
                            // The new pass will be Up, which extends to higher rows, so it starts
                            // on the first unvisited row.
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                              LeftBoundary + 1);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // The reversed direction decides how CreateCollectorPiece lays out the new
                    // piece. If the build fails, the direction is reversed back so the state is
                    // unchanged.
                    ToggleCurrentPrimaryDirection();

                    // Boundaries are enforced here. A primary on a visited row gives null, and
                    // other collectors on visited rows are dropped from the piece.
                    movedCollectorPiece = CreateCollectorPiece(nextPosition, CurrentPrimaryDirection);

                    if (movedCollectorPiece == null)
                    {
                        ToggleCurrentPrimaryDirection();
                        return false;
                    }
                    movedCollectorPiece.CurrentCollectorSound = NavSounds.Sound.ChangeDirection;
                    // The new pass lies at the low edge, so from now on its visits raise
                    // LeftBoundary.
                    CurrentSecondaryDirection = NavigationDirection.Right;
                    return true;
                case NavigationDirection.Right:
                    // This mirrors the Left case: a row must lie strictly between the boundaries,
                    // and RightBoundary - 1 must be at least row 1.
                    if ((RightBoundary - 1 <= LeftBoundary) || (RightBoundary - 1) < 1)
                    {
                        movedCollectorPiece = null;
                        return false;
                    }

                    switch (CurrentPrimaryDirection)
                    {
                        // The new pass will be Down, which extends to lower rows, so its primary
                        // is the highest unvisited row.
                        case NavigationDirection.Up:
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                                RightBoundary - 1);
                            break;
                        case NavigationDirection.Down:
                            // The new pass will be Up, so the primary starts CollectorCount rows
                            // below RightBoundary and moves up while it is at or below
                            // LeftBoundary. For example, LeftBoundary 5, RightBoundary 7 and count
                            // 3 reject rows 4 and 5, then use 6.
                            var newCount = CollectorCount;
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                                RightBoundary - this.CollectorCount);
                            while (nextPosition.Row <= LeftBoundary)
                            {
                                newCount--;
                                if (newCount <= 0)
                                {
                                    movedCollectorPiece = null;
                                    return false;
                                }
                                nextPosition = new PlotPosition(nextPosition.Range,
                                    RightBoundary - newCount);
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    ToggleCurrentPrimaryDirection();

                    movedCollectorPiece = CreateCollectorPiece(nextPosition, CurrentPrimaryDirection);

                    if (movedCollectorPiece == null)
                    {
                        ToggleCurrentPrimaryDirection();
                        return false;
                    }

                    movedCollectorPiece.CurrentCollectorSound = NavSounds.Sound.ChangeDirection;
                    
                    // The new pass lies at the high edge, so from now on its visits lower
                    // RightBoundary.
                    CurrentSecondaryDirection = NavigationDirection.Left;
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        private void ToggleCurrentPrimaryDirection()
        {
            CurrentPrimaryDirection = TogglePrimaryDirection(CurrentPrimaryDirection);
        }

        /// <summary>
        /// Only Up and Down have an opposite here; any other value throws.
        /// </summary>
        private static NavigationDirection TogglePrimaryDirection(NavigationDirection currentPrimaryDirection)
        {
            switch (currentPrimaryDirection)
            {
                case NavigationDirection.Up:
                    return NavigationDirection.Down;
                case NavigationDirection.Down:
                    return NavigationDirection.Up;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shifts every collector one range, to Range + 1 for Up or Range - 1 for Down, on the same
        /// row and keeps IsFlipped. Only the map edges are checked, not the boundaries. If any
        /// collector would leave the map, the whole move fails, and that is how the end of a pass
        /// is detected.
        /// </summary>
        private bool TryMoveDirection(CollectorPiece currentPiece, out CollectorPiece movedPiece, NavigationDirection direction)
        {
            List<PlotPosition> nextPieces;
            switch (direction)
            {
                case NavigationDirection.Up:
                    nextPieces = new List<PlotPosition>();

                    foreach (var collector in currentPiece.Collectors)
                    {
                        var next = new PlotPosition(collector.Range + 1, collector.Row);
                        if (IsPositionInMapBoundary(next))
                        {
                            nextPieces.Add(next);
                        }
                        else
                        {
                            movedPiece = null;
                            return false;
                        }
                    }
                    movedPiece = new CollectorPiece(nextPieces, currentPiece.IsFlipped)
                    {
                        CurrentCollectorSound = NavSounds.Sound.Forward
                    };

                    return true;
                case NavigationDirection.Down:
                    nextPieces = new List<PlotPosition>();

                    foreach (var collector in currentPiece.Collectors)
                    {
                        var next = new PlotPosition(collector.Range - 1, collector.Row);
                        if (IsPositionInMapBoundary(next))
                        {
                            nextPieces.Add(next);
                        }
                        else
                        {
                            movedPiece = null;
                            return false;
                        }
                    }

                    movedPiece = new CollectorPiece(nextPieces, currentPiece.IsFlipped)
                    {
                        CurrentCollectorSound = NavSounds.Sound.Forward
                    };

                    return true;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Ranges and rows are 1-based, so valid positions run from 1 to RangesDeep and from 1 to
        /// RowsWide. A null position counts as outside the map.
        /// </summary>
        private bool IsPositionInMapBoundary(PlotPosition nextPosition)
        {
            if (nextPosition == (PlotPosition)null)
            {
                return false;
            }

            if ((nextPosition.Range < 1) || (nextPosition.Range > MapSize.RangesDeep))
            {
                return false;
            }

            if ((nextPosition.Row < 1) || (nextPosition.Row > MapSize.RowsWide))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs after a backward jump, once the secondary direction has been flipped back to the
        /// value of the pass returned to. It moves the boundary on the returned-to side out to that
        /// piece when needed and reopens the rows of the piece just left.
        /// </summary>
        private void MoveOutBoundary(CollectorPiece movedPiece, CollectorPiece previousPiece)
        {
            var nextCollector = movedPiece.CurrentCollector;
            switch (CurrentSecondaryDirection)
            {
                case NavigationDirection.Left:
                    // With the secondary direction Left, the pass returned to is on the high side.
                    // If its collector lies above RightBoundary, RightBoundary becomes the smaller
                    // of its primary and last collector rows.
                    if (nextCollector.Row > RightBoundary)
                    {
                        RightBoundary = Math.Min(movedPiece.CurrentPrimaryCollector.Row, movedPiece.LastCollector.Row);
                    }
                    // The low-side piece just left is reopened: LeftBoundary drops to one below
                    // the smaller of its primary and last rows. For example, rows 5 and 3 give 2.
                    // A LeftBoundary of 0 is left alone.
                    if (LeftBoundary > 0)
                    {
                        LeftBoundary = Math.Min(previousPiece.CurrentPrimaryCollector.Row - 1, previousPiece.LastCollector.Row - 1);
                    }
                    break;
                case NavigationDirection.Right:
                    if (nextCollector.Row < LeftBoundary)
                    {
                        LeftBoundary = Math.Max(movedPiece.CurrentPrimaryCollector.Row, movedPiece.LastCollector.Row);
                    }
                    // This mirrors the case above. RightBoundary rises to one above the larger of
                    // the left piece's rows, but only once it lies inside the map rather than at
                    // RowsWide + 1.
                    if (RightBoundary <= MapSize.RowsWide)
                    {
                        RightBoundary = Math.Max(previousPiece.CurrentPrimaryCollector.Row + 1, previousPiece.LastCollector.Row + 1);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The reverse of TryMoveSecondary. It places a piece on the previous pass, which lies just
        /// inside the boundary named by the current secondary direction. It then reverses the
        /// primary direction, starts the piece at its last collector and flips the secondary
        /// direction back. Boundaries are ignored because those rows are already counted as
        /// visited.
        /// </summary>
        private bool TryMovePreviousSecondary(CollectorPiece currentPiece, out CollectorPiece movedCollectorPiece)
        {
            switch (CurrentSecondaryDirection)
            {
                case NavigationDirection.Left:

                    // CollectorCount rows must fit at or below LeftBoundary. For example,
                    // LeftBoundary 2 with count 3 gives -1, so the move fails.
                    if ((LeftBoundary - CollectorCount > RightBoundary) || (LeftBoundary - CollectorCount < 0))
                    {
                        movedCollectorPiece = null;
                        return false;
                    }
                    PlotPosition nextPosition;

                    switch (CurrentPrimaryDirection)
                    {
                        // Both layouts cover rows LeftBoundary - CollectorCount + 1 to
                        // LeftBoundary. One is a Down piece whose primary is LeftBoundary; the
                        // other is an Up piece whose primary is LeftBoundary - (CollectorCount -
                        // 1).
                        case NavigationDirection.Up:
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range, LeftBoundary);
                            break;
                        case NavigationDirection.Down:
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                                LeftBoundary - (CollectorCount - 1));
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    ToggleCurrentPrimaryDirection();

                    movedCollectorPiece = CreateCollectorPiece(nextPosition, CurrentPrimaryDirection, ignoreBoundaries: true);

                    if (movedCollectorPiece == null)
                    {
                        ToggleCurrentPrimaryDirection();
                        return false;
                    }

                    // Jumps backward between passes are marked with the Backward sound, while
                    // forward jumps use ChangeDirection.
                    movedCollectorPiece.CurrentCollectorSound = NavSounds.Sound.Backward;

                    movedCollectorPiece.MoveToLastCollector();

                    CurrentSecondaryDirection = NavigationDirection.Right;
                    return true;
                case NavigationDirection.Right:

                    // CollectorCount rows from RightBoundary upward must fit on the map. For
                    // example, RowsWide 10, RightBoundary 9 and count 3 give 12, which exceeds 11,
                    // so the move fails.
                    if ((RightBoundary + CollectorCount < LeftBoundary) || (RightBoundary + CollectorCount > (MapSize.RowsWide + 1)))
                    {
                        movedCollectorPiece = null;
                        return false;
                    }

                    switch (CurrentPrimaryDirection)
                    {
                        // Both layouts cover rows RightBoundary to RightBoundary + CollectorCount
                        // - 1.
                        case NavigationDirection.Up:
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                                RightBoundary + (CollectorCount - 1));
                            break;
                        case NavigationDirection.Down:
                            nextPosition = new PlotPosition(currentPiece.CurrentPrimaryCollector.Range,
                                RightBoundary);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    ToggleCurrentPrimaryDirection();

                    movedCollectorPiece = CreateCollectorPiece(nextPosition, CurrentPrimaryDirection, ignoreBoundaries: true);

                    if (movedCollectorPiece == null)
                    {
                        ToggleCurrentPrimaryDirection();
                        return false;
                    }

                    movedCollectorPiece.CurrentCollectorSound = NavSounds.Sound.Backward;

                    movedCollectorPiece.MoveToLastCollector();

                    CurrentSecondaryDirection = NavigationDirection.Left;
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }


        /// <summary>
        /// Replays the pattern from StartPosition to the position on fresh boundaries and returns
        /// each piece visited, with the last one on top. If the position is never reached, the top
        /// is the final piece of the pattern. The current boundaries and directions are saved first
        /// and restored afterwards, so navigation continues where it was.
        /// </summary>
        public Stack<CollectorPiece> GetNavigationPathTo(PlotPosition position)
        {
            var leftbound = LeftBoundary;
            var rightbound = RightBoundary;
            var primaryDirection = CurrentPrimaryDirection;
            var secondaryDirection = CurrentSecondaryDirection;
            ResetBoundaries();

            var path = new Stack<CollectorPiece>();
            MoveToPosition(position, NavigationSequenceDirection.Forward, path, true);

            LeftBoundary = leftbound;
            RightBoundary = rightbound;
            CurrentPrimaryDirection = primaryDirection;
            CurrentSecondaryDirection = secondaryDirection;
            return path;
        }

        public CollectorPiece MoveToPosition(PlotPosition position, NavigationSequenceDirection seekDirection, Stack<CollectorPiece> collectorPieces)
        {
            ThrowIfNotStarted();
            return MoveToPosition(position, seekDirection, collectorPieces, jumpToPosition: false);
        }

        /// <summary>
        /// Restarts from StartPosition with the starting directions and reset boundaries. It then
        /// steps forward or backward until the piece's current collector equals the position or a
        /// step returns null, and returns that piece or null. The directions are left as they are
        /// at the target.
        /// </summary>
        public CollectorPiece MoveToPosition(PlotPosition position, NavigationSequenceDirection seekDirection, Stack<CollectorPiece> collectorPieces, bool jumpToPosition)
        {
            // Before Start, only the starting directions are required, and the boundaries come
            // from ResetBoundaries.
            if (!_navigationPatternStarted)
            {
                if (!this._startingPrimarySet || !this._startingSecondarySet)
                {
                    throw new InvalidOperationException(
                                Resource.A_starting_primary_and_secondary_direction_must_be_set_before_calling_this_method);
                }
                ResetBoundaries();
            }

            // Holds the boundaries in effect before the replay. They are put back afterwards only
            // when jumpToPosition is true.
            var currentLeft = LeftBoundary;
            var currentRight = RightBoundary;
            CurrentPrimaryDirection = StartingPrimaryDirection;
            CurrentSecondaryDirection = StartingSecondaryDirection;
            ResetBoundaries();
            var piece = CreateCollectorPiece(StartPosition, StartingPrimaryDirection, ignoreBoundaries: true);

            while ((piece != null)
                && (piece.CurrentCollector != position))
            {
                if (collectorPieces != null)
                {
                    // Each piece is pushed as a new CollectorPiece built from it before the step
                    // is taken, so the stack holds the path in visit order.
                    collectorPieces.Push(new CollectorPiece(piece));
                }

                switch (seekDirection)
                {
                    case NavigationSequenceDirection.Forward:
                        piece = MoveNextPosition(piece);
                        break;
                    case NavigationSequenceDirection.Backward:
                        piece = MovePreviousPosition(piece);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(seekDirection));
                }
            }

            if ((collectorPieces != null)
                && (piece != null))
            {
                collectorPieces.Push(new CollectorPiece(piece));
            }
            // Only the boundaries are restored here. The directions keep the values reached at the
            // target.
            if (jumpToPosition)
            {
                LeftBoundary = currentLeft;
                RightBoundary = currentRight;
            }
            return piece;
        }

        /// <summary>
        /// The defaults are exclusive: LeftBoundary 0 and RightBoundary RowsWide + 1 leave every
        /// row from 1 to RowsWide unvisited. For example, RowsWide 10 gives 0 and 11.
        /// </summary>
        private void ResetBoundaries()
        {
            if (StartingRightBoundary.HasValue && StartingLeftBoundary.HasValue)
            {
                RightBoundary = StartingRightBoundary.Value;
                LeftBoundary = StartingLeftBoundary.Value;
            }
            else
            {
                RightBoundary = MapSize.RowsWide + 1;
                LeftBoundary = 0;
            }
        }


        /// <summary>
        /// Builds a piece of up to CollectorCount collectors on one range. Up pieces extend to
        /// higher rows from the primary collector and Down pieces to lower rows. It returns null
        /// when the primary is off the map or, with boundaries enforced, on a visited row. Other
        /// collectors in that situation are skipped with a warning, so the piece can be smaller.
        /// For example, Down with primary row 5 and count 3 lists rows 5, 3, 4.
        /// </summary>
        private CollectorPiece CreateCollectorPiece(PlotPosition primaryCollector, NavigationDirection currentPrimaryDirection, bool ignoreBoundaries)
        {
            if (!IsPositionInMapBoundary(primaryCollector))
            {
                Logger.Debug("Primary collector out of map boundaries " + primaryCollector);

                return null;
            }
            var collectors = new List<PlotPosition> { primaryCollector };
            switch (currentPrimaryDirection)
            {
                case NavigationDirection.Up:
                    if (!ignoreBoundaries && primaryCollector.Row >= RightBoundary)
                    {
                        Logger.Debug(
                            "Primary collector overlaps previously visited area: " + primaryCollector);
                        return null;
                    }
                    var firstRow = primaryCollector.Row;
                    for (var counter = 1; counter < CollectorCount; ++counter)
                    {
                        var nextPiece = new PlotPosition(primaryCollector.Range, firstRow + counter);
                        if (IsPositionInMapBoundary(nextPiece) &&
                            ((ignoreBoundaries || (nextPiece.Row < RightBoundary))))
                        {
                            collectors.Add(nextPiece);
                        }
                        else
                        {
                            Logger.Warn("Collector out of bounds: " + nextPiece);
                        }
                    }
                    return new CollectorPiece(collectors, isFlipped: false);
                case NavigationDirection.Down:
                    if (!ignoreBoundaries && primaryCollector.Row <= LeftBoundary)
                    {
                        Logger.Warn(
                             "Primary collector overlaps previously visited area: " + primaryCollector);
                        return null;
                    }
                    firstRow = primaryCollector.Row;
                    for (var counter = CollectorCount - 1; counter > 0; --counter)
                    {
                        var nextPiece = new PlotPosition(primaryCollector.Range, firstRow - counter);
                        if (IsPositionInMapBoundary(nextPiece)
                            && ((ignoreBoundaries || (nextPiece.Row > LeftBoundary))))
                        {
                            collectors.Add(nextPiece);
                        }
                        else
                        {
                            Logger.Warn("Collector out of bounds: " + nextPiece);
                        }
                    }

                    // Down pieces are flagged as flipped only when CollectionOrder is Harvest.
                    if (this.CollectionOrder == NavigationOrder.Harvest)
                    {
                        return new CollectorPiece(collectors, isFlipped: true);
                    }
                    return new CollectorPiece(collectors, isFlipped: false);
                default:
                    throw new System.NotImplementedException(Resource
                        .TheCircularPatternNavigatorDoesNotSupportLeftAndRightAsPrimaryDirections);
            }
        }

        private CollectorPiece CreateCollectorPiece(PlotPosition primaryCollector, NavigationDirection currentPrimaryDirection)
        {
            // Boundaries are enforced, which is the form used when moving forward to a new pass.
            return this.CreateCollectorPiece(primaryCollector, currentPrimaryDirection, ignoreBoundaries: false);
        }
    }
}
