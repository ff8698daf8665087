/*
 * Does the pixel work behind the field view. It builds and caches per-plot bitmaps from a style
 * background and a label, paints the visible window into the back buffer either in full or for
 * queued plots only, and shifts the buffer in place after pans. It also draws the selection frame
 * and the wire frame. DrawPlots fixes the order of each render: apply the pending pan shift,
 * repaint everything if the buffer is stale, repaint queued plots, then copy the buffer to the
 * DrawingContext. A missing style or text is requested through the refetch channel, and a
 * default-style background is drawn until BuildPlotVisual fills the caches.
 */
using BitFaster.Caching;
using BitFaster.Caching.Lru;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;

using DorneBex.Core;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Point = System.Windows.Point;

namespace ELBELIA.Alta.ViewModels.Spatial;

public sealed partial class FieldMapper : IFieldMapper
{
    /// <summary>
    /// Holds up to 500 rendered plot bitmaps; the least recently used entries are evicted beyond
    /// that.
    /// </summary>
    private void CreatePlotCache()
    {
        _plotCache = new ConcurrentLru<PlotKey, WriteableBitmap>(500);
    }

    /// <summary>
    /// Backgrounds are keyed by Fill, so plots with the same style and size share one bitmap.
    /// </summary>
    private void CreateStyleBackgroundCache()
    {
        _backgroundCache = new ConcurrentLru<Fill, WriteableBitmap>(100);
    }

    /// <summary>
    /// Renders once per Fill: vertical color stripes, a black outer rectangle, then BorderThickness
    /// inset rings in BorderColor. The factory is static and reads only the key.
    /// </summary>
    private WriteableBitmap GetCachedBackground(Fill fill)
    {
        return _backgroundCache.GetOrAdd(fill, static k =>
        {
            int width = k.Width;
            int height = k.Height;
            WriteableBitmap result = BitmapFactory.New(width, height);

            // Draw vertical stripes across the full width, one per color
            int colorCount = k.Colors.Length;
            // Width is split evenly, and the leftover pixels go one each to the stripes after the
            // first; for example, width 10 with 3 colors gives 3, 4, 3.
            if (colorCount > 1)
            {
                int[] segments = new int[colorCount];
                int baseSeg = width / colorCount;
                int remainder = width - baseSeg * colorCount;
                segments[0] = baseSeg;
                for (int i = 1; i < colorCount; i++)
                {
                    if (remainder > 0)
                    {
                        segments[i] = baseSeg + 1;
                        remainder--;
                    }
                    else
                    {
                        segments[i] = baseSeg;
                    }
                }

                int x = 0;
                for (int i = 0; i < colorCount; i++)
                {
                    int seg = segments[i];
                    result.FillRectangle(x, 0, x + seg, height, k.Colors[i]);
                    x += seg;
                }
            }
            else
            {
                // Colors must hold at least one entry, since Colors[0] is read here.
                result.FillRectangle(0, 0, width, height, k.Colors[0]);
            }

            // Black outer border
            result.DrawRectangle(0, 0, width, height, Colors.Black);

            result = result.Crop(0, 0, width, height);

            // Each ring moves one pixel inward and stops once the rectangle would collapse; for
            // example, thickness 3 on 20x20 draws (1,1,19,19), (2,2,18,18) and (3,3,17,17).
            int l = 1, t = 1, r = width - 1, b = height - 1;
            for (int i = 0; i < k.BorderThickness && l < r && t < b; i++, l++, t++, r--, b--)
            {
                if (l < r && t < b)
                {
                    result.DrawRectangle(l, t, r, b, k.BorderColor);
                }
            }

            return result;
        });
    }

    private void CreateStyleCache()
    {
        _styleCache = new ConcurrentLru<PlotKey, SpatialStyle>(500);
    }

    private void CreateTextCache()
    {
        _textCache = new ConcurrentLru<PlotKey, string>(500);
    }

