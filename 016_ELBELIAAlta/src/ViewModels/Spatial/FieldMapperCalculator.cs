using System.Windows;
using ELBELIA.Alta.Map;
using Size = System.Windows.Size;

namespace ELBELIA.Alta.ViewModels.Spatial;

/// <summary>
///     Provides FieldMapper's calculation logic.
/// </summary>
public class FieldMapperCalculator
{
    /// <summary>
    /// Zoom limits are chosen so the smaller side of a plot never exceeds this many pixels at
    /// maximum zoom.
    /// </summary>
    private const int MaximumPlotPixelWidthOrHeight = 200;
    /// <summary>
    /// Labels are drawn only when both plot sides reach this many pixels times the resolution
    /// multiplier, e.g. 64 by 64 when the multiplier is 2.
    /// </summary>
    private const int MinimumLabelPixels = 32;
    /// <summary>
    /// At minimum zoom on a field too large for the map, the smaller side of a plot shrinks to this
    /// many pixels.
    /// </summary>
    private const int MinimumPlotPixelWidthOrHeight = 20;
    /// <summary>
    /// Pixels kept clear at each end of the x axis, so the field extent width loses twice this,
    /// scaled by the resolution multiplier.
    /// </summary>
    private const int XAxisExtentPadding = 35;
    /// <summary>
    /// Pixels kept clear at each end of the y axis, so the field extent height loses twice this,
    /// scaled by the resolution multiplier.
    /// </summary>
    private const int YAxisExtentPadding = 20;

    /// <summary>
    /// The multiplier scales every pixel threshold and padding below, so it is expected to be at
    /// least 1.
    /// </summary>
    public FieldMapperCalculator(int resolutionMultiplier)
    {
        ResolutionMultiplier = resolutionMultiplier;
    }

    /// <summary>
    ///     Indicates if the labels should be drawn.
    /// </summary>
    public bool DrawLabel => PlotPixelWidth >= MinimumLabelPixels * ResolutionMultiplier &&
                             PlotPixelHeight >= MinimumLabelPixels * ResolutionMultiplier;

    /// <summary>
    ///     Indicates if the plots should be drawn.
    /// </summary>
    public bool DrawPlot => true;

    /// <summary>
    ///     Gets the field pixel height.
    /// </summary>
    public int FieldPixelHeight { get; private set; }

    /// <summary>
    ///     Gets the field pixel width.
    /// </summary>
    public int FieldPixelWidth { get; private set; }

    /// <summary>
    ///     Gets the maximum plot visible on the screen.
    /// </summary>
    public PlotPosition? MaximumPlotVisible { get; private set; }

    /// <summary>
    ///     Gets the minimum plot visible on the screen.
    /// </summary>
    public PlotPosition? MinimumPlotVisible { get; private set; }

    /// <summary>
    ///     Gets the plot pixel height.
    /// </summary>
    public int PlotPixelHeight { get; private set; }

    /// <summary>
    ///     Gets the size in pixels of a single plot.
    /// </summary>
    public Size PlotPixelSize => new(PlotPixelWidth, PlotPixelHeight);

    /// <summary>
    ///     Gets the plot pixel width.
    /// </summary>
    public int PlotPixelWidth { get; private set; }
    
    /// <summary>
    ///    Gets the verticies per plot resolution multiplier. 
    /// </summary>
    public int ResolutionMultiplier { get; }

    /// <summary>
    ///     This is the current screen coordinate.  This should be drawn from the left and 100%.
    /// </summary>
    /// <param name="leftBaseScreenPoint">The current base screen coordinate.</param>
    public static Point GetCurrentPositionScreenCoordinate(Point leftBaseScreenPoint, int basePointPadding, double basePointDistance, int mapWidth)
    {
        // The truncated position is clamped so it never passes the padded right edge, e.g. a base
        // at 100 plus 950 on a map 1000 wide with 20 padding gives 980.
        if ((int)(leftBaseScreenPoint.X + basePointDistance) > mapWidth - basePointPadding) {
		  var basePointX = leftBaseScreenPoint;
		  basePointX.X = mapWidth - basePointPadding;
		  return basePointX;
        }
	   var basePoint = leftBaseScreenPoint;
	   basePoint.X = (int)(leftBaseScreenPoint.X + basePointDistance);
	   return basePoint;
    }
    
