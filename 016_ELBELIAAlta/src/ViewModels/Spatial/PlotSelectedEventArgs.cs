using System;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    /// <summary>
    /// Raised by the spatial grid when a plot is selected on it; the plot is null when the
    /// selection is cleared.
    /// </summary>
    public class PlotSelectedEventArgs : EventArgs
    {
        public PlotSelectedEventArgs(PlotPosition? selectedPlot)
        {
            SelectedPlot = selectedPlot;
        }

        public PlotPosition? SelectedPlot { get; }
    }
}