    /// <summary>
    /// Full repaint of the visible window into buffer. Ranges step up the screen by plotHeight - 1
    /// and rows step right by plotWidth - 1, so neighbours share edge pixels. For example, with
    /// 21x31 plots and the first plot at (20, 400), row 2 sits at x 40 and range 2 at y 370.
    /// </summary>
    [Localizable(false)]
    private void DrawAllPlots(WriteableBitmap buffer, bool forceHideLabels)
    {
        int minRange = _calculator.MinimumPlotVisible.Range;
        int minRow = _calculator.MinimumPlotVisible.Row;
        int maxRange = _calculator.MaximumPlotVisible.Range;
        int maxRow = _calculator.MaximumPlotVisible.Row;

        int plotWidth = _calculator.PlotPixelWidth;
        int plotHeight = _calculator.PlotPixelHeight;

        int plotWidthAdjusted = plotWidth - 1;
        int plotHeightAdjusted = plotHeight - 1;

        bool drawLabel = _calculator.DrawLabel;

        // The wire frame draw path passes true, so labels are left out.
        if (forceHideLabels)
        {
            drawLabel = false;
        }

        // Clear invalidated plots
        _ = ImmutableInterlocked.Update(ref _invalidatedPlots, static l => l.Clear());

        System.Windows.Point baseCoordinate = _calculator.GetTopLeftScreenCoordinateForPlot(BaseLeft, minRange, minRow);

        int startingTopY = (int)baseCoordinate.Y;
        int yCoordinate;
        int xCoordinate;

        for (int range = minRange; range <= maxRange; range++)
        {
            xCoordinate = (int)baseCoordinate.X;

            for (int row = minRow; row <= maxRow; row++)
            {
                Rect plotRectangle = new(xCoordinate, yCoordinate = startingTopY, plotWidth, plotHeight);
                var key = new PlotKey(range, row);
                bool isSelected = SelectedPlot is not null && SelectedPlot.Range == range && SelectedPlot.Row == row;

                DrawPlot(buffer, plotRectangle, key, drawLabel, isSelected);

                xCoordinate += plotWidthAdjusted;
            }

            startingTopY -= plotHeightAdjusted;
        }
    }

    /// <summary>
    /// Scales the buffer to the last accepted viewport size.
    /// </summary>
    private void DrawBackBuffer(DrawingContext drawingContext)
    {
        if (BackBuffer is not null)
        {
            drawingContext.DrawImage(BackBuffer, new Rect(0, 0, _backBufferSize.Width, _backBufferSize.Height));
        }
    }

    private void DrawFieldOutline(DrawingContext drawingContext)
    {
    }

    /// <summary>
    /// Repaints only the queued plots into the existing back buffer, placing each by its offset
    /// from the minimum visible range and row.
    /// </summary>
    [Localizable(false)]
    private void DrawInvalidatedPlots()
    {
        int minRange = _calculator.MinimumPlotVisible.Range;
        int minRow = _calculator.MinimumPlotVisible.Row;

        int plotWidth = _calculator.PlotPixelWidth;
        int plotHeight = _calculator.PlotPixelHeight;

        int plotWidthAdjusted = plotWidth - 1;
        int plotHeightAdjusted = plotHeight - 1;

        bool drawLabel = _calculator.DrawLabel;

        System.Windows.Point baseCoordinate = _calculator.GetTopLeftScreenCoordinateForPlot(BaseLeft, minRange, minRow);

        int startingTopY = (int)baseCoordinate.Y;
        int startingTopX = (int)baseCoordinate.X;

        ImmutableList<PlotKey> invalidated = ImmutableList<PlotKey>.Empty;

        // Takes the queue and clears it in one atomic swap. Update may run the lambda again on
        // contention, and each run overwrites invalidated, so it ends as the list that was
        // actually swapped out.
        _ = ImmutableInterlocked.Update(ref _invalidatedPlots, l =>
        {
            invalidated = l;
            return l.Clear();
        });

        foreach (var plotKey in invalidated)
        {
            // Queued plots that have scrolled out of view are dropped.
            if (IsPlotVisible(plotKey))
            {
                int yCoordinate = startingTopY - ((plotKey.PlotRange - minRange) * plotHeightAdjusted);
                int xCoordinate = startingTopX + ((plotKey.PlotRow - minRow) * plotWidthAdjusted);

                Rect plotRectangle = new(xCoordinate, yCoordinate, plotWidth, plotHeight);
                var key = new PlotKey(plotKey.PlotRange, plotKey.PlotRow);
                bool isSelected = SelectedPlot is not null && SelectedPlot.Range == plotKey.PlotRange && SelectedPlot.Row == plotKey.PlotRow;

                // Labels are hidden while the wire frame is on, matching DrawAllPlots.
                DrawPlot(BackBuffer, plotRectangle, key, drawLabel && !DrawWireFrame, isSelected);
            }
        }
    }