    /// <summary>
    ///     This is the current screen coordinate.  This should be drawn from the left and 100%.
    /// </summary>
    public static Point GetCurrentPositionScreenCoordinate(int basePointPadding, int mapHeight)
    {
	   // The base point is the bottom-left corner inset by the padding on both axes, because
	   // screen Y grows downward.
	   return new Point(basePointPadding, mapHeight - basePointPadding);
    }
    
    /// <summary>
    ///     Gets the field height to display in the viewing area.
    /// </summary>
    public int GetExtentFieldPixelHeight(int mapHeight)
    {
        // Both ends are removed, e.g. a 600 high map with multiplier 1 leaves 600 - 40 = 560.
        return mapHeight - (YAxisExtentPadding * 2) * ResolutionMultiplier;
    }

    /// <summary>
    ///     Gets the field width to display in the viewing area.
    /// </summary>
    public int GetExtentFieldPixelWidth(int mapWidth)
    {
        return mapWidth - (XAxisExtentPadding * 2) * ResolutionMultiplier;
    }

    /// <summary>
    ///     Gets the field zoom value to display in the viewing area so as to fit on the plot.
    /// </summary>
    /// <param name="mapWidth">The width of the map in view.</param>
    /// <param name="mapHeight">The height of the map in view.</param>
    /// <param name="fieldDepth">The double value of the field overall depth.</param>
    /// <param name="fieldWidth">The double value of the field overall width.</param>
    public double GetExtentZoomValue(int mapWidth, int mapHeight, double fieldDepth, double fieldWidth)
    {
        // remove pixels for on the ends of the axis
        var mapHeightAdjusted = mapHeight - XAxisExtentPadding * ResolutionMultiplier;
        // The x-axis padding is applied to both dimensions here, so the height margin differs from
        // the one used by GetExtentFieldPixelHeight.
        var mapWidthAdjusted = mapWidth - XAxisExtentPadding * ResolutionMultiplier;

        var zoomHeight = mapHeightAdjusted / fieldDepth;
        var zoomWidth = mapWidthAdjusted / fieldWidth;
        // The smaller ratio is taken so the whole field fits in both directions, e.g. ratios 2.0
        // and 1.5 give 1.5.
        return zoomHeight < zoomWidth ? zoomHeight : zoomWidth;
    }

    /// <summary>
    ///     Gets the recommended map zoom setting based on the template's keyline settings.
    /// </summary>
    public double GetMapMaximumZoomValue(double plotDepth,
                                         double plotWidth)
    {
        // Dividing by the smaller plot side caps that side at 200 pixels, e.g. a 40 by 10 plot
        // gives a zoom of 20. A zero side divides to infinity.
        return plotDepth > plotWidth
                   ? MaximumPlotPixelWidthOrHeight / plotWidth
                   : MaximumPlotPixelWidthOrHeight / plotDepth;
    }

    /// <summary>
    ///     Gets the recommended map zoom setting based on the template's keyline settings.
    /// </summary>
    public double GetMapMinimumZoomValue(double plotDepth,
                                         double plotWidth,
                                         int mapWidth,
                                         int mapHeight,
                                         int rangesDeep,
                                         int rowsWide)
    {
        // The smaller plot side sets the zoom so it stays readable when the field has to be
        // scrolled.
        var smallestDimension = plotDepth > plotWidth ? plotWidth : plotDepth;
        var pixelWidth = MinimumPlotPixelWidthOrHeight * rowsWide;
        var pixelHeight = MinimumPlotPixelWidthOrHeight * rangesDeep;

        // if the entire field does not fit on screen zoom so that we can
        if (pixelWidth > mapWidth)
        {
            // When the field is too wide at 20 pixels per plot, the zoom keeps the smaller side at
            // 20 pixels and the field scrolls instead.
            return MinimumPlotPixelWidthOrHeight / smallestDimension;
        }

        if (pixelHeight > mapHeight)
        {
            return MinimumPlotPixelWidthOrHeight / smallestDimension;
        }

        // Otherwise the zoom is fitted along the dimension that needs more pixels, with 2 units
        // added to each plot as spacing.
        if (pixelHeight > pixelWidth)
        {
            var mapSpaceHeight = mapHeight / (double) rangesDeep;
            // Example: a map 800 high with 10 ranges gives 80 per range, and a plot depth of 18
            // with multiplier 1 gives 80 / 20 = 4.
            return mapSpaceHeight / ((plotDepth + 2) * ResolutionMultiplier);
        }

        var mapSpaceWidth = mapWidth / (double) rowsWide;
        return mapSpaceWidth / ((plotWidth + 2) * ResolutionMultiplier);
    }

