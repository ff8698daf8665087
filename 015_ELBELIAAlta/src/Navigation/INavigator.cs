/*
 * Contract for the navigator that walks the observers over the plots of a map. Callers read its
 * state through the current collector piece, observer, plots, directions, pattern and order. The
 * Move methods change that state asynchronously, and listeners learn of piece, plot, row and path
 * changes through the events. The Peek and list methods give positions in relation to a given
 * plot, so callers can look ahead or back along the pattern.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Moves the observers over the plots of a map.
    /// </summary>
    public interface INavigator
    {
        event EventHandler<CurrentCollectorPieceChangedEventArgs> CurrentCollectorPieceChanged;

        event EventHandler<AsyncEventArgs> NavigationPathCompleted;

        event EventHandler<PlotChangedEventArgs> PlotChanged;

        event EventHandler<AsyncEventArgs> RowCompleted;

        ICollectorPiece CurrentCollectorPiece { get; }

        int CurrentObserver { get; }

        PlotPosition CurrentObserverPlot { get; }

        NavigationDirection CurrentPrimaryDirection { get; }

        PlotPosition CurrentPrimaryObserverPlot { get; }

        NavigationDirection CurrentSecondaryDirection { get; }

        NavigationPattern Pattern { get; }

        NavigationDirection StartingPrimaryDirection { get; }

        NavigationDirection StartingSecondaryDirection { get; }

        NavigationOrder NavigationOrder { get; }

        int NumberOfObservers { get; }

        IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems);

        PlotPosition GetPlotForObserver(int observer);

        IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems);

        ValueTask<bool> MoveCollectorPieceNext();

        /// <summary>
        /// resetObserver defaults to false, so a caller that leaves it out makes the plain move.
        /// </summary>
        ValueTask MoveToAnyLocation(PlotPosition position, bool resetObserver = false);

        ValueTask<bool> MoveToNextLocation();

        ValueTask<bool> MoveToPreviousLocation();

        PlotPosition PeekNext();

        ICollectorPiece PeekNextCollectorPiece();
    }
}