    /// <summary>
    /// Cached per PlotKey: the background is copied in, then the label is blitted on top with the
    /// default blend mode. style and labelText are used only on a cache miss, so the entry must be
    /// removed by BuildPlotVisual, or the cache cleared by InvalidateVisualCaches, before changes
    /// show.
    /// </summary>
    private WriteableBitmap GetPlotBitmap(PlotKey plotKey, SpatialStyle style, string labelText)
    {
        return _plotCache.GetOrAdd(plotKey, (key) =>
        {
            int width = _calculator.PlotPixelWidth;
            int height = _calculator.PlotPixelHeight;
            WriteableBitmap plot = BitmapFactory.New(width, height);

            var background = GetCachedBackground(Fill.FromStyle(style, width, height));
            var adjusted = new Rect(0, 0, width, height);

            plot.Blit(adjusted, background, adjusted, WriteableBitmapExtensions.BlendMode.None);

            WriteableBitmap? label = GetLabelBitmap(adjusted, labelText, style.TextBrush, plot.DpiX, plot.DpiY, plot.Format);

            if (label is not null)
            {
                plot.Blit(adjusted, label, adjusted);
            }

            return plot;
        });
    }

    /// <summary>
    /// Paints one plot into buffer at plotRectangle. A missing style, or missing text when labels
    /// are shown, queues a refetch; until then a cached plot bitmap or a default-style background
    /// is drawn.
    /// </summary>
    private void DrawPlot(WriteableBitmap buffer, Rect plotRectangle, PlotKey plotKey, bool drawLabel, bool selected)
    {
        var plotRect = new Rect(0, 0, _calculator.PlotPixelWidth, _calculator.PlotPixelHeight);

        bool retrieveText = !_styleCache.TryGet(plotKey, out SpatialStyle? style);
        string? plotText = string.Empty;
        if (drawLabel && !_textCache.TryGet(plotKey, out plotText))
        {
            retrieveText = true;
        }

        _ = _plotCache.TryGet(plotKey, out WriteableBitmap? bitmap);

        if (retrieveText)
        {
            // After this, bitmap is non-null whenever style was not cached, so the branches below
            // that read style do so only when it was cached.
            bitmap ??= GetCachedBackground(Fill.FromStyle(SpatialStyle.Default, _calculator.PlotPixelWidth, _calculator.PlotPixelHeight));

            _ = _plotVisualGenerator.TryWrite(plotKey);
        }

        // The base image is cloned so the selection frame is not baked into a cached bitmap. The
        // frame is blended onto the clone, which is then copied into the buffer.
        if (selected)
        {
            // Prepare a selected plot and draw to the designated position.
            WriteableBitmap nonSelectedPlot = bitmap?.Clone() ?? (drawLabel ? GetPlotBitmap(plotKey, style, plotText).Clone() : GetCachedBackground(Fill.FromStyle(style, _calculator.PlotPixelWidth, _calculator.PlotPixelHeight)).Clone());
            WriteableBitmap selectedPlotBuffer = GetSelectedPlotBuffer();

            nonSelectedPlot.Blit(plotRect, selectedPlotBuffer, plotRect);
            buffer.Blit(plotRectangle, nonSelectedPlot, plotRect, WriteableBitmapExtensions.BlendMode.None);
        }
        else
        {
            // make sure the plot is displayed for a non selected item
            if (bitmap is not null || drawLabel)
            {
                // Building the plot bitmap here also caches it for later draws.
                bitmap ??= GetPlotBitmap(plotKey, style, plotText);

                buffer.Blit(plotRectangle, bitmap, plotRect, WriteableBitmapExtensions.BlendMode.None);
            }
            else
            {
                // With no label and no cached bitmap, the shared background is drawn directly and
                // no plot cache entry is added.
                var plot = GetCachedBackground(Fill.FromStyle(style, _calculator.PlotPixelWidth, _calculator.PlotPixelHeight));
                buffer.Blit(plotRectangle, plot, plotRect, WriteableBitmapExtensions.BlendMode.None);
            }
        }
    }

