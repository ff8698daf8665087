/*
 * Keeps a scrollable, zoomable pixel view of a field of plots, with ranges stacked up the screen
 * and rows running across it, drawn into a reused WriteableBitmap back buffer and then onto a WPF
 * DrawingContext. Callers size the viewport with SetViewportDimensions and then call DrawFieldMap
 * for each render. Pans, zooms and selection changes only move BaseLeft, mark the back buffer
 * stale or queue plot keys, and raise RedrawRequested so the next draw applies them. Plot text and
 * style come from an ISpatialProvider through a DataChannel whose handler, BuildPlotVisual,
 * refills the LRU caches and queues the plot for an incremental repaint.
 */
using BitFaster.Caching;
using BitFaster.Caching.Lru;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;

using DorneBex.Core;

using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Point = System.Windows.Point;

namespace ELBELIA.Alta.ViewModels.Spatial;

public sealed partial class FieldMapper : IFieldMapper, IDisposable
{
    /// <summary>
    /// Pixel margins around the field inside the scrollable area; FullWidth and FullHeight add them
    /// in, and CalculateZoomAndPanBoundaries uses them to limit BaseLeft.
    /// </summary>
    private const int BottomBuffer = 40;
    private const int LeftBuffer = 20;
    private const int RightBuffer = 75;
    private const int TopBuffer = 75;

    /// <summary>
    /// Read once when the type initializes, so later changes to these settings are not picked up by
    /// this process.
    /// </summary>
    private static readonly bool BoldText = Properties.Settings.Default.Spatial_BoldText;
    private static readonly bool UseStroke = Properties.Settings.Default.Spatial_UseTextStroke;
    private static readonly Pen WireFramePen = new Pen(Brushes.Black, 1);

    /// <summary>
    /// Turns zoom and BaseLeft into plot pixel sizes, screen coordinates and the visible range/row
    /// window that every draw and hit-test relies on.
    /// </summary>
    public readonly FieldMapperCalculator _calculator;
    /// <summary>
    /// Serializes the pan methods and the lazy build of the selection frame bitmap.
    /// </summary>
    private readonly object _currentPositionPadlock;
    private readonly double _fieldDepth;
    private readonly double _fieldWidth;
    private readonly double _plotDepth;
    /// <summary>
    /// Queue of plot keys whose text and style must be fetched again; each key is handed to
    /// BuildPlotVisual.
    /// </summary>
    private readonly DataChannel<PlotKey> _plotVisualGenerator;
    private readonly double _plotWidth;
    private readonly MapSize _sizeOfMap;
    private readonly Zoom _zoom;
    /// <summary>
    /// _backBuffer keeps the bitmap object even while stale; _backBufferEmpty marks it stale so
    /// BackBuffer returns null and DrawPlots repaints it without reallocating when the size still
    /// matches.
    /// </summary>
    private WriteableBitmap? _backBuffer;
    private bool _backBufferEmpty;
    /// <summary>
    /// Last viewport size accepted by SetViewportDimensions; it stays Size.Empty until the first
    /// call, which lets that call place BaseLeft at its starting corner.
    /// </summary>
    private System.Windows.Size _backBufferSize;
    private ConcurrentLru<Fill, WriteableBitmap> _backgroundCache;
    /// <summary>
    /// Screen anchor that the calculator turns into plot coordinates; raising its Y shifts the
    /// drawn plots down, as the copy in PanBuffer shows.
    /// </summary>
    private Point _baseLeft;
    /// <summary>
    /// Pixel shift of BaseLeft gathered since the last draw; PanBuffer moves the back buffer by
    /// this amount and then resets it to zero.
    /// </summary>
    private int _bufferDxPan;
    private int _bufferDyPan;
    private bool _drawWireFrame;
    /// <summary>
    /// Allowed span for BaseLeft, recomputed by CalculateZoomAndPanBoundaries and applied by
    /// GetAdjustedBaseLocation.
    /// </summary>
    private int _maxLeftBaseX;
    private int _maxLeftBaseY;
    private int _minLeftBaseX;
    private int _minLeftBaseY;
    private ConcurrentLru<PlotKey, WriteableBitmap> _plotCache;
    private PlotPosition? _selectedPlot;
    /// <summary>
    /// Lazily built selection frame overlay, dropped whenever the plot pixel size can change.
    /// </summary>
    private WriteableBitmap? _selectedPlotBuffer;
    private ISpatialProvider? _spatialProvider;
    private ConcurrentLru<PlotKey, SpatialStyle> _styleCache;
    private ConcurrentLru<PlotKey, string> _textCache;
    private WriteableBitmap? _wireFrameBackBuffer;
    /// <summary>
    /// Plots to repaint into the existing back buffer on the next draw; it is replaced atomically
    /// through ImmutableInterlocked because both BuildPlotVisual and the draw path modify it.
    /// </summary>
    private ImmutableList<PlotKey> _invalidatedPlots = ImmutableList<PlotKey>.Empty;