    /// <summary>
    ///     Gets the screen coordinate at the center of the specified plot.
    /// </summary>
    /// <param name="leftBaseScreenCoordinate">The left base screen coordinate.</param>
    /// <param name="range">The range of the requested plot.</param>
    /// <param name="row">The row of the requested plot.</param>
    public Point GetScreenCoordinateForCenterOfPlot(Point leftBaseScreenCoordinate,
                                                    int range,
                                                    int row)
    {
        var startPoint = GetTopLeftScreenCoordinateForPlot(leftBaseScreenCoordinate, range, row);
        // PlotPixelWidth / 2 is integer division, so odd sizes round the centre toward the
        // top-left corner.
        var centerPoint = new Point((int)(startPoint.X + PlotPixelWidth / 2),
                                    (int)(startPoint.Y + PlotPixelHeight / 2));
        return centerPoint;
    }

    /// <summary>
    ///     Gets the screen coordinate for the specified plot, with the top-left corner of the plot at the screen.
    /// </summary>
    /// <param name="leftBaseScreenCoordinate">The left base screen coordinate.</param>
    /// <param name="range">The range of the requested plot.</param>
    /// <param name="row">The row of the requested plot.</param>
    public Point GetTopLeftScreenCoordinateForPlot(Point leftBaseScreenCoordinate,
                                                   int range,
                                                   int row)
    {
        // The guard only rejects int.MinValue, so zero and negative rows still pass through.
        if (row == int.MinValue)
        {
            throw new ArgumentException(
                                        string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                      Properties.Resource.FieldMapperCalculator_GetTopLeftScreenCoordinateForPlot_The_row_must_be_greater_than__0_,
                                                      int.MinValue),
                                        nameof(row));
        }
        
