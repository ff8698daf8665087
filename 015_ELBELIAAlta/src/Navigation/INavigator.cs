using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// Moves the observers over the plots of a map.
    /// </summary>
    public interface INavigator
    {
        event EventHandler<CurrentCollectorPieceChangedEventArgs> CurrentCollectorPieceChanged;

        event EventHandler NavigationPathCompleted;

        event EventHandler<PlotChangedEventArgs> PlotChanged;

        event EventHandler RowCompleted;

        ICollectorPiece CurrentCollectorPiece { get; }

        int CurrentObserver { get; }

        PlotPosition CurrentObserverPlot { get; }

        NavigationDirection CurrentPrimaryDirection { get; }

        NavigationOrder NavigationOrder { get; }

        int NumberOfObservers { get; }

        IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems);

        PlotPosition GetPlotForObserver(int observer);

        IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems);

        bool MoveCollectorPieceNext();

        void MoveToAnyLocation(PlotPosition position, bool resetObserver = false);

        bool MoveToNextLocation();

        bool MoveToPreviousLocation();

        PlotPosition PeekNext();

        ICollectorPiece PeekNextCollectorPiece();
    }
}
