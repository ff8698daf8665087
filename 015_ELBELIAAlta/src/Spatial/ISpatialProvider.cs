using System;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// Supplies the style, text, legend and settings of each plot of the spatial view.
    /// </summary>
    public interface ISpatialProvider
    {
        event EventHandler<SpatialMapInvalidatedEventArgs> MapInvalidated;

        event EventHandler<SpatialPlotInvalidatedEventArgs> PlotInvalidated;

        SpatialLegendViewModel Legend { get; }

        SpatialSettingsViewModel Settings { get; }

        Tuple<string, string> GetDisplayPlot(PlotKey plotKey);

        SpatialStyle GetPlotStyle(PlotKey plotKey);

        string GetPlotText(PlotKey plotKey);

        void NotifyMapInvalidated();

        void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots);
    }
}