        // Adjacent plots share a one-pixel border, so the step is size minus 1. Rows are counted
        // from 1 along X, while ranges move upward in screen Y from the base.
        return new Point(leftBaseScreenCoordinate.X + (PlotPixelWidth - 1) * (row - 1),
                         leftBaseScreenCoordinate.Y - (PlotPixelHeight - 1) * range);
    }

    /// <summary>
    ///     Gets the x-axis zoom value to display in the viewing area so as to fit on the x-axis pane.
    /// </summary>
    /// <param name="mapWidth">The width of the map in view.</param>
    /// <param name="fieldWidth">The double value of the field overall width.</param>
    public double GetXAxisExtentZoomValue(int mapWidth,
                                          double fieldWidth)
    {
        // 70 is twice XAxisExtentPadding, so this matches GetExtentFieldPixelWidth.
        var mapWidthAdjusted = mapWidth - 70 * ResolutionMultiplier;
        return mapWidthAdjusted / fieldWidth;
    }

    /// <summary>
    ///     Gets the y-axis zoom value to display in the viewing area so as to fit on the y-axis pane.
    /// </summary>
    /// <param name="mapHeight">The height of the map in view.</param>
    /// <param name="fieldDepth">The double value of the field overall height.</param>
    public double GetYAxisExtentZoomValue(int mapHeight,
                                          double fieldDepth)
    {
        // 40 is twice YAxisExtentPadding, so this matches GetExtentFieldPixelHeight.
        var mapHeightAdjusted = mapHeight - 40 * ResolutionMultiplier;
        return mapHeightAdjusted / fieldDepth;
    }

    /// <summary>
    ///     Sets the calculated field height in pixels.
    /// </summary>
    /// <param name="pixels">The number of pixels the field will be when zoomed.</param>
    public void UpdateFieldPixelHeight(int pixels)
    {
        FieldPixelHeight = pixels;
    }

    /// <summary>
    ///     Sets the calculated field width in pixels.
    /// </summary>
    /// <param name="pixels">The number of pixels the field will be when zoomed.</param>
    public void UpdateFieldPixelWidth(int pixels)
    {
        FieldPixelWidth = pixels;
    }

    /// <summary>
    ///     Updates the maximum plot visible in the specified screen coordinate.
    /// </summary>
    /// <param name="leftBaseScreenCoordinate">The left base screen coordinate.</param>
    /// <param name="mapWidth">The map window's view width.</param>
    /// <param name="rangesDeep">The total number of ranges on the map.</param>
    /// <param name="rowsWide">The maximum number of rows wide on the map.</param>
    public void UpdateMaximumPlotVisible(Point leftBaseScreenCoordinate,
                                         int mapWidth,
                                         int rangesDeep,
                                         int rowsWide)
    {
        // When the field starts beyond the right edge, no plot is visible, so the value is
        // cleared.
        if (leftBaseScreenCoordinate.X > mapWidth)
        {
            MaximumPlotVisible = null;
            return;
        }
        var screenY = (int) leftBaseScreenCoordinate.Y;
        // This is the horizontal pixel span from the field's left base to the map's right edge.
        var screenX = mapWidth - (int) leftBaseScreenCoordinate.X;

        // The divisor is the size minus 1 because borders are shared. A plot size of 1 divides by
        // zero, and the result is then clamped to the range 1 to rangesDeep.
        var maxRangeVisible = (int) Math.Ceiling(screenY / (PlotPixelHeight - (double) 1));
        if (maxRangeVisible > rangesDeep)
        {
            maxRangeVisible = rangesDeep;
        }
        else if (maxRangeVisible < 1)
        {
            maxRangeVisible = 1;
        }

        // This is clamped to 1 to rowsWide in the same way as the range count.
        var maxRowVisible = (int) Math.Ceiling(screenX / (PlotPixelWidth - (double) 1));
        if (maxRowVisible > rowsWide)
        {
            maxRowVisible = rowsWide;
        }
        else if (maxRowVisible < 1)
        {
            maxRowVisible = 1;
        }

        MaximumPlotVisible = new PlotPosition(maxRangeVisible, maxRowVisible);
    }

    /// <summary>
    ///     Updates the minimum plot visible in the specified screen coordinate.
    /// </summary>
    /// <param name="leftBaseScreenCoordinate">The left base screen coordinate.</param>
    /// <param name="mapHeight">The map window's view height.</param>
    public void UpdateMinimumPlotVisible(Point leftBaseScreenCoordinate,
                                         int mapHeight)
    {
        // When the base lies above the top of the map, the whole field is off screen, so the value
        // is cleared.
        if (leftBaseScreenCoordinate.Y < 0)
        {
            MinimumPlotVisible = null;
            return;
        }
        // This is how far the field's base sits below the map's bottom edge, which equals the
        // pixels of ranges scrolled out of view.
        var newScreenY = (int) leftBaseScreenCoordinate.Y - mapHeight;
        // This is how far the field's left edge sits left of the screen, which equals the pixels
        // of rows scrolled out of view.
        var newScreenX = 0 - (int) leftBaseScreenCoordinate.X;

        // If nothing is scrolled past the edge, the first range and row stay visible, so both
        // default to 1.
        var minRangeVisible = newScreenY < 1
                                  ? 1
                                  : (int) Math.Ceiling(newScreenY / (PlotPixelHeight - (double) 1));
        var minRowVisible = newScreenX < 1
                                ? 1
                                : (int) Math.Ceiling(newScreenX / (PlotPixelWidth - (double) 1));
        MinimumPlotVisible = new PlotPosition(minRangeVisible, minRowVisible);
    }

    /// <summary>
    ///     Updates the plot pixel height by the specified zoom value.
    /// </summary>
    /// <param name="zoomValue">The new zoom setting.</param>
    /// <param name="plotDepth">The depth (also height) of the plot in inches.</param>
    /// <param name="rangesDeep">The total number of ranges.</param>
    public void UpdatePlotPixelHeightByZoom(double zoomValue,
                                            double plotDepth,
                                            int rangesDeep)
    {
        // Multiplying and then dividing by rangesDeep cancels out, up to rounding, leaving zoom ×
        // depth × multiplier truncated to an int. With rangesDeep of 0 this becomes NaN.
        PlotPixelHeight = (int) (zoomValue * plotDepth * rangesDeep * ResolutionMultiplier / rangesDeep);
        // Shared borders take 1 pixel per plot, e.g. 10 ranges at 21 pixels make 200.
        FieldPixelHeight = (PlotPixelHeight - 1) * rangesDeep;
    }

    /// <summary>
    ///     Updates the plot pixel width by the specified zoom value.
    /// </summary>
    /// <param name="zoomValue">The new zoom setting.</param>
    /// <param name="plotWidth">The width of the plot in inches.</param>
    /// <param name="rowsWide">The maximum number of rows wide.</param>
    public void UpdatePlotPixelWidthByZoom(double zoomValue,
                                           double plotWidth,
                                           int rowsWide)
    {
        // rowsWide cancels out here in the same way as rangesDeep does for the height.
        PlotPixelWidth = (int) (zoomValue * plotWidth * rowsWide * ResolutionMultiplier / rowsWide);
        FieldPixelWidth = (PlotPixelWidth - 1) * rowsWide;
    }
}