    public FieldMapper(int resolutionMultiplier, MapSize sizeOfMap, double plotWidth, double plotDepth)
    {
        _sizeOfMap = sizeOfMap;
        _plotWidth = plotWidth;
        _plotDepth = plotDepth;

        // Neighbouring plots share a one-pixel edge, so each plot adds plotWidth - 1 pixels; for
        // example, 10 rows of width 21 give 200.
        _fieldWidth = _sizeOfMap.RowsWide * (plotWidth - 1);
        _fieldDepth = _sizeOfMap.RangesDeep * (plotDepth - 1);

        _currentPositionPadlock = new object();

        // Negative multipliers fall back to 1; zero passes through unchanged.
        if (resolutionMultiplier < 0)
        {
            resolutionMultiplier = 1;
        }

        _calculator = new FieldMapperCalculator(resolutionMultiplier);

        _zoom = new Zoom();

        // Every zoom change recomputes plot pixel sizes and the visible window in
        // HandleZoomChanged.
        _zoom.ZoomChanged += HandleZoomChanged;

        // The caches are created before the channel whose handler fills them.
        CreateStyleBackgroundCache();
        CreatePlotCache();
        CreateStyleCache();
        CreateTextCache();

        _backBufferSize = System.Windows.Size.Empty;

        _plotVisualGenerator = DataChannel.CreateUnbounded<PlotKey>(BuildPlotVisual);
    }

    /// <summary>
    /// Null-safe read of the zoom's extent flag, which SelectPlot and PanLeftBasePoint consult.
    /// </summary>
    public bool AtExtent => _zoom is not null && _zoom.AtExtent;

    public bool AtMaximumZoom => Math.Abs(_zoom.CurrentZoom - _zoom.MaximumZoom) < double.Epsilon;

    public bool AutoZoom { get; private set; }

    public bool HasSelection => SelectedPlot is not null;

    public Point MapCenter { get; private set; }

    public double MaxZoom => _zoom.MaximumZoom;

    public int ViewportHeight { get; private set; }

    public int ViewportWidth { get; private set; }

    /// <summary>
    /// Assigning null marks the buffer stale and clears its pixels once, but keeps the bitmap for
    /// reuse. The getter hides the bitmap until a non-null assignment or DrawPlots resets the flag,
    /// and a second null assignment skips the Clear.
    /// </summary>
    [Localizable(false)]
    private WriteableBitmap? BackBuffer
    {
        get
        {
            if (_backBufferEmpty)
            {
                return null;
            }

            return _backBuffer;
        }

        set
        {
            if (value is null)
            {
                if (_backBuffer is not null && !_backBufferEmpty)
                {
                    _backBuffer.Clear();
                }

                _backBufferEmpty = true;
            }
            else
            {
                _backBufferEmpty = false;
                _backBuffer = value;
            }
        }
    }

    private Point BaseLeft
    {
        get { return _baseLeft; }
        set { _baseLeft = value; }
    }

