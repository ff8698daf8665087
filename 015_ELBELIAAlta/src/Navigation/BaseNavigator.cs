using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Provides the base implementation for all <seealso cref="INavigator"/> classes
    /// </summary>
    public abstract class BaseNavigator : INavigator, IDisposable
    {
        /// <summary>
        /// Occurs when the current <seealso cref="ICollectorPiece"/> changes.
        /// </summary>
        public event EventHandler<CurrentCollectorPieceChangedEventArgs> CurrentCollectorPieceChanged;

        /// <summary>
        /// Occurs when the navigation path is completed.
        /// </summary>
        public event EventHandler<AsyncEventArgs> NavigationPathCompleted;

        /// <summary>
        /// Occurs when the current plot changes for the given observer.
        /// </summary>
        public event EventHandler<PlotChangedEventArgs> PlotChanged;

        /// <summary>
        /// Occurs when the row is completed.
        /// </summary>
        public event EventHandler<AsyncEventArgs> RowCompleted;

        /// <summary>
        /// Gets the <seealso cref="ICollectorPiece"/> that the <seealso cref="INavigator"/> is currently situated at.
        /// </summary>
        /// <value>The <seealso cref="ICollectorPiece"/>.</value>
        public abstract ICollectorPiece CurrentCollectorPiece { get; }

        /// <summary>
        /// Gets the current observer location.
        /// </summary>
        /// <value>The current observer.</value>
        public int CurrentObserver
        {
            // Observer numbers are one-based, so callers get 1 for the first entry in Collectors
            // and -1 when there is no current piece or the current collector is absent from the
            // list.
            get
            {
                if (this.CurrentCollectorPiece == null)
                {
                    return -1;
                }

                // Starts at 1 to match the one-based numbering that GetPlotForObserver expects, so
                // the two stay in step.
                int numberOfObserver = 1;
                foreach (PlotPosition plotPosition in this.CurrentCollectorPiece.Collectors)
                {
                    // Matching uses PlotPosition.Equals rather than reference identity, so the
                    // first collector equal to the current one wins if two entries compare equal.
                    if (plotPosition.Equals(this.CurrentCollectorPiece.CurrentCollector))
                    {
                        return numberOfObserver;
                    }

                    ++numberOfObserver;
                }

                // Reached when CurrentCollector is not among Collectors; returns the same -1 as
                // the no-piece case, so callers cannot tell the two apart.
                return -1;
            }
        }

        /// <summary>
        /// Gets the current observer location.
        /// </summary>
        /// <value>The current observer.</value>
        public virtual PlotPosition CurrentObserverPlot
        {
            // Unlike CurrentObserver, this does not guard against a missing piece and throws when
            // CurrentCollectorPiece is null.
            get { return this.CurrentCollectorPiece.CurrentCollector; }
        }

        /// <summary>
        /// Gets the primary navigation direction.
        /// </summary>
        /// <value>The <seealso cref="NavigationDirection"/>.</value>
        public abstract NavigationDirection CurrentPrimaryDirection { get; }

        public abstract PlotPosition CurrentPrimaryObserverPlot { get; }

        public abstract NavigationDirection CurrentSecondaryDirection { get; }

        public abstract NavigationPattern Pattern { get; }

        public abstract NavigationDirection StartingPrimaryDirection { get; }

        public abstract NavigationDirection StartingSecondaryDirection { get; }

        /// <summary>
        /// Gets the number of observers contained in the <seealso cref="ICollectorPiece"/>.
        /// </summary>
        /// <value>The number of observers.</value>
        public virtual int NumberOfObservers
        {
            get
            {
                // Reports 0 with no current piece, which makes GetPlotForObserver return null for
                // any observer in that state.
                return this.CurrentCollectorPiece != null ? this.CurrentCollectorPiece.NumberOfCollecters : 0;
            }
        }

        /// <summary>
        /// Gets the plot position for the specified observer, null if the observer doesn't exist
        /// </summary>
        /// <param name="observer"></param>
        /// <returns></returns>
        public PlotPosition GetPlotForObserver(int observer)
        {
            // Accepts one-based observers from 1 to NumberOfObservers inclusive; 0, negatives and
            // values past the count give null instead of an index error.
            if (observer < 1 || observer > this.NumberOfObservers)
            {
                return null;
            }

            // Converts the one-based observer to the list index, for example observer 3 reads
            // Collectors[2].
            return this.CurrentCollectorPiece.Collectors[observer - 1];
        }

        /// <summary>
        /// Gets the <seealso cref="NavigationOrder"/> of the <seealso cref="NavigationService"/>.
        /// </summary>
        /// <value>The <seealso cref="NavigationOrder"/>.</value>
        public abstract NavigationOrder NavigationOrder { get; }

        /// <summary>
        /// Gets a list of the plots that will be visited by the navigator starting at the position specified, works its own queue independently of current position.
        /// </summary>
        /// <param name="startingPlot">The position to start moving next at.</param>
        /// <param name="numberOfItems">The number of <seealso cref="PlotPosition"/> to retrieve.</param>
        /// <returns></returns>
        public abstract IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems);

        /// <summary>
        /// Gets a list of the plots that will be visited by the navigator starting at the position specified, works its own queue independently of current position
        /// </summary>
        /// <param name="startingPlot">The position to start moving previous at.</param>
        /// <param name="numberOfItems">The number of <seealso cref="PlotPosition"/> to retrieve.</param>
        /// <returns></returns>
        public abstract IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems);

        /// <summary>
        /// Moves to the specified location.
        /// </summary>
        /// <param name="position">The position to move to.</param>
        /// <param name="resetObserver">Whether the observer is reset.</param>
        public abstract void MoveToAnyLocation(PlotPosition position, bool resetObserver = false);

        /// <summary>
        /// Moves to next location.
        /// </summary>
        /// <returns>true if the move to next location was successful, false otherwise.</returns>
        public abstract bool MoveToNextLocation();

        /// <summary>
        /// Moves to previous location.
        /// </summary>
        /// <returns>true if the move to previous location was successful, false otherwise.</returns>
        public abstract bool MoveToPreviousLocation();

        /// <summary>
        /// Returns the next PlotPosition to move to without causing navigation
        /// </summary>
        /// <returns></returns>
        public abstract PlotPosition PeekNext();

        /// <summary>
        /// Returns the next collector piece of data if a collector piece exists without moving
        /// </summary>
        /// <remarks>
        /// Use this method in conjunction with the MoveToNextCollectorPiece method to evaluate whether you want to move
        /// to the next colector piece.  You cannot call the PeekNext method once this method is called.  Doing so will 
        /// cause undefined behavior of the navigation.
        /// </remarks>
        /// <returns></returns>
        /// <exception cref="NullReferenceException">If no collector piece is available to peek at</exception>
        public abstract ICollectorPiece PeekNextCollectorPiece();

        /// <summary>
        /// Moves the collector piece to the next collector piece, if one exists
        /// </summary>
        /// <remarks>
        /// Use this method in conjunction with the PeekNextCollector method to evaluate whether you want to move
        /// to the next colector piece.  You cannot call the PeekNext method once this method is called.  Doing so will 
        /// cause undefined behavior of the navigation.
        /// </remarks>
        /// <returns></returns>
        public abstract bool MoveCollectorPieceNext();

        ValueTask<bool> INavigator.MoveCollectorPieceNext() => new(MoveCollectorPieceNext());

        ValueTask INavigator.MoveToAnyLocation(PlotPosition position, bool resetObserver)
        {
            MoveToAnyLocation(position, resetObserver);
            return default;
        }

        ValueTask<bool> INavigator.MoveToNextLocation() => new(MoveToNextLocation());

        ValueTask<bool> INavigator.MoveToPreviousLocation() => new(MoveToPreviousLocation());

        /// <summary>
        /// Raises the <see cref="BaseNavigator.CurrentCollectorPieceChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="CurrentCollectorPieceChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void RaiseCurrentCollectorPieceChanged(CurrentCollectorPieceChangedEventArgs e)
        {
            // Copies the delegate to a local first so a handler unsubscribing on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = this.CurrentCollectorPieceChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the NavigationPathCompleted event
        /// </summary>
        protected virtual void RaiseNavigationPathCompleted()
        {
            // Same local-copy pattern as the other raise methods; subscribers get EventArgs.Empty
            // because this event carries no data.
            var handler = this.NavigationPathCompleted;
            if (handler != null)
            {
                handler(this, new AsyncEventArgs());
            }
        }

        /// <summary>
        /// Raises the PlotChanged event.
        /// </summary>
        /// <param name="e">The <see cref="PlotChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void RaisePlotChanged(PlotChangedEventArgs e)
        {
            var handler = this.PlotChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises the RowCompleted event.
        /// </summary>
        protected virtual void RaiseRowCompleted()
        {
            var handler = this.RowCompleted;
            if (handler != null)
            {
                handler(this, new AsyncEventArgs());
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