    /// <summary>
    /// The pending pan shift must use the buffer contents before any full repaint. Queued plots,
    /// including those exposed by the shift, are painted after it.
    /// </summary>
    private void DrawPlots(DrawingContext drawingContext)
    {
        if (_bufferDxPan != 0 || _bufferDyPan != 0)
        {
            PanBuffer();
        }

        if (BackBuffer is null)
        {
            if (_backBufferSize.Width <= 0 || _backBufferSize.Height <= 0)
            {
                return;
            }

            // A new bitmap is allocated only when none exists or the viewport size changed.
            // Otherwise the stale bitmap, already cleared when it was marked empty, is reused.
            if (_backBuffer is null || Math.Abs(_backBufferSize.Width - _backBuffer.Width) > double.Epsilon || Math.Abs(_backBufferSize.Height - _backBuffer.Height) > double.Epsilon)
            {
                BackBuffer = BitmapFactory.New((int)_backBufferSize.Width, (int)_backBufferSize.Height);
            }
            else
            {
                if (!_backBufferEmpty)
                {
                    BackBuffer.Clear();
                }

                // Unhides the reused bitmap so BackBuffer returns it again.
                _backBufferEmpty = false;
            }

            DrawAllPlots(BackBuffer, DrawWireFrame);
        }

        if (_invalidatedPlots.Count > 0)
        {
            DrawInvalidatedPlots();
        }

        if (AtExtent is true || !_calculator.DrawPlot)
        {
            DrawFieldOutline(drawingContext);
        }

        DrawBackBuffer(drawingContext);
    }

    /// <summary>
    /// Draws grid lines for the visible window into a viewport-sized buffer, with the selection
    /// frame underneath. Lines are clipped to the field's edges wherever those edges are on screen.
    /// </summary>
    private void DrawWireFrameMap(DrawingContext context)
    {
        if (ViewportHeight == 0 || ViewportWidth == 0)
        {
            return;
        }

        int minRange = _calculator.MinimumPlotVisible.Range;
        int minRow = _calculator.MinimumPlotVisible.Row;
        int maxRange = _calculator.MaximumPlotVisible.Range;
        int maxRow = _calculator.MaximumPlotVisible.Row;

        int plotWidth = _calculator.PlotPixelWidth;
        int plotHeight = _calculator.PlotPixelHeight;

        int plotWidthAdjusted = plotWidth - 1;
        int plotHeightAdjusted = plotHeight - 1;

        System.Windows.Point baseCoordinate = _calculator.GetTopLeftScreenCoordinateForPlot(BaseLeft, minRange, minRow);

        int startingTopY = (int)baseCoordinate.Y;
        int startingTopX = (int)baseCoordinate.X;
        int yMoving = startingTopY;

        _wireFrameBackBuffer ??= BitmapFactory.New(ViewportWidth, ViewportHeight);
        _wireFrameBackBuffer.Clear();

        DrawWireFrameSelectedPlot(_wireFrameBackBuffer);

        // bottomY is the bottom edge of the lowest visible range and topY the top of the highest,
        // floored at 0; for example, startingTopY 400, 31-pixel plots and five more ranges give a
        // bottomY of 430 and a topY of 250.
        int bottomY = startingTopY + plotHeightAdjusted;
        int topY = startingTopY - ((maxRange - minRange) * plotHeightAdjusted);

        if (topY < 0)
        {
            topY = 0;
        }

        int maxViewportHeight = ViewportHeight;
        if (minRange is 1 && bottomY < ViewportHeight)
        {
            maxViewportHeight = bottomY; // stop lines at the bottom edge of the field
        }

        int leftX = 0;
        if (minRow is 1 && startingTopX > 0)
        {
            leftX = startingTopX; // start lines at the left edge of the field
        }

        // One past the last visible row's right edge, capped at the viewport width.
        int rightX = startingTopX + ((maxRow - minRow + 1) * plotWidthAdjusted);
        if (rightX > ViewportWidth)
        {
            rightX = ViewportWidth;
        }

        // Each pass draws the left edge of every visible row and the top edge of the range.
        for (int range = minRange; range <= maxRange; range++)
        {
            int xMoving = startingTopX;
            for (int row = minRow; row <= maxRow; row++)
            {
                _wireFrameBackBuffer.DrawLine(xMoving, topY, xMoving, maxViewportHeight, Colors.Black);
                _wireFrameBackBuffer.DrawLine(leftX, yMoving, rightX, yMoving, Colors.Black);
                xMoving += plotWidthAdjusted;
            }

            yMoving -= plotHeightAdjusted;
        }

        if (bottomY <= ViewportHeight)
        {
            _wireFrameBackBuffer.DrawLine(leftX, bottomY, rightX, bottomY, Colors.Black);
        }

        // The closing right edge is drawn only when the field's last row is visible and that edge
        // fits in the viewport.
        if (maxRow == _sizeOfMap.RowsWide)
        {
            int rightMostX = startingTopX + ((maxRow - minRow) * plotWidthAdjusted) + plotWidthAdjusted;
            if (rightMostX <= ViewportWidth)
            {
                _wireFrameBackBuffer.DrawLine(rightMostX, topY, rightMostX, maxViewportHeight, Colors.Black);
            }
        }

        context.DrawImage(_wireFrameBackBuffer, new Rect(0, 0, ViewportWidth, ViewportHeight));
    }