    private ISpatialProvider? SpatialProvider
    {
        get { return _spatialProvider; }
        set
        {
            _spatialProvider = value;
        }
    }

    /// <summary>
    /// Changing the zoom discards the back buffer and refits the pan limits, since the field's
    /// pixel size depends on the zoom.
    /// </summary>
    public double CurrentZoom
    {
        get { return _zoom.CurrentZoom; }
        set
        {
            _zoom.CurrentZoom = value;
            BackBuffer = null;
            CalculateZoomAndPanBoundaries();
        }
    }

    public bool DrawWireFrame
    {
        get => _drawWireFrame;
        set
        {
            bool wasWireFrame = _drawWireFrame;

            _drawWireFrame = value;

            // While the wire frame is on, the back buffer is drawn without labels, so turning it
            // off with labels enabled forces a full repaint to bring them back.
            if (_drawWireFrame != wasWireFrame && !_drawWireFrame && _calculator.DrawLabel)
            {
                BackBuffer = null;
            }
        }
    }

    public double MinZoom => _zoom.MinimumZoom;

    public PlotPosition? SelectedPlot
    {
        get { return _selectedPlot; }
        // The old and the new plot are both queued for rebuild, so the selection frame leaves one
        // and appears on the other; the event carries both values.
        private set
        {
            if (_selectedPlot is not null)
            {
                // remove from view
                InvalidatePlot(new PlotKey(_selectedPlot.Range, _selectedPlot.Row));
            }

            var oldPlot = _selectedPlot;
            _selectedPlot = value;

            if (_selectedPlot is not null)
            {
                // add to the view
                InvalidatePlot(new PlotKey(_selectedPlot.Range, _selectedPlot.Row));
            }

            SelectedPlotChanged?.Invoke(this, new SelectedPlotChangedEventArgs(oldPlot, _selectedPlot));
        }
    }

    public event EventHandler<SelectedPlotChangedEventArgs>? SelectedPlotChanged;

    public event EventHandler<ZoomChangedEventArgs>? ZoomChanged;

    public event EventHandler? RedrawRequested;

    /// <summary>
    /// Field size plus margins; for example, a 500-pixel-wide field gives 20 + 500 + 75 = 595.
    /// </summary>
    public int FullHeight => _calculator.FieldPixelHeight + TopBuffer + BottomBuffer;

    public int FullWidth => _calculator.FieldPixelWidth + LeftBuffer + RightBuffer;

    public int ScrollVerticalOffset
    {
        // Distance of BaseLeft.Y from the bottom limit _minLeftBaseY.
        get { return (int)Math.Abs((double)_minLeftBaseY - BaseLeft.Y); }
        // Moves BaseLeft.Y by the difference between the requested offset and the current distance
        // from _maxLeftBaseY, then clamps; for example, a distance of 40 and a value of 100 lower
        // Y by 60.
        set
        {
            double previousY = BaseLeft.Y;
            int currentOffset = (int)Math.Abs(BaseLeft.Y - _maxLeftBaseY);
            int difference = value - currentOffset;
            int newY = (int)BaseLeft.Y - difference;

            var updatedPoint = BaseLeft;
            updatedPoint.Y = newY;

            BaseLeft = GetAdjustedBaseLocation(updatedPoint);

            // The pan delta is the actual movement of BaseLeft after clamping.
            _bufferDyPan += (int)(BaseLeft.Y - previousY);

            // Refreshes the visible window so later draws and hit-tests use the new position.
            if (_calculator is not null)
            {
                _calculator.UpdateMinimumPlotVisible(BaseLeft, ViewportHeight);
                _calculator.UpdateMaximumPlotVisible(BaseLeft, ViewportWidth, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);
            }
        }
    }

