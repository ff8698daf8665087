using System;
using System.Threading.Tasks;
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

        ISpatialLegendViewModel Legend { get; }

        ISpatialSettingsViewModel Settings { get; }

        Tuple<string, string> GetDisplayPlot(PlotKey plotKey);

        ValueTask<SpatialStyle> GetPlotStyle(PlotKey plotKey);

        ValueTask<string> GetPlotText(PlotKey plotKey);

        void NotifyMapInvalidated();

        void NotifyPlotsInvalidated(params PlotKey[] invalidatedPlots);

        /// <summary>The program's form: a provider loads what it shows before its first use.</summary>
        Task Load() => Task.CompletedTask;

        /// <summary>The spatial screen's form: lets the provider go (a disposable provider is disposed).</summary>
        void Cleanup() => (this as IDisposable)?.Dispose();
    }
}