    /// <summary>
    /// Copies the cached selection frame to the selected plot's position, computed from its offset
    /// to the minimum visible range and row.
    /// </summary>
    private void DrawWireFrameSelectedPlot(WriteableBitmap buffer)
    {
        if (SelectedPlot is null)
        {
            return;
        }

        int minRange = _calculator.MinimumPlotVisible.Range;
        int minRow = _calculator.MinimumPlotVisible.Row;

        int plotWidth = _calculator.PlotPixelWidth;
        int plotHeight = _calculator.PlotPixelHeight;

        int plotWidthAdjusted = plotWidth - 1;
        int plotHeightAdjusted = plotHeight - 1;

        int range = SelectedPlot.Range;
        int row = SelectedPlot.Row;

        System.Windows.Point baseCoordinate = _calculator.GetTopLeftScreenCoordinateForPlot(BaseLeft, minRange, minRow);

        int startingTopY = (int)baseCoordinate.Y;
        int startingTopX = (int)baseCoordinate.X;
        var yCoordinate = startingTopY - ((range - minRange) * plotHeightAdjusted);
        var xCoordinate = startingTopX + ((row - minRow) * plotWidthAdjusted);

        Rect plotRectangle = new(xCoordinate, yCoordinate, plotWidth, plotHeight);

        WriteableBitmap selectedPlotBuffer = GetSelectedPlotBuffer();
        var selectedPlotRect = new Rect(0, 0, _calculator.PlotPixelWidth, _calculator.PlotPixelHeight);

        buffer.Blit(plotRectangle, selectedPlotBuffer, selectedPlotRect, WriteableBitmapExtensions.BlendMode.None);
    }

    /// <summary>
    /// Clamps each axis of a candidate BaseLeft into the limits from CalculateZoomAndPanBoundaries;
    /// for example, an X of 50 with a maximum of 20 becomes 20, while an in-range Y is kept.
    /// </summary>
    private Point GetAdjustedBaseLocation(Point screenLocation)
    {
        bool xOutSide = false, yOutSide = false;
        int x = 0, y = 0;

        if (screenLocation.X > _maxLeftBaseX)
        {
            x = _maxLeftBaseX;
            xOutSide = true;
        }

        if (screenLocation.X < _minLeftBaseX)
        {
            x = _minLeftBaseX;
            xOutSide = true;
        }

        if (screenLocation.Y > _maxLeftBaseY)
        {
            y = _maxLeftBaseY;
            yOutSide = true;
        }

        if (screenLocation.Y < _minLeftBaseY)
        {
            y = _minLeftBaseY;
            yOutSide = true;
        }

        // return min or max
        if (xOutSide && yOutSide)
        {
            return new Point(x, y);
        }

        if (xOutSide)
        {
            screenLocation.X = x;
            return screenLocation;
        }

        if (yOutSide)
        {
            screenLocation.Y = y;
            return screenLocation;
        }

        return new Point(screenLocation.X, screenLocation.Y);
    }