    public int ScrollHorizontalOffset
    {
        // The offset grows as BaseLeft.X moves left of its maximum, LeftBuffer; for example, X =
        // -80 reads as 100, and setting 150 moves X to -130.
        get { return (int)Math.Abs((double)LeftBuffer - BaseLeft.X); }
        set
        {
            double maxLeftX = LeftBuffer;
            double previousX = BaseLeft.X;
            int currentOffset = (int)Math.Abs(maxLeftX - BaseLeft.X);
            int difference = value - currentOffset;
            int newX = (int)BaseLeft.X - difference;

            var updatedPoint = BaseLeft;
            updatedPoint.X = newX;

            BaseLeft = GetAdjustedBaseLocation(updatedPoint);

            // Records the clamped movement for PanBuffer.
            _bufferDxPan += (int)(BaseLeft.X - previousX);

            if (_calculator is not null)
            {
                _calculator.UpdateMinimumPlotVisible(BaseLeft, ViewportHeight);
                _calculator.UpdateMaximumPlotVisible(BaseLeft, ViewportWidth, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);
            }
        }
    }

    public PlotPosition MinimumPlotVisible => _calculator.MinimumPlotVisible;

    public PlotPosition MaximumPlotVisible => _calculator.MaximumPlotVisible;

    /// <summary>
    /// Brings the selected plot into view. It centers the plot when asked, or when the plot is too
    /// large for a margin pan; otherwise it shifts BaseLeft just enough to clear the edge margins
    /// plus half a plot. A missing selection or a zero-sized viewport does nothing.
    /// </summary>
    public void PanToSelectedPlot(bool centerOnPlot)
    {
        if (_calculator is null || SelectedPlot is null || ViewportWidth is 0 || ViewportHeight is 0)
        {
            return;
        }

        Point plotCoordinates = _calculator.GetTopLeftScreenCoordinateForPlot(BaseLeft, SelectedPlot.Range, SelectedPlot.Row);

        int plotVerticalEnd = (int)plotCoordinates.Y + _calculator.PlotPixelHeight - 1;
        // Positive when the plot's bottom edge lies below ViewportHeight - BottomBuffer.
        int plotDistanceToBottom = plotVerticalEnd - ViewportHeight + BottomBuffer;

        // no need to pan if the plot is completely on-screen unless it should be centered
        if (!centerOnPlot &&
            SelectedPlot.Range <= _calculator.MaximumPlotVisible.Range - 1 && SelectedPlot.Range >= _calculator.MinimumPlotVisible.Range + 1 &&
            SelectedPlot.Row <= _calculator.MaximumPlotVisible.Row - 1 && SelectedPlot.Row >= _calculator.MinimumPlotVisible.Row + 1 &&
            TopBuffer - plotCoordinates.Y <= 0 && plotDistanceToBottom <= 0)
        {
            // plot is contained completely in the view
            return;
        }

        // Plot center in screen coordinates, used as the target for PanMapToNewCenter.
        Point selectedPlotCenter = new(plotCoordinates.X + _calculator.PlotPixelWidth / 2d, plotCoordinates.Y + _calculator.PlotPixelHeight / 2d);

        if (centerOnPlot)
        {
            PanMapToNewCenter(selectedPlotCenter);
            return;
        }

        if (_calculator.PlotPixelWidth * 2 > ViewportWidth || _calculator.PlotPixelHeight * 2 > ViewportHeight)
        {
            // current zoom level will not allow for both side panning
            PanMapToNewCenter(selectedPlotCenter);
            return;
        }

        int visibleTopPlotEdge = (int)plotCoordinates.Y;
        int visibleLeftPlotEdge = (int)plotCoordinates.X;
        int visibleRightPlotEdge = (int)plotCoordinates.X + _calculator.PlotPixelWidth - 1;

        // Each distance is positive when that edge of the plot reaches into the matching margin.
        int distanceToTop = -visibleTopPlotEdge + TopBuffer;
        int distanceToLeft = -visibleLeftPlotEdge + LeftBuffer;
        int distanceToRight = visibleRightPlotEdge - ViewportWidth + RightBuffer;

        if ((distanceToTop > 0 && plotDistanceToBottom > 0) || (distanceToLeft > 0 && distanceToRight > 0))
        {
            // plot is cut off on opposite sides at once, panning one way cannot show it
            return;
        }

        Point newBasePoint = new(_baseLeft.X, _baseLeft.Y);

        // A half-plot overlap is added to each shift so the plot ends up inside the margin rather
        // than on it; for example, a 30-pixel plot 10 pixels into the top margin raises Y by 10 +
        // 15 = 25.
        int yOverLap = (int)Math.Ceiling((double)_calculator.PlotPixelHeight / 2);
        int xOverLap = (int)Math.Ceiling((double)_calculator.PlotPixelWidth / 2);

        if (distanceToTop > 0)
        {
            newBasePoint.Y = newBasePoint.Y + distanceToTop + yOverLap;
        }

        if (plotDistanceToBottom > 0)
        {
            newBasePoint.Y = newBasePoint.Y - plotDistanceToBottom - yOverLap;
        }

        if (distanceToLeft > 0)
        {
            newBasePoint.X = newBasePoint.X + distanceToLeft + xOverLap;
        }

        if (distanceToRight > 0)
        {
            newBasePoint.X = newBasePoint.X - distanceToRight - xOverLap;
        }

        // The point is clamped to the pan limits there, so the actual shift may be smaller.
        PanLeftBasePoint(newBasePoint);
    }

