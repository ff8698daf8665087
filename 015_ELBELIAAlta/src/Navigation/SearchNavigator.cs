/*
 * Walks a fixed list of plot positions by index, as an INavigator with no pattern. The constructor
 * copies the collection in its enumeration order and selects the first entry. Each move changes
 * the index, after which UpdateCurrentPlotPosition refreshes both observer plots. Pattern,
 * boundary and piece members throw NotSupportedException, and this class never raises the declared
 * events. The async interface members call the synchronous ones and wrap their results in
 * completed ValueTasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Exceptions;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Used to navigate to a fixed list of plots in a map (ie the search results receieved from the API).
    /// Because the observer can be clicked on directly and the position jumped to, this navigator may
    /// jump around the list of ndes.
    /// </summary>
    public class SearchNavigator : INavigator, IDisposable
    {
        private readonly List<PlotPosition> _plots;
        /// <summary>
        /// Stays between 0 and the last index, because the list is never empty and the moves check
        /// bounds first.
        /// </summary>
        private int _currentPlotIndex;
        private PlotPosition _currentPlotPosition;


        public PlotPosition NextOpposite
        {
            get { return null; }
        }

        public SearchNavigator(ICollection<PlotPosition> plots)
        {
            if (plots == null)
                throw new ArgumentNullException("plots", Resource.ListOfPlotsCannotBeNullErrorMessage);
            if (plots.Count < 1)
                throw new ArgumentException(Resource.ListOfPlotsCannotBeEmptyErrorMessage, "plots");

            // Make a copy of plots incase it is changed elsewhere, and
            // in case it isn't a list (if it happens to be in a random order).
            _plots = new List<PlotPosition>(plots);

            _currentPlotIndex = 0;
            UpdateCurrentPlotPosition();
        }


        /// <summary>
        /// Both observer plots become new PlotPosition objects with the entry's range and row, so
        /// neither is the object held in the list.
        /// </summary>
        private void UpdateCurrentPlotPosition()
        {
            _currentPlotPosition = _plots[_currentPlotIndex];
            CurrentObserverPlot = new PlotPosition(_currentPlotPosition.Range, _currentPlotPosition.Row);
            CurrentPrimaryObserverPlot = new PlotPosition(_currentPlotPosition.Range, _currentPlotPosition.Row);
        }

        /// <summary>
        /// Returns false after a move and true when already at the last plot. With 3 plots at index
        /// 2, it returns true and the index stays 2.
        /// </summary>
        public bool MoveToNextLocation()
        {
            if (_currentPlotIndex + 1 < _plots.Count)
            {
                _currentPlotIndex++;
                UpdateCurrentPlotPosition();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same convention going backwards: returns true at index 0, where nothing changes.
        /// </summary>
        public bool MoveToPreviousLocation()
        {
            if (_currentPlotIndex - 1 >= 0)
            {
                _currentPlotIndex--;
                UpdateCurrentPlotPosition();
                return false;
            }

            return true;
        }

        public PlotPosition PeekNext()
        {
            throw new NotSupportedException();
        }

        public ICollectorPiece PeekNextCollectorPiece()
        {
            throw new NotSupportedException();
        }

        public PlotPosition GetPlotForObserver(int observer)
        {
            throw new NotSupportedException();
        }


        public ICollectorPiece CurrentCollectorPiece
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// CurrentObserver and NumberOfObservers both report 0.
        /// </summary>
        public int CurrentObserver
        {
            get { return 0; }
        }

        public int? RightBoundary
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public int? LeftBoundary
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public event EventHandler<CurrentCollectorPieceChangedEventArgs> CurrentCollectorPieceChanged;
        public event EventHandler CollectorPieceMoved;
        public event EventHandler<AsyncEventArgs> NavigationPathCompleted;
        public event EventHandler<PlotChangedEventArgs> PlotChanged;
        public event EventHandler<AsyncEventArgs> RowCompleted;

        public bool MoveCollectorPieceNext()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The call runs before the ValueTask is built, so the NotSupportedException is thrown
        /// directly rather than through the task.
        /// </summary>
        ValueTask<bool> INavigator.MoveCollectorPieceNext() => new(MoveCollectorPieceNext());

        ValueTask INavigator.MoveToAnyLocation(PlotPosition position, bool resetObserver)
        {
            MoveToAnyLocation(position, resetObserver);
            // The default ValueTask is already completed.
            return default;
        }

        ValueTask<bool> INavigator.MoveToNextLocation() => new(MoveToNextLocation());

        ValueTask<bool> INavigator.MoveToPreviousLocation() => new(MoveToPreviousLocation());

        public NavigationDirection CurrentSecondaryDirection
        {
            get { throw new NotSupportedException(); }
        }

        public NavigationPattern Pattern
        {
            get { return NavigationPattern.None; }
        }

        public NavigationDirection StartingPrimaryDirection
        {
            get { throw new NotSupportedException(); }
        }

        public NavigationDirection StartingSecondaryDirection
        {
            get { throw new NotSupportedException(); }
        }

        public IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems)
        {
            List<PlotPosition> retVal = new List<PlotPosition>(_plots.Count);
            // Matches startingPlot with ==, unlike MoveToAnyLocation, which compares Range and
            // Row. When no entry matches, FindIndex gives -1 and the list starts at the first
            // plot. With plots A, B, C, D, starting at B and asking for 2 gives C and D.
            var startIndex = _plots.FindIndex(p => p == startingPlot) + 1;
            var i = startIndex;
            while (i < _plots.Count && retVal.Count < numberOfItems)
            {
                retVal.Add(_plots[i]);
                i++;
            }

            return retVal;
        }

        public IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems)
        {
            List<PlotPosition> retVal = new List<PlotPosition>(_plots.Count);
            // Results run backwards, nearest first: starting at C and asking for 5 gives B then A.
            // When no entry matches, the start index is -2 and the list is empty.
            var startIndex = _plots.FindIndex(p => p == startingPlot) - 1;
            var i = startIndex;
            while (i >= 0 && retVal.Count < numberOfItems)
            {
                retVal.Add(_plots[i]);
                i--;
            }

            return retVal;
        }

        public void MoveToAnyLocation(PlotPosition plot, bool resetObserver = false)
        {
            // The first entry with the same range and row wins; resetObserver is ignored.
            var index = _plots.FindIndex(p => p.Range == plot.Range && p.Row == plot.Row);
            if (index == -1)
                throw new NavigationException(Resource.PlotNotInNavigationPathErrorMessage);

            _currentPlotIndex = index;
            UpdateCurrentPlotPosition();
        }


        public PlotPosition CurrentObserverPlot { get; private set; }

        public int NumberOfObservers
        {
            get { return 0; }
        }

        public NavigationOrder NavigationOrder
        {
            get { return Navigation.NavigationOrder.NoteTaking; }
        }

        public PlotPosition CurrentPrimaryObserverPlot { get; private set; }

        public NavigationDirection CurrentPrimaryDirection
        {
            get { throw new NotSupportedException(); }
        }


        public void Dispose()
        {
            // Throws, so wrapping an instance in a using block throws on exit.
            throw new NotSupportedException();
        }
    }
}