    /// <summary>
    /// Renders the label centered in a bitmap the size of plotRectangle. Blank labels return null,
    /// so no label is blitted.
    /// </summary>
    private WriteableBitmap? GetLabelBitmap(Rect plotRectangle, string label, Brush textBrush, double dpiX, double dpiY, PixelFormat pixelFormat)
    {
        if (string.IsNullOrWhiteSpace(label))
        {
            return null;
        }

        var location = new Point(plotRectangle.Left, plotRectangle.Top);
        // Grows with the square of the zoom as zoom²/3.75 + 8, truncated; for example, zoom 5
        // gives 6.67 + 8, so size 14.
        int fontSize = (int)((_zoom.CurrentZoom / 1.25 * _zoom.CurrentZoom / 2 / 1.50) + 8);
        // pixelsPerDip follows the bitmap's horizontal DPI, and the text is trimmed with an
        // ellipsis to the plot size.
        var ft = new FormattedText(label, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), fontSize, textBrush, null, TextFormattingMode.Display, dpiX / 96)
        {
            Trimming = TextTrimming.CharacterEllipsis,
            MaxTextHeight = (int)plotRectangle.Height,
            MaxTextWidth = (int)plotRectangle.Width
        };

        if (BoldText)
        {
            ft.SetFontWeight(System.Windows.FontWeights.Bold);
        }

        var heightVariance = ft.Height / 2;
        var centerHeight = (int)plotRectangle.Top + (int)(plotRectangle.Height / 2);
        var adjustedHeight = centerHeight - (int)heightVariance;

        location.Y = adjustedHeight;

        // Horizontal centering is used only when it would not start left of the plot; wider text
        // stays at the left edge.
        var widthVariance = ft.Width / 2;
        var centerWidth = (int)plotRectangle.Left + (int)(plotRectangle.Width / 2);
        var adjustedWidth = centerWidth - widthVariance;

        if (adjustedWidth >= plotRectangle.Left)
        {
            location.X = adjustedWidth;
        }

        var dwgVisual = new DrawingVisual();
        TextOptions.SetTextRenderingMode(dwgVisual, TextRenderingMode.ClearType);

        using (DrawingContext dwgContext = dwgVisual.RenderOpen())
        {
            dwgContext.DrawText(ft, location);
            dwgContext.Close();
        }

        // The visual is rasterized at plot size with the caller's DPI and pixel format, then
        // wrapped as a WriteableBitmap for blitting.
        var textBitmap = new RenderTargetBitmap((int)plotRectangle.Width, (int)plotRectangle.Height, dpiX, dpiY, pixelFormat);

        textBitmap.Render(dwgVisual);