    /// <summary>
    /// Resets the zoom to 5 when asked, then refits the zoom limits to the viewport. If the zoom
    /// and both limits are unchanged, it returns before raising events or repainting.
    /// </summary>
    public void CreateGrid(bool setZoom = true)
    {
        double zoom = CurrentZoom;

        if (setZoom)
        {
            _zoom.SetZoom(5);
            _calculator.UpdatePlotPixelHeightByZoom(5, _plotDepth, _sizeOfMap.RangesDeep);
            _calculator.UpdatePlotPixelWidthByZoom(5, _plotWidth, _sizeOfMap.RowsWide);
        }

        double minZoom = _calculator.GetMapMinimumZoomValue(_plotDepth, _plotWidth, ViewportWidth, ViewportHeight, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);
        double maxZoom = _calculator.GetMapMaximumZoomValue(_plotDepth, _plotWidth);

        // Keeps MinimumZoom no greater than MaximumZoom, so the zoom range is never inverted.
        if (minZoom > maxZoom)
        {
            minZoom = maxZoom;
        }

        if (Math.Abs(CurrentZoom - zoom) > double.Epsilon || Math.Abs(minZoom - _zoom.MinimumZoom) > double.Epsilon || Math.Abs(maxZoom - _zoom.MaximumZoom) > double.Epsilon)
        {
            _zoom.MinimumZoom = minZoom;
            _zoom.MaximumZoom = maxZoom;

            ZoomChanged?.Invoke(this, new ZoomChangedEventArgs { CurrentZoom = CurrentZoom, MaxZoom = _zoom.MaximumZoom });
        }
        else // do not recalculate if nothing has changed 
        {
            return;
        }

        CalculateZoomAndPanBoundaries();
        BackBuffer = null;

        RaiseRedrawRequested();
    }

    /// <summary>
    /// Render entry point: stores the provider used by BuildPlotVisual, refits the zoom limits for
    /// the current viewport, then draws. A null provider draws nothing.
    /// </summary>
    [Localizable(false)]
    public void DrawFieldMap(DrawingContext drawingContext, ISpatialProvider spatialProvider)
    {
        SpatialProvider = spatialProvider;

        if (SpatialProvider is null)
        {
            return;
        }

        _zoom.MinimumZoom = _calculator.GetMapMinimumZoomValue(_plotDepth, _plotWidth, ViewportWidth, ViewportHeight, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);
        _zoom.MaximumZoom = _calculator.GetMapMaximumZoomValue(_plotDepth, _plotWidth);

        if (_zoom.MinimumZoom > _zoom.MaximumZoom)
        {
            _zoom.MinimumZoom = _zoom.MaximumZoom;
        }

        DrawPlots(drawingContext);
    }

