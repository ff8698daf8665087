/*
 * Drives step-by-step navigation over a map or a rectangular sub-map by wrapping an
 * IPatternNavigator chosen from the navigation pattern. The pattern navigator works in coordinates
 * that start at (1,1). Positions going in pass through RemoveSubMapOffset and positions coming out
 * pass through ApplySubMapOffset, so callers see full-map coordinates. Changes to the stored
 * collector piece go through UpdateCollectorPiece, which raises the piece-changed and plot-changed
 * events. Moves play a sound per step, and an End sound plus completion events when the pattern
 * runs out. Peeks and path lookups step ahead and undo, or use a separate pattern navigator, so
 * the live state is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    public class Navigator : BaseNavigator
    {
        private readonly NavigationPattern _pattern;
        private readonly IPatternNavigator _patternNavigator;
        /// <summary>
        /// Used as is by the constructors that take no sound player; the other two constructors
        /// replace it.
        /// </summary>
        private readonly NavigationSoundPlayer _soundPlayer = new NavigationSoundPlayer();

        public Navigator(NavigationSoundPlayer soundPlayer, MapSize size, NavigationPattern pattern, int collectors, NavigationOrder collectionOrder,
                PlotPosition start, PlotPosition current, PlotPosition currrentPrimaryCollector,
                NavigationDirection startPrimary, NavigationDirection startSecondary, int? leftBoundary, int? rightBoundary)
            : this(size, pattern, collectors, collectionOrder, start, current, currrentPrimaryCollector, startPrimary, startSecondary, leftBoundary, rightBoundary)
        {
            // Runs after the chained constructor, so the pattern navigator has already started by
            // the time a null player throws.
            _soundPlayer = soundPlayer ?? throw new ArgumentNullException(nameof(soundPlayer));
        }

        public Navigator(NavigationSoundPlayer soundPlayer, MapSize size, MapDimensions subMapDimensions, NavigationPattern pattern, int collectors,
                NavigationOrder collectionOrder, PlotPosition start, PlotPosition current, PlotPosition currrentPrimaryCollector,
                NavigationDirection startPrimary, NavigationDirection startSecondary, int? leftBoundary, int? rightBoundary)
            : this(size, subMapDimensions, pattern, collectors, collectionOrder, start, current, currrentPrimaryCollector, startPrimary, startSecondary, leftBoundary, rightBoundary)
        {
            _soundPlayer = soundPlayer ?? throw new ArgumentNullException(nameof(soundPlayer));
        }

        public Navigator(MapSize size,
                NavigationPattern pattern,
                int collectors,
                NavigationOrder collectionOrder,
                PlotPosition start,
                PlotPosition current,
                PlotPosition currrentPrimaryCollector,
                NavigationDirection startPrimary,
                NavigationDirection startSecondary)
            : this(size, pattern, collectors, collectionOrder,
                start, current, currrentPrimaryCollector, startPrimary, startSecondary,
                null, null)
        {
        }
        public Navigator(MapSize size,
                NavigationPattern pattern,
                int collectors,
                NavigationOrder collectionOrder,
                PlotPosition start,
                PlotPosition current,
                PlotPosition currrentPrimaryCollector,
                NavigationDirection startPrimary,
                NavigationDirection startSecondary,
                int? leftBoundary,
                int? rightBoundary)
        {
            // Rejects maps with no ranges or rows, a collector count of zero or less, and equal
            // starting directions before anything is built.
            if (size.RangesDeep <= 0)
                throw new Exceptions.MapSizeException(Properties.Resource.RangesDeepCanNotBeNegativeOrZero);
            if (size.RowsWide <= 0)
                throw new Exceptions.MapSizeException(Properties.Resource.RowsWideCanNotBeNegativeOrZero);
            if (collectors <= 0)
                throw new Exceptions.NavigationException(Properties.Resource.NumberOfCollectorsCanNotBeNegativeOrZero);
            if (startPrimary == startSecondary)
                throw new Exceptions.NavigationException(Properties.Resource.TheStartingPrimaryDirectionCanNotMatchTheStartingSecondaryDirection_Navigator_Navigator);

            // Zero offsets make ApplySubMapOffset and RemoveSubMapOffset leave coordinates
            // unchanged.
            _subMapRangeOffest = 0;
            _subMapRowOffset = 0;
            

            _pattern = pattern;

            _patternNavigator = PatternNavigatorFactory.CreatePatternNavigator(_pattern);
            this._patternNavigator.StartingPrimaryDirection = startPrimary;
            this._patternNavigator.StartingSecondaryDirection = startSecondary;
            this._patternNavigator.MapSize = size;
            // Goes through the Collectors setter, so a non-null starting piece raises the change
            // events.
            this.Collectors = this._patternNavigator.Start(collectors, collectionOrder, start, current, currrentPrimaryCollector, leftBoundary, rightBoundary);
        }

        public Navigator(MapSize size,
                MapDimensions subMapDimensions,
                NavigationPattern pattern,
                int collectors,
                NavigationOrder collectionOrder,
                PlotPosition start,
                PlotPosition current,
                PlotPosition currrentPrimaryCollector,
                NavigationDirection startPrimary,
                NavigationDirection startSecondary,
                int? leftBoundary,
                int? rightBoundary)
        {
            if (size.RangesDeep <= 0)
                throw new Exceptions.MapSizeException(Properties.Resource.RangesDeepCanNotBeNegativeOrZero);
            if (size.RowsWide <= 0)
                throw new Exceptions.MapSizeException(Properties.Resource.RowsWideCanNotBeNegativeOrZero);
            if (collectors <= 0)
                throw new Exceptions.NavigationException(Properties.Resource.NumberOfCollectorsCanNotBeNegativeOrZero);

            // Must run before RemoveSubMapOffset is used below, since it sets the offsets that
            // call subtracts.
            CalculateSubMapOffsets(subMapDimensions);

            _pattern = pattern;

            _patternNavigator = PatternNavigatorFactory.CreatePatternNavigator(_pattern);
            this._patternNavigator.StartingPrimaryDirection = startPrimary;
            this._patternNavigator.StartingSecondaryDirection = startSecondary;
            // The pattern navigator treats the sub-map as the whole map. A sub-map from (3,5) to
            // (6,9) gives a 4 by 5 map and offsets 2 and 4.
            this._patternNavigator.MapSize = CalculateSubMapSize(subMapDimensions);
            // Null boundaries stay null through the lifted subtraction. A left boundary at row 7
            // with a row offset of 4 becomes 3.
            this.Collectors = this._patternNavigator.Start(collectors, collectionOrder,
                RemoveSubMapOffset(start),
                RemoveSubMapOffset(current),
                RemoveSubMapOffset(currrentPrimaryCollector),
                leftBoundary - _subMapRowOffset,
                rightBoundary - _subMapRowOffset );
        }

        /// <summary>
        /// Converts the current collector back to full-map coordinates. ApplySubMapOffset throws
        /// ArgumentNullException if the piece has no current collector.
        /// </summary>
        public override PlotPosition CurrentObserverPlot
        {
            get { return ApplySubMapOffset(this.Collectors.CurrentCollector); }
        }


        public override NavigationDirection CurrentPrimaryDirection
        {
            get { return _patternNavigator.CurrentPrimaryDirection; }
        }

        public override PlotPosition CurrentPrimaryObserverPlot
        {
            get { return ApplySubMapOffset(this.Collectors.CurrentPrimaryCollector); }
        }

        public override NavigationDirection CurrentSecondaryDirection
        {
            get { return _patternNavigator.CurrentSecondaryDirection; }
        }

        /// <summary>
        /// If not null the navigator wont allow to advance past this left location in the current row.
        /// </summary>
        public int? LeftBoundary
        {
            // Returns the pattern navigator's boundary in full-map coordinates; null stays null.
            get { return _patternNavigator.LeftBoundary + _subMapRowOffset; }
            set
            {
                // A null value is ignored, so this setter cannot clear a boundary.
                if (value != null)
                    _patternNavigator.LeftBoundary = value.Value - _subMapRowOffset;
            }
        }

        public override NavigationPattern Pattern
        {
            get { return _pattern; }
        }

        /// <summary>
        /// If not null the navigator wont allow to advance past this right location in the current row.
        /// </summary>
        public int? RightBoundary
        {
            get { return _patternNavigator.RightBoundary + _subMapRowOffset; }
            set
            {
                if (value != null)
                    _patternNavigator.RightBoundary =  value.Value - _subMapRowOffset;
            }
        }

        public override NavigationDirection StartingPrimaryDirection
        {
            get { return _patternNavigator.StartingPrimaryDirection; }
        }
        public override NavigationDirection StartingSecondaryDirection
        {
            get { return _patternNavigator.StartingSecondaryDirection; }
        }

        /// <summary>
        /// Holds the current piece in the pattern navigator's coordinates. The public position
        /// properties read it through ApplySubMapOffset.
        /// </summary>
        private CollectorPiece _collectors;
        /// <summary>
        /// Added to ranges leaving the pattern navigator and subtracted from ranges entering it;
        /// zero for a full-map navigator.
        /// </summary>
        private int _subMapRangeOffest;
        private int _subMapRowOffset;

        private CollectorPiece Collectors
        {
            get { return _collectors; }
            // Discards UpdateCollectorPiece's result, and every assignment here is reported as a
            // plain step, never as a location change.
            set { UpdateCollectorPiece(value); }
        }

        /// <summary>
        /// Stores the new piece first. Only if it differs from the old one by != does it raise
        /// CurrentCollectorPieceChanged, and then PlotChanged with its current collector if the new
        /// piece is non-null. Returns true only when PlotChanged was raised, so callers can add
        /// their own PlotChanged when it was not.
        /// </summary>
        private bool UpdateCollectorPiece(CollectorPiece value, bool isLocationChange = false)
        {
            var previous = _collectors;
            _collectors = value;

            CurrentCollectorPieceChangedEventArgs args;
            // With any offset, listeners get pieces rebuilt in full-map coordinates; otherwise
            // they get the stored pieces themselves. A null previous piece, as on the first
            // assignment, stays null.
            if (_subMapRangeOffest > 0 || _subMapRowOffset > 0)
            {
                args = new CurrentCollectorPieceChangedEventArgs(
                    ApplySubMapOffset(previous),
                    ApplySubMapOffset(_collectors),
                    isLocationChange);
            }
            else
            {
                args = new CurrentCollectorPieceChangedEventArgs(previous, _collectors, isLocationChange);
            }

            if (previous != value)   // only raise event if things have changed.
            {
                RaiseCurrentCollectorPieceChanged(args);

                if (args.Current != null)
                {
                    // args.Current is already in full-map coordinates, so the plot raised here is
                    // too.
                    RaisePlotChanged(new PlotChangedEventArgs(false, args.Current.CurrentCollector)
                    {
                        IsLocationChange = isLocationChange
                    });

                    return true;
                }
            }

            return false;

        }



        public override ICollectorPiece CurrentCollectorPiece
        {
            get
            {
                // Without an offset the stored piece itself is returned; with one, a new piece in
                // full-map coordinates is returned.
                if (this.Collectors == null || (_subMapRangeOffest == 0 && _subMapRowOffset == 0))
                    return this.Collectors;
                else
                    return new CollectorPiece(
                        (from plot in this.Collectors.Collectors
                         select ApplySubMapOffset(plot)).ToList(),
                         this.Collectors.IsFlipped);
            }
        }

        public override NavigationOrder NavigationOrder
        {
            get { return _patternNavigator.CollectionOrder; }
        }
        
        public override IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems)
        {
            return this.GetNavigationPath(startingPlot, numberOfItems, NavigationSequenceDirection.Forward);
        }

        public override IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems)
        {
            return this.GetNavigationPath(startingPlot, numberOfItems, NavigationSequenceDirection.Backward);
        }


        public override bool MoveCollectorPieceNext()
        {
            // Advances by a whole piece: the stored piece is first moved to its last collector,
            // then the pattern navigator steps from there. On success the setter raises the change
            // events and a second PlotChanged follows. With no piece or no next position, it
            // raises PlotChanged marked complete, plays End, raises a piece-changed event with the
            // same piece on both sides, and raises NavigationPathCompleted.
            if (this.Collectors != null && this.Collectors.MoveToLastCollector())
            {
                var newCollectorPieces = _patternNavigator.MoveNextPosition(this.Collectors);
                if (newCollectorPieces != null)
                {
                    _soundPlayer.Play(newCollectorPieces.CurrentCollectorSound);
                    this.Collectors = newCollectorPieces;

                    RaisePlotChanged(new PlotChangedEventArgs(false, this.CurrentObserverPlot));
                    return true;
                }
            }

            // With no stored piece, the plot passed here is null.
            RaisePlotChanged(new PlotChangedEventArgs(true, this.CurrentCollectorPiece?.CurrentCollector));
            _soundPlayer.Play(NavSounds.Sound.End);
            RaiseCurrentCollectorPieceChanged(new CurrentCollectorPieceChangedEventArgs(this.CurrentCollectorPiece, this.CurrentCollectorPiece, false));

            RaiseNavigationPathCompleted();
            return false;
        }

        /// <summary>
        /// Move navigator to any position in this pattern.
        /// If navigator has never started will begin from position.
        /// </summary>
        public override void MoveToAnyLocation(PlotPosition position, bool resetObserver = false)
        {
            // The position arrives in full-map coordinates and is converted before the pattern
            // navigator sees it.
            var anyPositionCollectors = _patternNavigator.MoveToPosition(RemoveSubMapOffset(position));
            if (resetObserver)
                anyPositionCollectors?.Reset();

            // Marked as a location change so listeners can tell jumps from steps. If
            // MoveToPosition returned null, the stored piece becomes null and no PlotChanged is
            // raised.
            UpdateCollectorPiece(anyPositionCollectors, true);

            if (this.Collectors != null)
                _soundPlayer.Play(this.Collectors.CurrentCollectorSound);
        }

        /// <summary>
        /// Move to next location in the pattern.
        /// </summary>
        /// <returns>true if more locations in the pattern, false if end/done</returns>
        public override bool MoveToNextLocation()
        {
            // Needs a stored piece. The position is kept so the current collector can be put back
            // when there is no next position.
            var previousCollectorPosition = this.Collectors.CurrentCollector;
            var newCollectorPieces = _patternNavigator.MoveNextPosition(this.Collectors);
                
            if (newCollectorPieces != null)
            {
                _soundPlayer.Play(newCollectorPieces.CurrentCollectorSound);

                // When UpdateCollectorPiece raised no PlotChanged, because the returned piece
                // compared equal to the stored one, it is raised here so every step is reported.
                if (! UpdateCollectorPiece(newCollectorPieces))
                {
                    RaisePlotChanged(new PlotChangedEventArgs(false, this.CurrentObserverPlot));
                }

                // RowCompleted comes after the plot events, when the new position starts a row in
                // the primary direction.
                if (IsStartOfCurrentPrimaryDirection(newCollectorPieces))
                {
                    RaiseRowCompleted();
                }

                return true;
            }

            // At the end the piece keeps its last position. Listeners get PlotChanged marked
            // complete, a piece-changed event with the same piece on both sides, and
            // NavigationPathCompleted.
            _soundPlayer.Play(NavSounds.Sound.End);
            
            this.Collectors.CurrentCollector = previousCollectorPosition;
            
            RaisePlotChanged(new PlotChangedEventArgs(true, this.CurrentObserverPlot));
            RaiseCurrentCollectorPieceChanged(new CurrentCollectorPieceChangedEventArgs(this.CurrentCollectorPiece, this.CurrentCollectorPiece, false));
            RaiseNavigationPathCompleted(); 

            return false;
        }

        /// <summary>
        /// Use this method in places (like Analyzer) where we need to navigate to
        /// a row by row basis as a row is just scheduled. It allows us to switch row from the top most
        /// observer that is scheduled.
        /// </summary>
        public bool IsStartOfCurrentPrimaryDirection(CollectorPiece piece)
        {
            // Only the primary collector can start a row.
            if (piece.CurrentCollector != piece.CurrentPrimaryCollector)
                return false;

            // The piece must be in the pattern navigator's coordinates, since it is compared with
            // that navigator's MapSize. Up starts at range 1 or less, Down at RangesDeep or more,
            // Left at RowsWide or more, and Right at row 1 or less. With RangesDeep 10 and
            // direction Down, a primary collector at range 10 counts.
            switch (_patternNavigator.CurrentPrimaryDirection) 
            {
                case NavigationDirection.Up:
                    return piece.CurrentCollector.Range <= 1;
                case NavigationDirection.Down:
                    return piece.CurrentCollector.Range >= _patternNavigator.MapSize.RangesDeep;
                case NavigationDirection.Left:
                    return piece.CurrentCollector.Row >= _patternNavigator.MapSize.RowsWide;
                case NavigationDirection.Right:
                    return piece.CurrentCollector.Row <= 1;
                default:
                    return false;
            }
        }


        public override bool MoveToPreviousLocation()
        {
            var previousCollectorPosition = this.Collectors.CurrentCollector;
            var newCollectorPieces = _patternNavigator.MovePreviousPosition(this.Collectors);
            if (newCollectorPieces != null)
            {
                _soundPlayer.Play(newCollectorPieces.CurrentCollectorSound);
                this.Collectors = newCollectorPieces;

                RaisePlotChanged(new PlotChangedEventArgs(false, this.CurrentObserverPlot));
                return true;
            }

            // Reaching the start only plays End and restores the position; unlike the forward
            // case, no events are raised.
            _soundPlayer.Play(NavSounds.Sound.End);
            this.Collectors.CurrentCollector = previousCollectorPosition;

            return false;
        }

        public override PlotPosition PeekNext()
        {
            // Sounds are muted while the pattern navigator steps ahead and back.
            NavSounds.Disable = true; // ditch these sounds

            // must disable check  for early row completion event also
            var prevLeftBoundary = LeftBoundary;
            // Saved in full-map coordinates and written back through the setters, which subtract
            // the offset again; the setters skip a null saved value.
            var prevRightBoundary = RightBoundary;

            // Steps a new CollectorPiece built from the stored one, not the stored piece itself.
            var peeked = _patternNavigator.MoveNextPosition(new CollectorPiece(this.Collectors));
            if (peeked == null)
            {
                NavSounds.Disable = false;
                return null;
            }

            var plot = peeked.CurrentCollector;

            // we need back the modified peek so the  pattern navigator state doesnt get corrupted.
            _patternNavigator.MovePreviousPosition(peeked);

            NavSounds.Disable = false;
            this.RightBoundary = prevRightBoundary;
            this.LeftBoundary = prevLeftBoundary;
            // Returned in full-map coordinates.
            return ApplySubMapOffset(plot);
        }

        public override ICollectorPiece PeekNextCollectorPiece()
        {
            NavSounds.Disable = true; // ditch these sounds

            // must disable check  for early row completion event also
            var prevLeftBoundary = LeftBoundary;
            var prevRightBoundary = RightBoundary;

            // Built from the stored collectors and flip flag, then moved to its last collector.
            // The step therefore lands on the next whole piece rather than the next collector
            // inside this one.
            var newCollectors = new CollectorPiece(Collectors.Collectors, Collectors.IsFlipped);
            newCollectors.MoveToLastCollector();

            var peeked = _patternNavigator.MoveNextPosition(newCollectors);
            if (peeked == null)
            {
                NavSounds.Disable = false;
                return null;
            }

            // Steps back so the pattern navigator's own state matches the stored piece again.
            _patternNavigator.MovePreviousPosition(peeked);

            NavSounds.Disable = false;
            this.RightBoundary = prevRightBoundary;
            this.LeftBoundary = prevLeftBoundary;
            // Returned as a new piece in full-map coordinates.
            return ApplySubMapOffset(peeked);
        }

        public IList<PlotPosition> GetNavigationPath(PlotPosition startingPlot, int numberOfItems, NavigationSequenceDirection direction)
        {
            // A separate pattern navigator with the same pattern and map size walks the path, so
            // the live one is not moved.
            IPatternNavigator _localPatternNavigator = PatternNavigatorFactory.CreatePatternNavigator(this.Pattern);
            _localPatternNavigator.MapSize = _patternNavigator.MapSize;

            startingPlot = RemoveSubMapOffset(startingPlot);
            CollectorPiece newCollectors;

            // Circular patterns start from the current directions, the stored primary collector
            // and the live boundaries, which are already in the pattern navigator's coordinates;
            // this case needs a stored piece. Other patterns start from the starting directions
            // and the original start position.
            if (_localPatternNavigator is NewCircularPatternNavigator)
            {
                var _current = (NewCircularPatternNavigator)_patternNavigator;
                var _new = (NewCircularPatternNavigator)_localPatternNavigator;

                _localPatternNavigator.StartingPrimaryDirection = _patternNavigator.CurrentPrimaryDirection;
                _localPatternNavigator.StartingSecondaryDirection = _patternNavigator.CurrentSecondaryDirection;
                
                newCollectors = _new.Start(_patternNavigator.CollectorCount, this.NavigationOrder, 
                    this.Collectors.CurrentPrimaryCollector, startingPlot, startingPlot,
                    _current.LeftBoundary, _current.RightBoundary);
            }
            else
            {
                _localPatternNavigator.StartingPrimaryDirection = _patternNavigator.StartingPrimaryDirection;
                _localPatternNavigator.StartingSecondaryDirection = _patternNavigator.StartingSecondaryDirection;

                newCollectors = _localPatternNavigator.Start(this._patternNavigator.CollectorCount, this.NavigationOrder,
                    this._patternNavigator.StartPosition, startingPlot, startingPlot);
            }

            // Returns an empty list whose capacity is set to numberOfItems.
            if (newCollectors == null)
                return new List<PlotPosition>(numberOfItems);


            var list = new List<PlotPosition>();

            // Each pass steps first and then records, so startingPlot itself is never in the list.
            // Asking for 3 items returns at most 3 positions after (or before) it, and fewer if
            // the pattern ends.
            for (int index = 0; index < numberOfItems; index++)
            {
                switch (direction)
                {
                    case NavigationSequenceDirection.Forward:
                        newCollectors = _localPatternNavigator.MoveNextPosition(newCollectors);
                        break;
                    case NavigationSequenceDirection.Backward:
                        newCollectors = _localPatternNavigator.MovePreviousPosition(newCollectors);
                        break;
                    default:
                        // Only thrown inside the loop, so an unknown direction with numberOfItems
                        // 0 returns an empty list instead.
                        throw new ArgumentOutOfRangeException("direction");
                }

                if (newCollectors == null)
                {
                    break;
                }
                else
                {
                    list.Add(ApplySubMapOffset(newCollectors.CurrentCollector));
                }
            }

            return list;
        }


        public void MoveToEnd()
        {
            // The far corner (RangesDeep, RowsWide) is in the pattern navigator's coordinates, so
            // it is the corner of the sub-map when there is one. The setter raises the change
            // events, but no sound plays.
            this.Collectors = _patternNavigator.MoveToPosition(new PlotPosition(_patternNavigator.MapSize.RangesDeep, _patternNavigator.MapSize.RowsWide));
        }

        /// <summary>
        /// Reset to starting location.
        /// </summary>
        public void ResetToStartingPlot()
        {
            // StartPosition is already in the pattern navigator's coordinates, so no offset is
            // removed.
            this.Collectors = _patternNavigator.MoveToPosition(_patternNavigator.StartPosition);
        }

        private CollectorPiece ApplySubMapOffset(CollectorPiece collectorPiece)
        {
            // Returns a new piece even with zero offsets, so callers of this method never receive
            // the stored one.
            if (collectorPiece == null)
                return null;

            if (_subMapRangeOffest == 0 && _subMapRowOffset == 0)
                return new CollectorPiece(collectorPiece);
            else
                return new CollectorPiece(
                    (from plot in collectorPiece.Collectors
                     select ApplySubMapOffset(plot)).ToList(),
                    collectorPiece.IsFlipped);

        }

        private PlotPosition ApplySubMapOffset(PlotPosition current)
        {
            if (current == null)
                throw new ArgumentNullException("current");

            // With offsets 2 and 4, (2,3) becomes (4,7).
            return new PlotPosition(current.Range + _subMapRangeOffest, current.Row + _subMapRowOffset);
        }

        private void CalculateSubMapOffsets(MapDimensions dimensions)
        {
            // Sub-map coordinates start at 1, so each offset is the start minus one: a start of
            // (3,5) gives offsets 2 and 4.
            _subMapRangeOffest = dimensions.StartPosition.Range - 1;
            _subMapRowOffset = dimensions.StartPosition.Row - 1;
        }

        private MapSize CalculateSubMapSize(MapDimensions subMapDimensions)
        {
            // Inclusive on both ends: (3,5) to (6,9) gives 4 ranges and 5 rows.
            return new MapSize(
                subMapDimensions.EndPosition.Range - subMapDimensions.StartPosition.Range + 1,
                subMapDimensions.EndPosition.Row - subMapDimensions.StartPosition.Row + 1);
        }

        private PlotPosition RemoveSubMapOffset(PlotPosition current)
        {
            // The inverse of ApplySubMapOffset: with offsets 2 and 4, (3,5) becomes (1,1). Unlike
            // ApplySubMapOffset, there is no null check.
            return new PlotPosition(current.Range - _subMapRangeOffest, current.Row - _subMapRowOffset);
        }
    }
}
