/*
 * Lists the plots that a listener must redraw.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Spatial
{
    public class SpatialPlotInvalidatedEventArgs : EventArgs
    {
        public SpatialPlotInvalidatedEventArgs(params PlotKey[] invalidatedPlots)
        {
            // Copies the array into a new list; a null array gives an empty list.
            InvalidatedPlots = invalidatedPlots != null
                                   ? new List<PlotKey>(invalidatedPlots)
                                   : new List<PlotKey>();
        }

        public IList<PlotKey> InvalidatedPlots { get; private set; }
    }
}