    /// <summary>
    /// Clears labels and every rendered bitmap but keeps styles; InvalidateCaches also drops
    /// styles.
    /// </summary>
    public void InvalidateTextCaches()
    {
        _textCache.Clear();
        InvalidateVisualCaches();
    }

    public void InvalidateCaches()
    {
        InvalidateVisualCaches();
        _styleCache.Clear();
        _textCache.Clear();
    }

    /// <summary>
    /// Only queues a refetch; the plot is repainted after BuildPlotVisual completes, not here.
    /// </summary>
    public void InvalidatePlot(PlotKey plotKey)
    {
        _plotVisualGenerator.TryWrite(plotKey);
    }

    /// <summary>
    /// Raising BaseLeft.Y shifts the content down; the lock serializes concurrent pans.
    /// </summary>
    public void PanUp(int pixels)
    {
        lock (_currentPositionPadlock)
        {
            PanLeftBasePoint(new Point(BaseLeft.X, BaseLeft.Y + pixels));
        }
    }

    /// <summary>
    /// Hit-tests only the visible window and returns null at full extent. Edges are inclusive, so a
    /// tap on a shared border selects the plot found first, meaning the lower range and then the
    /// lower row.
    /// </summary>
    public PlotPosition? SelectPlot(Point tapPoint)
    {
        if (_calculator.MinimumPlotVisible is null || _calculator.MaximumPlotVisible is null || _zoom.AtExtent)
        {
            return null;
        }


        for (int range = _calculator.MinimumPlotVisible.Range; range <= _calculator.MaximumPlotVisible.Range; range++)
        {
            for (int row = _calculator.MinimumPlotVisible.Row; row <= _calculator.MaximumPlotVisible.Row; row++)
            {
                var position = _calculator.GetTopLeftScreenCoordinateForPlot(BaseLeft, range, row);

                if (tapPoint.X >= position.X && tapPoint.X <= position.X + _calculator.PlotPixelWidth &&
                    tapPoint.Y <= position.Y + _calculator.PlotPixelHeight && tapPoint.Y >= position.Y)
                {
                    SelectPlot(new PlotPosition(range, row));

                    return SelectedPlot;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Skips the setter, with its invalidations and event, when position == SelectedPlot.
    /// </summary>
    public void SelectPlot(PlotPosition position)
    {
        if (SelectedPlot == position)
        {
            return;
        }

        SelectedPlot = position;
        RaiseRedrawRequested();
    }

    /// <summary>
    /// Ignores zero sizes and repeats of the last accepted size. On the first sizing it places
    /// BaseLeft at its starting corner; on later ones it keeps the map still relative to the top
    /// edge.
    /// </summary>
    public void SetViewportDimensions(int mapWidth, int mapHeight)
    {
        if (mapWidth is 0 || mapHeight is 0 || (mapWidth == (int)_backBufferSize.Width && mapHeight == (int)_backBufferSize.Height))
        {
            return; // same as it was before or we are minimized
        }

        ViewportWidth = mapWidth;
        ViewportHeight = mapHeight;

        MapCenter = new Point(ViewportWidth / 2, ViewportHeight / 2);

        if (_calculator is not null)
        {
            CalculateZoomAndPanBoundaries();

            if (_backBufferSize == System.Windows.Size.Empty)
            {
                // First sizing puts X at its maximum and Y at its minimum, the starting corner of
                // the pan range.
                BaseLeft = new Point(_maxLeftBaseX, _minLeftBaseY);
            }
            else
            {
                // make the base point change the same as the resize,
                // we want this to appear as the map is fixed in one location
                // resizing the viewport only changes the user's view of the map
                double yOffset = mapHeight - _backBufferSize.Height;

                BaseLeft = new Point(BaseLeft.X, BaseLeft.Y + yOffset);

                // then with boundary calulations make sure we are still within bounds
                BaseLeft = GetAdjustedBaseLocation(BaseLeft);
            }

            _calculator.UpdateMinimumPlotVisible(BaseLeft, ViewportHeight);
            _calculator.UpdateMaximumPlotVisible(BaseLeft, ViewportWidth, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);
        }

        // Stored only after the resize math, which compares against the previous size.
        _backBufferSize = new System.Windows.Size(mapWidth, mapHeight);

        BackBuffer = null;
        // The wire frame buffer is viewport-sized, so it is rebuilt on the next wire frame draw.
        _wireFrameBackBuffer = null;
    }

    /// <summary>
    /// Stops the refetch channel; any exception while disposing is ignored.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _plotVisualGenerator.Dispose();
        }
        catch
        {
        }
    }

    private void RaiseRedrawRequested()
    {
        RedrawRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Channel handler. It awaits text and then style from the provider and stores both. It then
    /// drops the stale plot bitmap so GetPlotBitmap rebuilds it, queues the plot for
    /// DrawInvalidatedPlots and asks for a redraw. Keys that arrive before a provider is set are
    /// dropped.
    /// </summary>
    private async Task BuildPlotVisual(PlotKey plotKey, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested || SpatialProvider is null)
        {
            return;
        }

        _textCache.AddOrUpdate(plotKey, await SpatialProvider.GetPlotText(plotKey));

        _styleCache.AddOrUpdate(plotKey, await SpatialProvider.GetPlotStyle(plotKey));

        _ = _plotCache.TryRemove(plotKey);
        AddInvalidatedPlot(plotKey);

        RaiseRedrawRequested();
    }

    /// <summary>
    /// Null-safe, with bounds inclusive at both ends.
    /// </summary>
    public bool IsPlotVisible(PlotPosition plot)
    {
        if (_calculator == null || plot is null || _calculator.MaximumPlotVisible is null || _calculator.MinimumPlotVisible is null)
        {
            return false;
        }

        if (plot.Range > _calculator.MaximumPlotVisible.Range || plot.Range < _calculator.MinimumPlotVisible.Range)
        {
            return false;
        }

        if (plot.Row > _calculator.MaximumPlotVisible.Row || plot.Row < _calculator.MinimumPlotVisible.Row)
        {
            return false;
        }

        return true;
    }

    public void PanDown(int pixels)
    {
        lock (_currentPositionPadlock)
        {
            PanLeftBasePoint(new Point(BaseLeft.X, BaseLeft.Y - pixels));
        }
    }

    public void PanLeft(int pixels)
    {
        lock (_currentPositionPadlock)
        {
            PanLeftBasePoint(new Point(BaseLeft.X + pixels, BaseLeft.Y));
        }
    }

    public void PanRight(int pixels)
    {
        lock (_currentPositionPadlock)
        {
            PanLeftBasePoint(new Point(BaseLeft.X - pixels, BaseLeft.Y));
        }
    }

    /// <summary>
    /// Re-centres on the selected plot, then discards the bitmaps rendered at the old plot size.
    /// </summary>
    public void ZoomIn(double zoomValue)
    {
        _zoom.ZoomIn(zoomValue);
        AutoZoom = false;
        if (SelectedPlot is not null)
        {
            PanMapToNewCenter(_calculator.GetScreenCoordinateForCenterOfPlot(BaseLeft, SelectedPlot.Range, SelectedPlot.Row));
        }
        InvalidateVisualCaches();
    }

    public void ZoomOut(double zoomValue)
    {
        // Nothing happens, not even clearing AutoZoom, when the zoom reports it could not zoom
        // out.
        if (!_zoom.ZoomOut(zoomValue))
        {
            return;
        }

        AutoZoom = false;
        if (SelectedPlot is not null)
        {
            PanMapToNewCenter(_calculator.GetScreenCoordinateForCenterOfPlot(BaseLeft, SelectedPlot.Range, SelectedPlot.Row));
        }
        InvalidateVisualCaches();
    }

    /// <summary>
    /// Unlike ZoomIn and ZoomOut, this does not re-centre on the selection or clear AutoZoom.
    /// </summary>
    public void ZoomToMax()
    {
        _zoom.ZoomToMax();
        InvalidateVisualCaches();
    }

    /// <summary>
    /// Skipped while the back buffer is stale, because the next DrawPlots repaints every visible
    /// plot anyway. Update retries on contention, so concurrent adds are not lost.
    /// </summary>
    private void AddInvalidatedPlot(PlotKey plotKey)
    {
        // check that we have drawn at least once, or we have no backbuffer to update on these invalidated plots
        if (BackBuffer is null)
        {
            return;
        }

        _ = ImmutableInterlocked.Update(ref _invalidatedPlots, l => l.Add(plotKey));
    }

    /// <summary>
    /// Sets the span BaseLeft may take: X from ViewportWidth - FieldPixelWidth - RightBuffer up to
    /// LeftBuffer, and Y from ViewportHeight - BottomBuffer up to FieldPixelHeight + TopBuffer.
    /// When the whole field fits, the span collapses to one value; for example, a FullWidth of 595
    /// in an 800 viewport pins X at 20.
    /// </summary>
    private void CalculateZoomAndPanBoundaries()
    {
        _maxLeftBaseX = LeftBuffer;
        _minLeftBaseX = ViewportWidth - _calculator.FieldPixelWidth - RightBuffer;

        _maxLeftBaseY = _calculator.FieldPixelHeight + TopBuffer;
        _minLeftBaseY = ViewportHeight - BottomBuffer;

        if (FullWidth < ViewportWidth)
        {
            _minLeftBaseX = _maxLeftBaseX;
        }

        if (FullHeight < ViewportHeight)
        {
            _maxLeftBaseY = _minLeftBaseY;
        }
    }

    /// <summary>
    /// Key for the background bitmap cache, describing a plot background's colors, pixel size and
    /// border.
    /// </summary>
    public struct Fill
    {
        public Color[] Colors;
        public int Height;
        public int Width;
        public Color BorderColor;
        public int BorderThickness;

        public override bool Equals(object? obj)
        {
            Fill tmp;
            if (obj is Fill f)
            {
                tmp = f;
            }
            else
            {
                return false;
            }

            return Equals(tmp);
        }

        /// <summary>
        /// Order-sensitive multiply-by-397-and-xor over the colors and the size fields. Null Colors
        /// hash to 0, which matches Equals treating two null-color fills as equal.
        /// </summary>
        public override int GetHashCode()
        {
            if (Colors is null)
            {
                return 0;
            }

            unchecked
            {
                int hashCode = 0;
                for (int i = 0; i < Colors.Length; i++)
                {
                    Color u = Colors[i];
                    hashCode = (hashCode * 397) ^ u.GetHashCode();
                }
                hashCode = (hashCode * 397) ^ Width;
                hashCode = (hashCode * 397) ^ Height;
                hashCode = (hashCode * 397) ^ BorderThickness;
                hashCode = (hashCode ^ 397) ^ BorderColor.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Compares the color arrays element by element, together with width, height and border
        /// thickness; a null array equals only another null array.
        /// </summary>
        private bool Equals(Fill other)
        {
            if (other.Colors is null && Colors is null)
            {
                return true;
            }

            if (other.Colors is null)
            {
                return false;
            }
            if (Colors is null)
            {
                return false;
            }

            if (other.Colors.Length != Colors.Length)
            {
                return false;
            }

            if (other.BorderThickness != BorderThickness)
            {
                return false;
            }

            for (int i = 0; i < Colors.Length; i++)
            {
                if (other.Colors[i] != Colors[i])
                {
                    return false;
                }
            }
            if (other.Width != Width)
            {
                return false;
            }
            if (other.Height != Height)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the cache key from a style at the given pixel size.
        /// </summary>
        public static Fill FromStyle(SpatialStyle style, int width, int height)
        {
            return new Fill()
            {
                Colors = style.FillColors,
                Height = height,
                Width = width,
                BorderColor = style.BorderBrush,
                BorderThickness = style.BorderThickness
            };
        }
    }
}
