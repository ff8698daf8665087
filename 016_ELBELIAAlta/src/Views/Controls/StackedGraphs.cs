/*
 * Draws one chart per dataset, stacked vertically in this control, with a shared horizontal axis.
 * InitializeCharts builds a plot, coordinate transform, y axis and labels for each dataset, plus
 * one x transform and x axis. UpdateScaleAndAxes then rescales them on every data, visibility,
 * percentage or scaling change, and ScaleVisibleGraphs first gives each non-hidden dataset its
 * band. The per-dataset arrays and the _min/_max lists stay parallel to Datasets by index. The
 * first call through UpdateGraph or DrawGraph builds the charts, and later calls only rescale
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using com.quinncurtis.chart2dwpf;
using ELBELIA.Alta.Graphing;
using DorneBex.Wpf;

// ReSharper disable HeapView.BoxingAllocation
// ReSharper disable HeapView.ObjectAllocation.Evident

namespace ELBELIA.Alta.Views.Controls
{
    internal class StackedGraphs : ChartView
    {
        /// <summary>
        /// Fraction of each band's height trimmed from its top and from its bottom. It is also the
        /// top border of the x transform.
        /// </summary>
        private const double GraphMargin = 0.1;
        /// <summary>
        /// Cap on the point count used to work out how many points are visible.
        /// </summary>
        private const int MAX_POINTS = 500;
        private const double RightProportion = 0.97;
        /// <summary>
        /// Share of the height that is split evenly among the non-hidden graphs.
        /// </summary>
        private const double VerticalProportion = 0.85;

        /// <summary>
        /// Y range last chosen for each dataset, by dataset index. New entries start as MinValue in
        /// _min and MaxValue in _max, which the rescale test treats as never computed. Both lists
        /// are cleared when Datasets is replaced.
        /// </summary>
        private readonly List<double> _max = new List<double>();
        private readonly List<double> _min = new List<double>();
        /// <summary>
        /// Set only at the end of InitializeCharts. Until then UpdateGraph and DrawGraph build the
        /// charts instead of rescaling them.
        /// </summary>
        private bool _isGraphInitialized;
        /// <summary>
        /// Height at the last redraw caused by a size change. It starts at 0.
        /// </summary>
        private double _lastSizeDraw;
        /// <summary>
        /// Hidden-point count (capped points minus visible points) from the previous
        /// UpdateScaleAndAxes. A different value forces a y rescale.
        /// </summary>
        private int _lastHiddenPoints;
        private int _numPoints;
        /// <summary>
        /// These arrays hold one entry per dataset, in the same order as Datasets, and are rebuilt
        /// together by InitializeCharts.
        /// </summary>
        private SimplePlot[] _plots;
        private CartesianCoordinates[] _pTransforms;
        private CartesianCoordinates _pTransformX;
        private LinearAxis _xAxis;
        private LinearAxis[] _yAxes;
        private NumericAxisLabels[] _yAxisLabels;

        public StackedGraphs()
        {
            // Load draws the first time, and size changes redraw only on large height changes.
            SizeChanged += UserControlSizeChanged;
            Loaded += UserControlLoaded;
            ClipToBounds = true;
            MinHeight = 50;
            MinWidth = 50;
        }

        public Brush BackgroundColor
        {
            get => (Brush)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public IList<GraphDataset> Datasets
        {
            get => (IList<GraphDataset>)GetValue(DatasetsProperty);
            set => SetValue(DatasetsProperty, value);
        }

        public GraphTypes GraphType
        {
            get => (GraphTypes)GetValue(GraphTypeProperty);
            // SetCurrentValue changes the value without replacing a binding set on the property.
            // This matters because UpdateScaleAndAxes assigns Line here itself.
            set => SetCurrentValue(GraphTypeProperty, value);
        }

        public double PercentDisplayed
        {
            get => (double)GetValue(PercentDisplayedProperty);
            set => SetValue(PercentDisplayedProperty, value);
        }

        public bool UseMedianScaling
        {
            get => (bool)GetValue(UseMedianScalingProperty);
            set => SetCurrentValue(UseMedianScalingProperty, value);
        }

        /// <summary>
        /// Multiplier on each dataset's MaximumDisparity. The height/450 ratio is shrunk when above
        /// 1 and grown when below, then clamped so it stays on the same side of 1. For example,
        /// height 900 gives 2 × 0.8 = 1.6, and with two visible datasets that returns 1.33 × 1.6 ≈
        /// 2.13. Height 300 gives 1.07, which is clamped to 0.99. With no Visible dataset it
        /// returns 1.0.
        /// </summary>
        private double DisparityCompensation
        {
            get
            {
                var visibleCount = Datasets.Count(dataset => dataset.Visibility.Equals(Visibility.Visible));
                double compensation = ActualHeight / 450;

                if (compensation > 1)
                {
                    compensation *= 0.8;
                    if (compensation < 1)
                        compensation = 1.01;
                }
                else
                {
                    compensation *= 1.6;
                    if (compensation > 1)
                        compensation = 0.99;
                }

                if (visibleCount >= 3)
                    return 1.00 * compensation;
                if (visibleCount == 2)
                    return 1.33 * compensation;
                return visibleCount == 1 ? 1.66 * compensation : 1.0;
            }
        }

        /// <summary>
        /// Default 100. Any change rescales through UpdateGraph.
        /// </summary>
        public static readonly DependencyProperty PercentDisplayedProperty =
            DependencyProperty.Register(nameof(PercentDisplayed), typeof(double), typeof(StackedGraphs),
                new PropertyMetadata(100.0, OnPercentDisplayedChanged));

        /// <summary>
        /// Replacing the list rewires the dataset events and rebuilds every chart object.
        /// </summary>
        public static readonly DependencyProperty DatasetsProperty =
            DependencyProperty.Register(nameof(Datasets), typeof(IList<GraphDataset>), typeof(StackedGraphs),
                new PropertyMetadata(null, OnDatasetsChanged));

        /// <summary>
        /// Default white. AffectsRender makes WPF re-render the control when it changes.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register(nameof(BackgroundColor), typeof(Brush), typeof(StackedGraphs),
                new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static DependencyProperty ChartViewProperty =
            DependencyProperty.Register(nameof(ChartView), typeof(ChartView), typeof(StackedGraphs));

        /// <summary>
        /// Default true. When false, the x window and y range are left as AutoScale set them, and
        /// no median or disparity logic runs.
        /// </summary>
        public static DependencyProperty UseMedianScalingProperty =
            DependencyProperty.Register(nameof(UseMedianScaling), typeof(bool), typeof(StackedGraphs),
                new PropertyMetadata(true, OnMedianScalingChanged));

        /// <summary>
        /// Default Bar, and it binds two-way by default.
        /// </summary>
        public static DependencyProperty GraphTypeProperty =
            DependencyProperty.Register(
                nameof(GraphType), typeof(GraphTypes), typeof(StackedGraphs),
                new FrameworkPropertyMetadata(GraphTypes.Bar, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnGraphTypeChanged)
            );

        private static void OnDatasetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as StackedGraphs)?.StackedGraphsDatasetsChanged((IList<GraphDataset>)e.NewValue,
                (IList<GraphDataset>)e.OldValue);

        private static void OnGraphTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When datasets exist but are empty, or the first one has no points, the type change
            // is only stored. The charts are built with the new type later.
            if (d is not StackedGraphs graphs) return;
            if (graphs.Datasets != null && (graphs.Datasets.Count <= 0 || graphs.Datasets[0].NumberDatapoints <= 0))
                return;
            // The plot array holds line or bar plots depending on the type, so a type change needs
            // a full rebuild.
            if (e.NewValue != e.OldValue)
                graphs.InitializeCharts();
        }

        private static void OnMedianScalingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as StackedGraphs)?.UpdateGraph();

        private static void OnPercentDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as StackedGraphs)?.UpdateGraph();

        /// <summary>
        /// Bands are laid out before rescaling because UpdateScaleAndAxes works on the transforms
        /// that ScaleVisibleGraphs has positioned.
        /// </summary>
        public void UpdateGraph()
        {
            if (!_isGraphInitialized)
            {
                InitializeCharts();
                return;
            }

            ScaleVisibleGraphs();
            UpdateScaleAndAxes();
        }

        public void UpdateScaleAndAxes()
        {
            // Nothing is drawn while there are no datasets or the control itself is not visible.
            if (Datasets == null || Datasets.Count <= 0)
                return;

            if (Visibility != Visibility.Visible)
                return;
            
            _numPoints = Datasets.First().NumberDatapoints;
            
            // Every dataset must have the same point count as the first one, or the update is
            // skipped entirely.
            if (Datasets.Any(dataset => _numPoints != dataset.NumberDatapoints))
                return;

            if (_numPoints < 1)
                return;

            var numberOfPointsGraphed = _numPoints;
            if (numberOfPointsGraphed > MAX_POINTS)
                numberOfPointsGraphed = MAX_POINTS;
            // The count of visible points: PercentDisplayed percent of
            // the capped total, truncated. E.g. 500 points at 30% gives 150, which is above 120
            // and so forces line mode.
            var visiblePointCount = (int)(numberOfPointsGraphed * PercentDisplayed / 100);
            // If the type was Bar, this assignment fires OnGraphTypeChanged, which rebuilds the
            // chart objects before the method continues.
            if (visiblePointCount > 120)
                GraphType = GraphTypes.Line;
            // Same share as visiblePointCount but kept fractional, so the x start can sit
            // between two points. E.g. 333 points at 10% gives 33.3 here and 33 in the integer
            // count.
            var visiblePointShare = numberOfPointsGraphed * PercentDisplayed / 100;
            // At least four points are always treated as visible, even when the percentage would
            // give fewer.
            if (visiblePointCount < 4)
            {
                visiblePointCount = 4;
                visiblePointShare = 4;
            }

            if (visiblePointCount > MAX_POINTS)
                visiblePointCount = MAX_POINTS;
            if (visiblePointShare > MAX_POINTS)
                visiblePointShare = MAX_POINTS;

            // The shared x transform follows the first dataset. With fewer than four points the
            // window is fixed to end at 4. Otherwise it starts visiblePointShare points before the
            // end: 200 points at 25% gives a share of 50 and a start of 151.
            _pTransformX.AutoScale(Datasets[0], 0, 1);
            
            if (_numPoints < 4 && UseMedianScaling)
            {
                _pTransformX.ScaleStartX = GraphType != GraphTypes.Bar ? 1 : 0;
                _pTransformX.SetScaleStopX(4);
            }
            else if (UseMedianScaling)
            {
                _pTransformX.SetScaleStartX(_numPoints - visiblePointShare + 1);
                if (GraphType == GraphTypes.Bar)
                    _pTransformX.ScaleStopX += .5;
            }

            for (var i = 0; i < Datasets.Count; i++)
            {
                // The lists grow with the sentinel pair so that a new dataset fails the sentinel
                // test below and gets rescaled.
                if (i >= _min.Count)
                    _min.Add(double.MinValue);
                if (i >= _max.Count)
                    _max.Add(double.MaxValue);

                // Indices beyond the arrays built by InitializeCharts are skipped, so datasets
                // added since the last build draw nothing.
                if (i >= (_plots?.Length ?? 0)) continue;
                if (i >= (_pTransforms?.Length ?? 0)) continue;
                if (i >= (_yAxisLabels?.Length ?? 0)) continue;
                if (i >= (_yAxes?.Length ?? 0)) continue;
                
                // Hidden datasets, or ones without a plot or transform, have their objects removed
                // from the surface but keep their array entries.
                if (Datasets[i].Visibility == Visibility.Hidden || _plots[i] == null || _pTransforms[i] == null)
                {
                    DeleteChartObject(_plots[i]);
                    DeleteChartObject(_yAxisLabels[i]);
                    DeleteChartObject(_yAxes[i]);
                    continue;
                }

                var yDataCopy = Datasets[i].GetYDataList();

                // Objects removed while the dataset was hidden are added back once it is visible
                // again.
                if (!GetChartObjectsArrayList().Contains(_plots[i]))
                {
                    _plots[i].SetLineWidth(Datasets[i].ChartAttributes.LineWidth);
                    AddChartObject(_plots[i]);
                    AddChartObject(_yAxisLabels[i]);
                    AddChartObject(_yAxes[i]);
                }

                _pTransforms[i].AutoScale(Datasets[i], 0, 1);

                int numberPointsToSkip = 0;

                if (_numPoints < 4 && UseMedianScaling)
                {
                    _pTransforms[i].ScaleStartX = GraphType != GraphTypes.Bar ? 1 : 0;
                    _pTransforms[i].SetScaleStopX(4);
                    numberPointsToSkip = 0;
                }
                else if (UseMedianScaling)
                {
                    // Points left of the visible window, for example 200 − 50 = 150. This value is
                    // used for the bar width below.
                    numberPointsToSkip = Datasets[i].NumberDatapoints - Convert.ToInt32(visiblePointShare);
                    _pTransforms[i].SetScaleStartX(Datasets[i].NumberDatapoints - visiblePointShare + 1);
                    if (GraphType == GraphTypes.Bar)
                        _pTransforms[i].ScaleStopX += .5;
                }

                // Scale the graph vertically if Median Scaling is active 
                if (UseMedianScaling)
                {
                    // The visible y values, collected for the median used in the disparity
                    // correction.
                    var visibleValues = new List<double>();
                    // Largest y span allowed before the range is narrowed around the median.
                    var disparityAllowance = Datasets[i].MaximumDisparity * DisparityCompensation;
                    var didRescale = false;

                    // Few points are graphed, so always rescale
                    if (numberOfPointsGraphed < 120)
                        didRescale = true;

                    // If the numPoints is greater than the max points for which the graph was 
                    // originally scaled, rescale it
                    else if(_lastHiddenPoints != numberOfPointsGraphed - visiblePointCount)
                        didRescale = true;

                    // If the start values haven't been set to a full-fledged guess (every x value still has the min/max-versions)
                    // rescale it
                    else if(Math.Abs(_max[i] - double.MaxValue) < double.Epsilon || Math.Abs(_min[i] - double.MinValue) < double.Epsilon)
                        didRescale = true;
                        
                    // The last point, and therefore the latest, is above the max value graphed
                    // or below the min value.  Rescale the graph
                    // This will happen a lot

                    // ReSharper disable once CompareOfFloatsByEqualityOperator
                    else if (yDataCopy.Last() > _max[i] ||  yDataCopy.Last() < _min[i])
                        didRescale = true;

                    if (didRescale) // rescale the max and the min
                    {
                        // The min and max start inverted so the first value sets both. Then the
                        // last visiblePointCount values are scanned, and values equal to
                        // double.MaxValue are kept in visibleValues but left out of min and max.
                        _min[i] = double.MaxValue;
                        _max[i] = double.MinValue;

                        // get the max and min reasonable values from the data
                        for (int j = yDataCopy.Count - visiblePointCount; j < yDataCopy.Count; j++)
                        {
                            // j can be negative when four points are forced but the data has
                            // fewer.
                            if (j >= 0 && j < Datasets[i].YData.Length)
                            {
                                var yValue = Datasets[i].YData[j];
                                visibleValues.Add(yValue);
                                // ReSharper disable once CompareOfFloatsByEqualityOperator
                                if (Datasets[i].YData[j] < _min[i] && Math.Abs(yValue - double.MaxValue) > double.Epsilon)
                                    _min[i] = yValue;
                                // ReSharper disable once CompareOfFloatsByEqualityOperator
                                if (Datasets[i].YData[j] > _max[i] && Math.Abs(yValue - double.MaxValue) > double.Epsilon)
                                    _max[i] = yValue;
                            }
                        }
                        
                        // Find the max and min of the points outside the allotted range, but partialy visible on the border.
                        if (visiblePointCount >= 4 && yDataCopy.Count - visiblePointCount > 0)
                        {
                            // Because the window starts at a fractional x, the line from the last
                            // hidden point to the first visible one is partly shown. Its y at the
                            // window edge is included in the range. For a share of 33.3 against a
                            // count of 33, with values 10 and 20, that gives 20 − 0.3 × 10 = 17.
                            double? lastHidden = yDataCopy[yDataCopy.Count - visiblePointCount - 1];
                            double? firstVisible = yDataCopy[yDataCopy.Count - visiblePointCount];
                            if (lastHidden != null && firstVisible != null)
                            {
                                double leftInvisible = (double)lastHidden;
                                double rightVisible = (double)firstVisible;
                                double amountNeededVisible = rightVisible - ((visiblePointShare - visiblePointCount) * (rightVisible - leftInvisible));
                                if (amountNeededVisible > _max[i])
                                    _max[i] = amountNeededVisible;
                                if (amountNeededVisible < _min[i])
                                    _min[i] = amountNeededVisible;

                            }
                        }

                        // Correct for disparity
                        if (visibleValues.Count > 0)
                        {
                            // If the span exceeds the allowance, a window of exactly that width is
                            // placed around the upper median, shifted to stay inside the found min
                            // and max where it can. For values 1, 2, 3, 100 with allowance 10: the
                            // median is 3, max becomes 8, the min overshoot is 3, and the range
                            // ends as 0.25 to 10.25, leaving 100 off-scale.
                            if (_max[i] - _min[i] > disparityAllowance)
                            {
                                visibleValues.Sort();
                                int middleIndex = visibleValues.Count / 2;
                                var middle = visibleValues[middleIndex];
                                double diffCorrection = 0;
                                if (middle + (disparityAllowance / 2) > _max[i])
                                    diffCorrection = middle + (disparityAllowance / 2) - _max[i];
                                else
                                    _max[i] = middle + (disparityAllowance / 2);
                                if (middle - disparityAllowance / 2 < _min[i])
                                {
                                    diffCorrection += _min[i] - (middle - (disparityAllowance / 2));
                                    _max[i] += ((diffCorrection / 2) + (diffCorrection / 4));
                                    _min[i] -= (diffCorrection / 4);
                                }
                                else
                                    _min[i] = middle - (disparityAllowance / 2) - diffCorrection;
                            }
                        }

                    }

                    // I add a bit of a border to it so it's visually appealing by adding and subtracting 5% of their values and using that as start and stop Y values.
                    if (!(_max[i] < _min[i]))
                    {
                        // This runs only when max is not below min; an inverted range, as left
                        // when no value was in reach, keeps AutoScale's y range. Spans under 0.75
                        // get 0.25 of padding on each side. Otherwise each end is widened by 5% of
                        // its own magnitude, so a range of 100 to 200 becomes 95 to 210, and -100
                        // becomes -105.
                        if (Math.Abs(_max[i] - _min[i]) < .75)
                        {
                            _pTransforms[i].SetScaleStartY(_min[i] - .25);
                            _pTransforms[i].SetScaleStopY(_max[i] + .25);
                        }
                        else if (Math.Abs(Math.Round(_min[i], 4) - Math.Round(_max[i], 4)) > double.Epsilon)
                        {
                            _pTransforms[i].SetScaleStartY(_min[i] - Math.Abs(_min[i] * 0.05));
                            _pTransforms[i].SetScaleStopY(_max[i] + Math.Abs(_max[i] * 0.05));
                        }
                        else
                        {
                            _pTransforms[i].SetScaleStartY(_min[i]);
                            _pTransforms[i].SetScaleStopY(_max[i]);
                        }
                    }

                }
                
                // Axis ticks and labels are recomputed after the transform's scale has changed.
                _yAxes[i].CalcAutoAxis();
                _yAxisLabels[i].CalcAutoAxisLabels();

                if (GraphType == GraphTypes.Bar)
                {
                    // diff is roughly the visible point count, or all points when nothing is
                    // skipped. The width is 0.99 minus 2% per point, floored at 0.05: 10 points
                    // give 0.79, and 50 points hit the 0.9 cap and give 0.09.
                    var diff = Math.Abs(_numPoints - numberPointsToSkip);
                    var barWidth = 0.02 * diff;

                    if (barWidth > 0.9) barWidth = 0.9;
                    barWidth = 0.99 - barWidth;

                    if (barWidth < 0.05) barWidth = 0.05;

                    _plots[i].SetBarWidth(barWidth);
                    _plots[i].SetSegmentAttributesMode(true);

                    var attribute = Datasets[i].ChartAttributes;

                    for (var j = 0; j < Datasets[i].NumberDatapoints; j++)
                    {
                        // Every odd-index bar is darkened so neighbouring bars can be told apart.
                        if (j % 2 == 1)
                        {
                            var attribute1 = new ChartAttribute(DarkenColor(attribute.PrimaryColor),
                                attribute.LineWidth, DashStyles.Solid, DarkenColor(attribute.PrimaryColor));
                            _plots[i].SetSegmentAttributes(j, attribute1);
                        }
                    }
                }
            }

            // Stored for the next call's rescale test.
            _lastHiddenPoints = numberOfPointsGraphed - visiblePointCount;
            _xAxis.CalcAutoAxis();

            // Drawing errors are traced rather than thrown to the caller.
            try
            {
                UpdateDraw();
                InvalidateVisual();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
            }
        }

        private Color DarkenColor(Color primaryColor)
        {
            return primaryColor.DarkenColorByAmount(0.3);
        }

        private void DrawGraph()
        {
            if (!_isGraphInitialized)
            {
                InitializeCharts();
                return;
            }

            UpdateGraph();
        }

        private void InitializeCharts()
        {
            if (Datasets == null || Datasets.Count <= 0)
                return;

            // Old objects are removed first so a rebuild never leaves stale plots or axes on the
            // surface.
            if (Datasets[0].NumberDatapoints > 0 || _plots != null)
            {
                ClearChartObjectsFromDrawingSurface();

                if (_plots != null)
                {
                    for (var i = 0; i < _plots.Length; i++)
                    {
                        DeleteChartObject(_plots[i]);
                        if (_yAxisLabels != null && i < _yAxisLabels.Length) DeleteChartObject(_yAxisLabels[i]);
                        if (_yAxes != null && i < _yAxes.Length) DeleteChartObject(_yAxes[i]);
                    }

                    DeleteChartObject(_xAxis);
                }
            }

            _numPoints = Datasets.First().NumberDatapoints;
            _pTransforms = new CartesianCoordinates[Datasets.Count];
            _yAxes = new LinearAxis[Datasets.Count];
            _yAxisLabels = new NumericAxisLabels[Datasets.Count];

            // The array's element type is fixed here, so a later GraphType change needs this whole
            // method again.
            if (GraphType == GraphTypes.Line)
                _plots = new SimpleLinePlot[Datasets.Count];
            else
                _plots = new SimpleBarPlot[Datasets.Count];

            for (var i = 0; i < Datasets.Count; i++)
            {
                _pTransforms[i] = new CartesianCoordinates();
                // The initial scale covers all of the data. With fewer than four points the x
                // window is fixed to end at 4, matching UpdateScaleAndAxes.
                _pTransforms[i].AutoScale(Datasets[i], 1, 1);

                if (_numPoints < 4 && UseMedianScaling)
                {
                    _pTransforms[i].ScaleStartX = GraphType != GraphTypes.Bar ? 1 : 0;
                    _pTransforms[i].SetScaleStopX(4);
                }

                if (GraphType == GraphTypes.Line)
                {
                    _plots[i] = new SimpleLinePlot(_pTransforms[i], Datasets[i], Datasets[i].ChartAttributes);
                }
                else
                {
                    var attribute = Datasets[i].ChartAttributes;
                    var attribute1 = new ChartAttribute(attribute.PrimaryColor, attribute.LineWidth, DashStyles.Solid,
                        attribute.PrimaryColor);
                    // 0.8 is only the starting bar width; UpdateScaleAndAxes replaces it from the
                    // visible count.
                    _plots[i] = new SimpleBarPlot(_pTransforms[i], Datasets[i], 0.8, 0, attribute1, 1);
                    _plots[i].SetSegmentAttributesMode(true);

                    for (var j = 0; j < Datasets[i].XData.Length; j++)
                    {
                        if (j % 2 == 1)
                        {
                            var attribute2 = new ChartAttribute(attribute1.PrimaryColor.DarkenColor(),
                                attribute1.LineWidth, DashStyles.Solid, attribute1.PrimaryColor.DarkenColor());
                            _plots[i].SetSegmentAttributes(j, attribute2);
                        }
                    }
                }

                _plots[i].SetFastClipMode(0);
                AddChartObject(_plots[i]);
                // Each y axis is drawn on its own dataset's transform, so it spans only that
                // dataset's band.
                _yAxes[i] = new LinearAxis(_pTransforms[i], 1);
                _yAxes[i].SetChartObjAttributes(Datasets[i].ChartAttributes);
                _yAxes[i].SetLineWidth(1);
                AddChartObject(_yAxes[i]);
                _yAxisLabels[i] = new NumericAxisLabels(_yAxes[i]);
                // Labels are built against the current axis and recomputed after each rescale.
                _yAxisLabels[i].SetAxisLabelsFormat(3);
                _yAxisLabels[i].CalcAutoAxisLabels();
                AddChartObject(_yAxisLabels[i]);
            }

            // The x transform and axis are created after the per-dataset objects, so the axis is
            // added last.
            _pTransformX = new CartesianCoordinates(0, 0);
            _pTransformX.AutoScale(Datasets[0], 1, 0);

            if (_numPoints < 4 && UseMedianScaling)
            {
                _pTransformX.ScaleStartX = GraphType != GraphTypes.Bar ? 1 : 0;
                _pTransformX.SetScaleStopX(4);
            }

            // Bands are laid out before the first UpdateScaleAndAxes call so the transforms are
            // positioned when it scales them.
            ScaleVisibleGraphs();
            _xAxis = new LinearAxis(_pTransformX, 0);
            if (UseMedianScaling) _xAxis.AxisMinorTickLength = 0;
            AddChartObject(_xAxis);
            UpdateScaleAndAxes();
            // Set only after the first full scale pass, so until then every UpdateGraph call comes
            // back here.
            _isGraphInitialized = true;
        }

        private void OnDatasetChanged(object sender, EventArgs eventArgs)
        {
            UpdateGraph();
        }

        /// <summary>
        /// Splits VerticalProportion evenly among non-hidden datasets, stacking the bands in list
        /// order from 1/30. Hidden datasets take no band. With two visible datasets each band is
        /// 0.425 high; the first runs 0.0333 to 0.4583 and is trimmed by 10% to 0.0758–0.4158.
        /// </summary>
        private void ScaleVisibleGraphs()
        {
            if (_pTransforms == null || Datasets == null) return;

            var visibleCount = Datasets.Count(graphDataset => !graphDataset.Visibility.Equals(Visibility.Hidden));
            var topBuf = 0.1 / 3.0;
            var graphHeight = VerticalProportion / visibleCount;
            var stop = topBuf + graphHeight;

            for (var i = 0; i < Datasets.Count; i++)
            {
                if (Datasets[i].Visibility == Visibility.Hidden || _pTransforms == null || i >= _pTransforms.Length) continue;
                if(_pTransforms[i] != null)
                    _pTransforms[i].SetGraphBorderDiagonal(0.125, topBuf + graphHeight * GraphMargin, RightProportion,
                        stop - graphHeight * GraphMargin);
                topBuf += graphHeight;
                stop += graphHeight;
            }

            // The x transform spans 0.1 to 0.87 vertically, covering all the bands.
            _pTransformX?.SetGraphBorderDiagonal(0.125, GraphMargin, RightProportion, 0.87);
        }

        /// <summary>
        /// Handlers move from the old list to the new one, so datasets that were replaced no longer
        /// trigger redraws here. Clearing _min and _max forces every dataset to rescale.
        /// </summary>
        private void StackedGraphsDatasetsChanged(IList<GraphDataset> newValue, IList<GraphDataset> oldValue)
        {
            if (oldValue != null)
                foreach (var graphDataset in oldValue)
                {
                    graphDataset.VisibilityChanged -= UpdateGraph;
                    graphDataset.DatasetUpdated -= OnDatasetChanged;
                }

            if (newValue != null)
                foreach (var graphDataset in newValue)
                {
                    graphDataset.VisibilityChanged += UpdateGraph;
                    graphDataset.DatasetUpdated += OnDatasetChanged;
                }

            _min.Clear();
            _max.Clear();


            if (!_isGraphInitialized)
            {
                InitializeCharts();
                return;
            }

            // All existing objects are removed before the rebuild. UpdateGraph then runs with the
            // flag set, so it lays out bands and rescales again.
            ClearChartObjectsFromDrawingSurface();
            DeleteChartObject(_xAxis);

            for (int i = 0; i < (_plots?.Length ?? 0); i++)
            {
                if (_yAxes != null && i < _yAxes.Length) DeleteChartObject(_yAxes[i]);
                if (_yAxisLabels != null && i < _yAxisLabels.Length) DeleteChartObject(_yAxisLabels[i]);
                DeleteChartObject(_plots[i]);
            }

            InitializeCharts();
            UpdateGraph();
        }

        /// <summary>
        /// Matches the VisibilityChanged handler signature. Showing or hiding a dataset relayouts
        /// the bands and rescales.
        /// </summary>
        private void UpdateGraph(GraphDataset sender, Visibility visibility)
        {
            UpdateGraph();
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            DrawGraph();
        }

        private void UserControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (double.IsNaN(e.NewSize.Height)) return;
            // Redraws only when the height has moved more than 50 since the last redraw; width
            // changes alone never redraw. From a redraw at 400, a height of 430 is ignored and 460
            // redraws.
            if (Math.Abs(_lastSizeDraw - e.NewSize.Height) > 50)
            {
                _lastSizeDraw = e.NewSize.Height;
                DrawGraph();
            }
        }
    }
}