        return new WriteableBitmap(textBitmap);
    }

    /// <summary>
    /// Lazily builds the selection frame under the pan lock: eight dark green rings inset from 1
    /// pixel, then two white rings at insets 6 and 7 drawn over them. For example, a 40x30 plot
    /// gets green rings from (1,1,39,29) to (8,8,32,22). InvalidateVisualCaches resets it when the
    /// plot size may change.
    /// </summary>
    private WriteableBitmap GetSelectedPlotBuffer()
    {
        lock (_currentPositionPadlock)
        {
            if (_selectedPlotBuffer is null)
            {
                _selectedPlotBuffer = BitmapFactory.New(_calculator.PlotPixelWidth, _calculator.PlotPixelHeight);
                _selectedPlotBuffer.Lock();

                int left = 1, top = 1, right = _calculator.PlotPixelWidth - 1, bottom = _calculator.PlotPixelHeight - 1;
                for (int i = 0; i < 8; i++)
                {
                    if (left < right && top < bottom)
                    {
                        _selectedPlotBuffer.DrawRectangle(left, top, right, bottom, Colors.DarkGreen);
                    }

                    left++;
                    top++;
                    right--;
                    bottom--;
                }

                left = 6;
                top = 6;
                right = _calculator.PlotPixelWidth - 6;
                bottom = _calculator.PlotPixelHeight - 6;

                for (int i = 0; i < 2; i++)
                {
                    if (left < right && top < bottom)
                    {
                        _selectedPlotBuffer.DrawRectangle(left, top, right, bottom, Colors.White);
                    }

                    left++;
                    top++;
                    right--;
                    bottom--;
                }

                _selectedPlotBuffer.Unlock();

                _selectedPlotBuffer = _selectedPlotBuffer.Crop(0, 0, _calculator.PlotPixelWidth, _calculator.PlotPixelHeight);
            }

            return _selectedPlotBuffer;
        }
    }

    /// <summary>
    /// Updates plot pixel sizes first, then the visible window that depends on them, then
    /// re-centres on any selection, notifies listeners, and finally discards the bitmaps sized for
    /// the old zoom.
    /// </summary>
    private void HandleZoomChanged(object? sender, ZoomChangedEventArgs e)
    {
        _calculator.UpdatePlotPixelWidthByZoom(_zoom.XAxisZoom, _plotWidth, _sizeOfMap.RowsWide);
        _calculator.UpdatePlotPixelHeightByZoom(_zoom.YAxisZoom, _plotDepth, _sizeOfMap.RangesDeep);
        _calculator.UpdateMinimumPlotVisible(BaseLeft, ViewportHeight);
        _calculator.UpdateMaximumPlotVisible(BaseLeft, ViewportWidth, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);

        PanToSelectedPlot(true);

        ZoomChanged?.Invoke(this, e);

        InvalidateVisualCaches();
    }

    /// <summary>
    /// Plot bitmaps and the selection frame depend on the plot pixel size, and the back buffer on
    /// everything drawn, so all three are dropped together.
    /// </summary>
    private void InvalidateVisualCaches()
    {
        _plotCache.Clear();
        _selectedPlotBuffer = null;

        BackBuffer = null;
    }

    /// <summary>
    /// Unlike the public overload, this assumes the visible bounds are already set.
    /// </summary>
    private bool IsPlotVisible(PlotKey plot)
    {
        if (plot.PlotRange > _calculator.MaximumPlotVisible.Range || plot.PlotRange < _calculator.MinimumPlotVisible.Range)
        {
            return false;
        }
        if (plot.PlotRow > _calculator.MaximumPlotVisible.Row || plot.PlotRow < _calculator.MinimumPlotVisible.Row)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Applies the pan gathered since the last draw by moving pixels already in the back buffer and
    /// queueing only the plots in the newly exposed strips. When there is no buffer, or the shift
    /// exceeds its size, it falls back to a full repaint.
    /// </summary>
    private void PanBuffer()
    {
        if (BackBuffer is null)
        {
            _bufferDxPan = 0;
            _bufferDyPan = 0;
            return;
        }

        if (Math.Abs(_bufferDxPan) > BackBuffer.PixelWidth || Math.Abs(_bufferDyPan) > BackBuffer.PixelHeight)
        {
            _bufferDxPan = 0;
            _bufferDyPan = 0;
            BackBuffer = null;
        }
        else
        {
            int left = 0;
            int top = 0;
            int right = BackBuffer.PixelWidth;
            int bottom = BackBuffer.PixelHeight;

            int targetLeft = 0, targetTop = 0, targetRight = BackBuffer.PixelWidth, targetBottom = BackBuffer.PixelHeight;

            List<int> yRowsToRedraw = [];
            List<int> xRowsToRedraw = [];

            // Strip width in plots, plus one for a partly covered plot; for example, a 50-pixel
            // shift with 21-pixel plots covers ceil(2.38) + 1 = 4 rows.
            int xRows = _bufferDxPan == 0 ? 0 : (int)Math.Ceiling((double)Math.Abs(_bufferDxPan) / _calculator.PlotPixelWidth) + 1;
            int yRows = _bufferDyPan == 0 ? 0 : (int)Math.Ceiling((double)Math.Abs(_bufferDyPan) / _calculator.PlotPixelHeight) + 1;

            int maxRangesDeep = _sizeOfMap.RangesDeep;
            int maxRowsWide = _sizeOfMap.RowsWide;

            // Content moved right, exposing the left side. Rows are counted down from
            // MinimumPlotVisible.Row - 1 + xRows, which the pan has already updated; for example,
            // minimum row 5 and 4 rows queue 8, 7, 6, 5.
            if (_bufferDxPan > 0)
            {
                right -= _bufferDxPan;
                targetLeft = _bufferDxPan;

                int row = _calculator.MinimumPlotVisible.Row - 1 + xRows;
                if (row > maxRowsWide)
                {
                    row = maxRowsWide;
                }

                for (int i = row; xRowsToRedraw.Count < xRows && i > 0; i--)
                {
                    xRowsToRedraw.Add(i);
                }
            }
            else if (_bufferDxPan < 0)
            {
                // Content moved left, exposing the right side: rows are counted up from near
                // MaximumPlotVisible.Row, clamped to the field.
                left = -_bufferDxPan;
                targetRight += _bufferDxPan;

                int row = _calculator.MaximumPlotVisible.Row + 1 - xRows;
                if (row < 1)
                {
                    row = 1;
                }

                for (int i = row; xRowsToRedraw.Count < xRows && i <= maxRowsWide; i++)
                {
                    xRowsToRedraw.Add(i);
                }
            }

            // Content moved down, exposing the top, where the higher ranges are drawn.
            if (_bufferDyPan > 0)
            {
                bottom -= _bufferDyPan;
                targetTop = _bufferDyPan;

                int range = _calculator.MaximumPlotVisible.Range + 1 - yRows;
                if (range < 1)
                {
                    range = 1;
                }

                for (int i = range; yRowsToRedraw.Count < yRows && i <= maxRangesDeep; i++)
                {
                    yRowsToRedraw.Add(i);
                }
            }
            else if (_bufferDyPan < 0)
            {
                // Content moved up, exposing the bottom and its lower ranges.
                top = -_bufferDyPan;
                targetBottom += _bufferDyPan;

                int range = _calculator.MinimumPlotVisible.Range - 1 + yRows;
                if (range > maxRangesDeep)
                {
                    range = maxRangesDeep;
                }

                for (int i = range; yRowsToRedraw.Count < yRows && i > 0; i--)
                {
                    yRowsToRedraw.Add(i);
                }
            }

            // The source is the part that stays on screen, and the target is the same size shifted
            // by the pan; for example, a 30-pixel right pan on an 800-wide buffer copies x 0–770
            // to 30–800.
            var copyRect = new Rect(left, top, right - left, bottom - top);
            var targetRect = new Rect(targetLeft, targetTop, targetRight - targetLeft, targetBottom - targetTop);

            if (xRowsToRedraw.Count > 0) // add in plots that are invalidated
            {
                for (int range = _calculator.MinimumPlotVisible.Range; range <= _calculator.MaximumPlotVisible.Range; range++)
                {
                    foreach (int row in xRowsToRedraw)
                    {
                        AddInvalidatedPlot(new PlotKey(range, row));
                    }
                }
            }

            if (yRowsToRedraw.Count > 0) // add in plots that are invalidated
            {
                for (int row = _calculator.MinimumPlotVisible.Row; row <= _calculator.MaximumPlotVisible.Row; row++)
                {
                    foreach (int range in yRowsToRedraw)
                    {
                        AddInvalidatedPlot(new PlotKey(range, row));
                    }
                }
            }

            BackBuffer.Lock();

            double rectSize = copyRect.Width * copyRect.Height;
            if (rectSize > 0)
            {
                // The surviving area is cropped into a separate bitmap before clearing, because
                // the source and target overlap.
                var bitmap = BackBuffer.Crop(copyRect);

                BackBuffer.Clear();

                BackBuffer.Blit(targetRect, bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height), WriteableBitmapExtensions.BlendMode.None);
            }

            BackBuffer.Unlock();
        }

        _bufferDxPan = 0;
        _bufferDyPan = 0;
    }

    /// <summary>
    /// Every pan ends here. Limits are refreshed first in case the viewport or zoom changed, and
    /// the clamped move is added to the pending buffer shift. An unchanged position returns without
    /// asking for a redraw.
    /// </summary>
    private void PanLeftBasePoint(Point newBasePoint)
    {
        CalculateZoomAndPanBoundaries();

        newBasePoint = GetAdjustedBaseLocation(newBasePoint);

        int x = (int)(newBasePoint.X - BaseLeft.X);
        int y = (int)(newBasePoint.Y - BaseLeft.Y);

        _bufferDxPan += x;
        _bufferDyPan += y;

        if (BaseLeft == newBasePoint)
        {
            return;
        }

        BaseLeft = newBasePoint;

        // The visible window is left as it is while the zoom is at full extent.
        if (!AtExtent)
        {
            _calculator.UpdateMinimumPlotVisible(BaseLeft, ViewportHeight);
            _calculator.UpdateMaximumPlotVisible(BaseLeft, ViewportWidth, _sizeOfMap.RangesDeep, _sizeOfMap.RowsWide);
        }

        RaiseRedrawRequested();
    }

    /// <summary>
    /// Moves BaseLeft by the vector from newCenter to the viewport center; for example, center
    /// (400, 300) and target (450, 280) shift X by -50 and Y by 20.
    /// </summary>
    private void PanMapToNewCenter(Point newCenter)
    {
        int x = (int)(MapCenter.X - newCenter.X);
        int y = (int)(MapCenter.Y - newCenter.Y);

        PanLeftBasePoint(new Point(BaseLeft.X + x, BaseLeft.Y + y));
    }
}
