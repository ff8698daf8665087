/*
 * Async event data that pairs the previous plot position with the newly selected one. Both are
 * fixed when the object is built.
 */
using System;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    public class SelectedPlotChangedEventArgs : AsyncEventArgs
    {
        private readonly PlotPosition _previous;
        private readonly PlotPosition _selectedPlot;

        /// <summary>
        /// The previous position comes first, then the new one.
        /// </summary>
        public SelectedPlotChangedEventArgs(PlotPosition previous, PlotPosition selectedPlot)
        {
            _previous = previous;
            _selectedPlot = selectedPlot;
        }

        public PlotPosition NewPlot { get { return _selectedPlot; } }

        public PlotPosition PreviousPlot { get { return _previous; } }
    }
}
