/*
 * Draws a stack of line charts, one band per GraphDataset, on a ChartView from the QuinnCurtis
 * chart library. Each dataset gets its own coordinate transform, y axis and labels, and a separate
 * transform carries the shared x axis. Setting Datasets unhooks the old datasets'
 * VisibilityChanged and DatasetUpdated events, hooks the new ones and rebuilds the chart objects
 * through InitializeCharts. Visibility changes, data updates, PercentDisplayed and
 * UseMedianScaling go through UpdateGraph, which lays out the visible bands with
 * ScaleVisibleGraphs and then refits ranges and axes in UpdateScaleAndAxes. The load and
 * size-change handlers go through DrawGraph, which builds the chart on first use and otherwise
 * calls UpdateGraph.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELBELIA.Alta.Graphing;
using com.quinncurtis.chart2dwpf;

namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// Interaction logic for HarvestGraph.xaml
    /// </summary>
    public partial class HarvestGraph : UserControl
    {
        /// <summary>
        /// Fraction of each band's height left empty at both edges of its plot area; it is also the
        /// lower edge of the x transform's area.
        /// </summary>
        private const double GraphMargin = 0.1;
        /// <summary>
        /// Right edge of each plot area as a fraction of the view width; the left edge is fixed at
        /// 1/8.
        /// </summary>
        private const double RightProportion = 0.97;
        /// <summary>
        /// Total share of the view height, split equally among the bands of datasets that are not
        /// Collapsed.
        /// </summary>
        private const double VerticalProportion = 0.85;
        /// <summary>
        /// Height at the last size-triggered redraw. It starts at 0, so the first height above 50
        /// causes a draw.
        /// </summary>
        private double _lastSizeDraw;
        /// <summary>
        /// Point count of the first dataset. Every dataset must match it before UpdateScaleAndAxes
        /// rescales anything.
        /// </summary>
        private int _numPoints;
        /// <summary>
        /// The plot, transform, axis and label arrays use the same index as Datasets and are
        /// rebuilt together by InitializeCharts.
        /// </summary>
        private SimplePlot[] _plots;
        private CartesianCoordinates[] _pTransforms;
        /// <summary>
        /// Transform used only by the shared x axis and its labels, scaled from the first dataset.
        /// </summary>
        private CartesianCoordinates _pTransformX;
        private LinearAxis _xAxis;
        private NumericAxisLabels _xAxisLab;
        private LinearAxis[] _yAxes;
        private NumericAxisLabels[] _yAxexLabs;

        #region Dependancy Properties
        /// <summary>
        /// Percentage of the newest points to show, 100 by default. UpdateScaleAndAxes turns it
        /// into a point count and, under median scaling, into an x start.
        /// </summary>
        public double PercentDisplayed
        {
            get => (double) GetValue(PercentDisplayedProperty);
            set => SetValue(PercentDisplayedProperty, value);
        }
        public ObservableCollection<GraphDataset> Datasets
        {
            get => (ObservableCollection<GraphDataset>)GetValue(DatasetsProperty);
            set => SetValue(DatasetsProperty, value);
        }
        public Brush BackgroundColor
        {
            get => (Brush)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }
        /// <summary>
        /// A change rescales through UpdateGraph without rebuilding chart objects.
        /// </summary>
        public static readonly DependencyProperty PercentDisplayedProperty = DependencyProperty.Register(
            "PercentDisplayed", typeof(double), typeof(HarvestGraph), new PropertyMetadata(100.0, OnPercentDisplayedChanged));

        /// <summary>
        /// Only assigning a new collection instance triggers the rebuild, because this class
        /// subscribes to no collection-change event.
        /// </summary>
        public static readonly DependencyProperty DatasetsProperty = DependencyProperty.Register(
            "Datasets", typeof(ObservableCollection<GraphDataset>), typeof(HarvestGraph), new PropertyMetadata(new ObservableCollection<GraphDataset>(), OnDatasetsChanged));

        /// <summary>
        /// AffectsRender makes WPF re-render the control when the value changes.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register(
            "BackgroundColor", typeof(Brush), typeof(HarvestGraph), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion
        public HarvestGraph()
        {
            InitializeComponent();
            // Keeps chart drawing inside the control's bounds.
            ClipToBounds = true;
        }

        private static void OnDatasetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HarvestGraph harvestGraph)
            {
                // Passes both collections so the dataset event handlers can move from the old
                // datasets to the new ones.
                harvestGraph.HarvestGraphDatasetsChanged((ObservableCollection<GraphDataset>) e.NewValue, (ObservableCollection<GraphDataset>) e.OldValue);
            }
        }
        /// <summary>
        /// Only rescales. The x-axis minor-tick setting that depends on UseMedianScaling is applied
        /// only when InitializeCharts builds the axes.
        /// </summary>
        private static void OnMedianScalingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HarvestGraph harvestGraph)
            {
                harvestGraph.UpdateGraph();
            }
        }
        private static void OnPercentDisplayedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HarvestGraph harvestGraph)
            {
                harvestGraph.UpdateGraph();
            }
        }
        /// <summary>
        /// Builds the chart on first use, then lays out bands and refits ranges. When no chart
        /// exists and Datasets is empty, InitializeCharts creates nothing and the call does nothing
        /// more.
        /// </summary>
        public void UpdateGraph()
        {
            if (ChartView == null)
            {
                InitializeCharts();
                if (ChartView != null)
                {
                    ChartView.UpdateDraw();
                    ChartView.InvalidateVisual();
                }
            }
            if (ChartView != null)
            {
                // Band positions are recomputed on each call because the number of shown datasets
                // may have changed.
                ScaleVisibleGraphs();
                UpdateScaleAndAxes();
            }
        }

        /// <summary>
        /// Refits every visible dataset's x and y range and its axes, then redraws. It returns
        /// early when dataset lengths differ or there are fewer than 2 points. With
        /// UseMedianScaling, the y range is limited around the median of the displayed window.
        /// </summary>
        public void UpdateScaleAndAxes()
        {
            if (Datasets != null && Datasets.Count > 0)
            {
                _numPoints = Datasets.First().NumberDatapoints;
                //we skip data that isn't the right length
                if (Datasets.Any(dataset => _numPoints != dataset.NumberDatapoints))
                {
                    return;
                }

                // quit if no data
                if (_numPoints < 2)
                {
                    return;
                }


                // Example: 50 points at 25% gives nDispPoints 12 and medianDisplayPercentage 12.5.
                // The fractional half point is kept for the x start and the interpolated edge
                // value. A window of fewer than 4 points is raised to 4.
                int nDispPoints = ((int) (_numPoints * PercentDisplayed / 100));
                double medianDisplayPercentage = (_numPoints * PercentDisplayed / 100);
                if (nDispPoints < 4)
                {
                    nDispPoints = 4;
                    medianDisplayPercentage = 4;
                }

                // Under median scaling the x start moves to the window start, for example 50 -
                // 12.5 + 1 = 38.5, so only the newest points show. With fewer than 4 points the x
                // range is fixed at 1 to 4.
                _pTransformX.AutoScale(Datasets[0], 0, 1);
                if (_numPoints < 4 && UseMedianScaling)
                {
                    _pTransformX.SetScaleStartX(1);   //could also beset to 4
                    _pTransformX.SetScaleStopX(4);
                }
                else if (UseMedianScaling)
                {
                    _pTransformX.SetScaleStartX(_numPoints - medianDisplayPercentage + 1);
                }

                // The second bound keeps the index inside the arrays if Datasets has more entries
                // than InitializeCharts built for.
                for (int i = 0; i < Datasets.Count && i < _plots.Length; i++)
                {
                    // A Collapsed dataset loses its plot, labels and axis from the view. The else
                    // branch puts them back once the dataset is shown again.
                    if (Datasets[i].Visibility == Visibility.Collapsed || _plots[i] == null ||
                        _pTransforms[i] == null)
                    {
                        ChartView.DeleteChartObject(_plots[i]);
                        ChartView.DeleteChartObject(_yAxexLabs[i]);
                        ChartView.DeleteChartObject(_yAxes[i]);
                    }
                    else
                    {
                        var dataset = Datasets[i].GetYDataList();
                        // The trio is re-added only when the plot is absent from the view, so a
                        // shown dataset is never added twice; the line width is reapplied at the
                        // same time.
                        if (!ChartView.GetChartObjectsArrayList().Contains(_plots[i]))
                        {
                            _plots[i].SetLineWidth(Datasets[i].ChartAttributes.LineWidth);
                            ChartView.AddChartObject(_plots[i]);
                            ChartView.AddChartObject(_yAxexLabs[i]);
                            ChartView.AddChartObject(_yAxes[i]);
                        }

                        // Same x rule as the shared transform, using this dataset's count, which
                        // equals _numPoints after the length check.
                        _pTransforms[i].AutoScale(Datasets[i], 0, 1);
                        if (_numPoints < 4 && UseMedianScaling)
                        {
                            _pTransforms[i].SetScaleStartX(1);   //could also beset to 4
                            _pTransforms[i].SetScaleStopX(4);
                        }
                        else if (UseMedianScaling)
                        {
                            _pTransforms[i].SetScaleStartX(Datasets[i].NumberDatapoints - medianDisplayPercentage + 1);
                        }

                        if (UseMedianScaling)
                        {
                            // Starting at the opposite extremes lets the first collected value set
                            // both bounds. If nothing is collected, max stays below min and no y
                            // range is set further down.
                            double min = double.MaxValue;
                            double max = double.MinValue;
                            List<double> displayedDataset = new List<double>();
                            double disparity = Datasets[i].MaximumDisparity * DisparityCompensation;
                            // Walks the last nDispPoints values. Indexes below zero are skipped
                            // when 4 points are forced on a shorter dataset.
                            for (int j = dataset.Count - nDispPoints; j < dataset.Count; j++)
                            {
                                if (j >= 0)
                                {
                                    //min and max for traditional scaling
                                    var val = Datasets[i].YData[j];
                                    displayedDataset.Add(val);
                                    if (Datasets[i].YData[j] < min)
                                    {
                                        min = val;
                                    }

                                    if (Datasets[i].YData[j] > max)
                                    {
                                        max = val;
                                    }
                                }
                            }

                            // Adds the value at the fractional window start by linear
                            // interpolation between the point just outside the window (q1) and the
                            // first point inside it (q2). Example: 12.5 vs 12 with y1 10 and y2 20
                            // gives 20 - 0.5 × 10 = 15. A null entry skips this step.
                            if (nDispPoints >= 4 && dataset.Count - nDispPoints > 0)
                            {
                                var q1 = dataset[dataset.Count - nDispPoints - 1];
                                var q2 = dataset[dataset.Count - nDispPoints];
                                if (q1 != null && q2 != null)
                                {
                                    double y1 = q1.Value;
                                    double y2 = q2.Value;
                                    double yInterp = y2 - (medianDisplayPercentage - nDispPoints) * (y2 - y1);
                                    if (yInterp > max)
                                    {
                                        max = yInterp;
                                    }

                                    if (yInterp < min)
                                    {
                                        min = yInterp;
                                    }
                                }
                            }

                            // When the spread exceeds the allowed disparity, the y range is cut to
                            // a window of that height around the median, which is the upper middle
                            // value for an even count. Example: disparity 10, min 0, max 100 and
                            // median 50 give 45 to 55. With median 98 the window would pass max by
                            // 3, so that excess is moved below: 90 to 100.
                            if (max - min > disparity)
                            {
                                displayedDataset.Sort();
                                var centerIndex = displayedDataset.Count / 2;
                                var centerValue = displayedDataset[centerIndex];
                                double compensation = 0;
                                if (centerValue + disparity / 2 > max)
                                {
                                    compensation = centerValue + disparity / 2 - max;
                                }
                                else
                                {
                                    max = centerValue + disparity / 2;
                                }

                                // If the window also passes the real minimum, the summed excess is
                                // split: three quarters are added above max and one quarter below
                                // min.
                                if (centerValue - disparity / 2 < min)
                                {
                                    compensation += min - (centerValue - disparity / 2);
                                    max += compensation / 2 + compensation / 4;
                                    min -= (compensation / 4);
                                }
                                else
                                {
                                    min = centerValue - disparity / 2 - (compensation);
                                }
                            }

                            // A range under 1 gets a fixed 0.25 pad on each side. A larger range
                            // gets 5% of each bound's magnitude, unless both bounds agree to four
                            // decimals. Example: 45 to 55 becomes 42.75 to 57.75.
                            if (max >= min)
                            {
                                if (Math.Abs(max - min) < 1)
                                {
                                    _pTransforms[i].SetScaleStartY(min - 0.25);
                                    _pTransforms[i].SetScaleStopY(max + 0.25);
                                }
                                else
                                {
                                    if (Math.Round(min, 4) != Math.Round(max, 4))
                                    {
                                        _pTransforms[i].SetScaleStartY(min - Math.Abs(min * 0.05));
                                        _pTransforms[i].SetScaleStopY(max + Math.Abs(max * 0.05));
                                    }
                                }
                            }
                        }

                        // Axis ticks and labels are recalculated from the transform just set, so
                        // they follow the new range.
                        _yAxes[i].CalcAutoAxis();
                        _yAxexLabs[i].CalcAutoAxisLabels();
                    }
                }

                _xAxis.CalcAutoAxis();
                _xAxisLab.CalcAutoAxisLabels();

                try
                {
                    ChartView.UpdateDraw();
                    ChartView.InvalidateVisual();
                }
                catch (Exception)
                {
                    //throws an exception when traversing down a drive with files on it - issue with ChartView.cs in CreateChartImage()
                }
            }
        }
        #region Events
        /// <summary>
        /// Removes all chart objects from the previous build before the datasets are swapped, then
        /// rebuilds and rescales.
        /// </summary>
        private void HarvestGraphDatasetsChanged(ObservableCollection<GraphDataset> newValue, ObservableCollection<GraphDataset> oldValue)
        {
            if (ChartView != null)
            {
                ChartView.ClearChartObjectsFromDrawingSurface();
                ChartView.DeleteChartObject(_xAxis);
                ChartView.DeleteChartObject(_xAxisLab);
                // _plots is null before the first build, and the loop condition covers that.
                for (int i = 0; _plots != null && i < _plots.Length; i++)
                {
                    ChartView.DeleteChartObject(_yAxes[i]);
                    ChartView.DeleteChartObject(_yAxexLabs[i]);
                    ChartView.DeleteChartObject(_plots[i]);
                }
            }


            if (oldValue != null)
            {
                foreach (var dataset in oldValue)
                {
                    // Unhooking stops replaced datasets from redrawing this graph.
                    dataset.VisibilityChanged -= UpdateGraph;
                    dataset.DatasetUpdated -= OnDatasetChanged;
                }
            }

            if (newValue != null)
            {
                foreach (var dataset in newValue)
                {
                    dataset.VisibilityChanged += UpdateGraph;
                    dataset.DatasetUpdated += OnDatasetChanged;
                }
            }

            // InitializeCharts already ends with UpdateScaleAndAxes, so UpdateGraph repeats layout
            // and scaling on the new objects.
            InitializeCharts();
            UpdateGraph();
        }

        /// <summary>
        /// Builds a new ChartView with the control's background and border. For each dataset it
        /// then adds a transform, a line plot, a y axis and its labels to the view, followed by the
        /// x transform, axis and labels. It does nothing when Datasets is null or empty, which
        /// leaves any earlier chart in place.
        /// </summary>
        private void InitializeCharts()
        {
            if (Datasets != null && Datasets.Count > 0)
            {
                // Clears the previous view's drawing surface before the property is replaced.
                ChartView?.ClearChartObjectsFromDrawingSurface();

                ChartView = new ChartView
                {
                    Background = Background,
                    BorderBrush = BorderBrush,
                    BorderThickness = BorderThickness
                };
                _numPoints = Datasets.First().NumberDatapoints;
                _pTransforms = new CartesianCoordinates[Datasets.Count];
                _yAxes = new LinearAxis[Datasets.Count];
                _yAxexLabs = new NumericAxisLabels[Datasets.Count];
                _plots = new SimplePlot[Datasets.Count];
                for (var i = 0; i < Datasets.Count; i++)
                {
                    _pTransforms[i] = new CartesianCoordinates();
                    _pTransforms[i].AutoScale(Datasets[i], 1, 1);
                    if (_numPoints < 4 && UseMedianScaling)
                    {
                        _pTransforms[i].SetScaleStartX(1);   //could also beset to 4
                        _pTransforms[i].SetScaleStopX(4);
                    }

                    _plots[i] = new SimpleLinePlot(_pTransforms[i], Datasets[i], Datasets[i].ChartAttributes);
                    _plots[i].SetFastClipMode(0);
                    ChartView.AddChartObject(_plots[i]);

                    _yAxes[i] = new LinearAxis(_pTransforms[i], 1);
                    _yAxes[i].SetChartObjAttributes(Datasets[i].ChartAttributes);
                    _yAxes[i].SetLineWidth(1);
                    ChartView.AddChartObject(_yAxes[i]);


                    _yAxexLabs[i] = new NumericAxisLabels(_yAxes[i]);
                    _yAxexLabs[i].SetTextFont(TheFont);
                    _yAxexLabs[i].SetAxisLabelsFormat(3);
                    _yAxexLabs[i].CalcAutoAxisLabels();
                    ChartView.AddChartObject(_yAxexLabs[i]);
                }

                _pTransformX = new CartesianCoordinates(0, 0);
                _pTransformX.AutoScale(Datasets[0], 1, 0);

                if (_numPoints < 4 && UseMedianScaling)
                {
                    _pTransformX.SetScaleStartX(1);   //could also beset to 4
                    _pTransformX.SetScaleStopX(4);
                }

                // Band layout runs once all per-dataset transforms exist.
                ScaleVisibleGraphs();

                _xAxis = new LinearAxis(_pTransformX, 0);
                // Under median scaling the x axis has no minor ticks. This is set only here, at
                // build time.
                if (UseMedianScaling)
                {
                    _xAxis.AxisMinorTickLength = 0;
                }

                ChartView.AddChartObject(_xAxis);

                _xAxisLab = new NumericAxisLabels(_xAxis);
                _xAxisLab.SetTextFont(TheFont);
                // X labels are shown as whole numbers.
                _xAxisLab.AxisLabelsDecimalPos = 0;
                ChartView.AddChartObject(_xAxisLab);

                // Ranges and axes are fitted once all objects are in the view.
                UpdateScaleAndAxes();
            }
        }

        private void OnDatasetChanged(object sender, EventArgs e)
        {
            UpdateGraph();
        }


        /// <summary>
        /// Splits VerticalProportion equally among datasets that are not Collapsed and places their
        /// plot areas one after another from 1/30 in dataset order, trimming GraphMargin of each
        /// band at both edges. Example with two shown: each band is 0.425 high, the first plot
        /// spans about 0.076 to 0.416 and the second about 0.501 to 0.841. A Collapsed dataset
        /// keeps its previous area but takes no band.
        /// </summary>
        private void ScaleVisibleGraphs()
        {
            if (_pTransforms == null)
            {
                return;
            }
            int numShown = Datasets.Count(graphDataset => !(graphDataset.Visibility == Visibility.Collapsed));
            double heightMargin = 1.0 / 30.0;
            var height = VerticalProportion / numShown;
            double lastBottom = heightMargin;
            double lastTop = lastBottom + height;
            for (int i = 0; i < Datasets.Count; i++)
            {
                if (Datasets[i].Visibility != Visibility.Collapsed && i < _pTransforms.Count())
                {

                    if (_pTransforms[i] != null)
                    {
                        _pTransforms[i].SetGraphBorderDiagonal(1.0/8, lastBottom + height * GraphMargin, RightProportion, lastTop - height * GraphMargin);
                    }
                    lastBottom += height;
                    lastTop += height;
                }
            }
            // The x transform gets one fixed area, from 0.1 to 0.87 of the height, whatever the
            // number of bands.
            _pTransformX?.SetGraphBorderDiagonal(1.0 / 8, GraphMargin, RightProportion, 0.87);
           
        }
        #endregion

        /// <summary>
        /// Matches the VisibilityChanged handler signature. The arguments are ignored and a full
        /// update runs.
        /// </summary>
        private void UpdateGraph(GraphDataset sender, Visibility visibility)
        {
            UpdateGraph();
        }

        /// <summary>
        /// Multiplier applied to each dataset's MaximumDisparity. It starts from view height / 450,
        /// damped by 0.8 above 1 and raised by 1.6 below 1, and the result stays on the same side
        /// of 1 (1.01 or 0.99). Examples: height 900 gives 1.6, 225 gives 0.8, and 400 gives 1.42,
        /// which is clamped to 0.99. The result is then ×1.66 for one visible dataset, ×1.33 for
        /// two, ×1 for three or more, and a plain 1 when none are visible.
        /// </summary>
        private double DisparityCompensation
        {
            get
            {
                // Counts only Visible datasets, so Hidden ones are left out here even though
                // ScaleVisibleGraphs gives them a band.
                var visibleCount = Datasets.Count(dataset => dataset.Visibility == Visibility.Visible);
                var wiggleRoom = ChartView.ActualHeight / 450; //marks in center of discontinuity becoming clear
                if (wiggleRoom > 1)
                {
                    wiggleRoom *= .8;
                    if (wiggleRoom < 1)
                    {
                        wiggleRoom = 1.01;
                    }
                }
                else
                {
                    wiggleRoom *= 1.6;
                    if (wiggleRoom > 1)
                    {
                        wiggleRoom = .99;
                    }
                }
                if (visibleCount >= 3)
                {
                    return 1 * wiggleRoom;
                }
                if (visibleCount == 2)
                {
                    return 1.33  * wiggleRoom;
                }
                if (visibleCount == 1)
                {
                    return 1.66 * wiggleRoom;
                }
                return 1;
            }
        }

        /// <summary>
        /// One font shared by all axis labels; the font name is marked as not localizable.
        /// </summary>
        [System.ComponentModel.Localizable(false)]
        public static readonly ChartFont TheFont = new ChartFont("Microsoft Sans Serif", 12.0, FontStyles.Normal);
        /// <summary>
        /// Holds the chart built by InitializeCharts. UpdateGraph and DrawGraph treat null as the
        /// signal to build.
        /// </summary>
        public ChartView ChartView
        {
            get => (ChartView) GetValue(ChartViewProperty);
            set => SetValue(ChartViewProperty, value);
        }

        public static DependencyProperty ChartViewProperty = DependencyProperty.Register(
            "ChartView", typeof(ChartView), typeof(HarvestGraph), new PropertyMetadata(null));

        /// <summary>
        /// Get and set if median style scaling should be applied.
        /// </summary>
        public bool UseMedianScaling
        {
            get => (bool) GetValue(UseMedianScalingProperty);
            set => SetValue(UseMedianScalingProperty, value);
        }

        /// <summary>
        /// Defaults to true; a change rescales through UpdateGraph.
        /// </summary>
        public static DependencyProperty UseMedianScalingProperty = DependencyProperty.Register(
            "UseMedianScaling", typeof(bool), typeof(HarvestGraph), new PropertyMetadata(true, OnMedianScalingChanged));

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            DrawGraph();
        }

        /// <summary>
        /// The first call builds and paints the chart; later calls only rescale.
        /// </summary>
        private void DrawGraph()
        {
            if (ChartView == null)
            {
                InitializeCharts();
                if (ChartView != null)
                {
                    ChartView.UpdateDraw();
                    ChartView.InvalidateVisual();
                }
            }
            else
            {
                UpdateGraph();
            }
        }

        private void UserControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height == Double.NaN)
            {
                return;
            }
            // Redraws only when the height has moved more than 50 since the last size-triggered
            // draw, for example from 0 to 300 but not from 300 to 340.
            if (Math.Abs(_lastSizeDraw - e.NewSize.Height) > 50)
            {
                _lastSizeDraw = e.NewSize.Height;
                DrawGraph();
            }
        }
    }
}
