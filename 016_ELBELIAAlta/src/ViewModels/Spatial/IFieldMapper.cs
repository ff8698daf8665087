/*
 * Contract for a disposable field map: it holds zoom, scroll offsets, the visible plot range and
 * the selected plot, and draws the map into a WPF DrawingContext from a spatial provider. It
 * raises events when the selection or zoom changes or a redraw is needed.
 */
#nullable enable
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;

using System;
using System.Windows;
using System.Windows.Media;

namespace ELBELIA.Alta.ViewModels.Spatial;

public interface IFieldMapper : IDisposable
{
    double CurrentZoom { get; set; }

    bool DrawWireFrame { get; set; }

    int FullHeight { get; }

    int FullWidth { get; }

    PlotPosition MaximumPlotVisible { get; }

    PlotPosition MinimumPlotVisible { get; }

    double MinZoom { get; }

    int ScrollHorizontalOffset { get; set; }

    int ScrollVerticalOffset { get; set; }

    PlotPosition SelectedPlot { get; }

    void CreateGrid(bool setZoom = true);

    void DrawFieldMap(DrawingContext drawingContext, ISpatialProvider spatialProvider);

    /// <summary>
    /// Invalidation works at three scopes: every cache, one plot, or text caches only.
    /// </summary>
    void InvalidateCaches();

    void InvalidatePlot(PlotKey plot);

    void InvalidateTextCaches();

    void PanToSelectedPlot(bool centerOnPlot);

    void PanUp(int pixels);

    event EventHandler<SelectedPlotChangedEventArgs> SelectedPlotChanged;

    void SelectPlot(PlotPosition selectedPlot);

    /// <summary>
    /// This overload resolves a screen point to a plot and returns that plot; the position overload
    /// returns nothing.
    /// </summary>
    PlotPosition SelectPlot(Point selectedPlot);

    void SetViewportDimensions(int gridWidth, int gridHeight);

    event EventHandler<ZoomChangedEventArgs> ZoomChanged;

    event EventHandler RedrawRequested;
}
