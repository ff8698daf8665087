/*
 * A WPF control that draws a grid of field plots through an IFieldMapper and lets the user pan by
 * dragging and pick a plot by clicking. Dependency properties supply the map size, selection, zoom
 * and spatial provider, and their change callbacks move work onto the dispatcher before touching
 * the mapper. SetMapSize creates the mapper and subscribes to its selection, zoom and redraw
 * events, and DisposeFieldMapper tears it down on unload or replacement. Scroll offsets go both
 * ways: ScrollViewer offsets are copied into the mapper on scroll, and the mapper's offsets are
 * pushed back by AdjustScrollViewer. A wireframe with edge range and row labels appears while
 * scrolling or zooming and is hidden on mouse up or after 300 ms without size, scroll or
 * zoom-range events.
 */
using System;
using System.Drawing;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AsyncAwaitBestPractices;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Core;
using DorneBex.Wpf;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace ELBELIA.Alta.Views;

/// <summary>
///     Interaction logic for GridViewSelection.xaml
/// </summary>
public partial class GridViewSelection
{
    /// <summary>
    /// Defaults to true. When false, clicks never select a plot, and every mapper-raised selection
    /// change scrolls the grid to the selected plot.
    /// </summary>
    public static readonly DependencyProperty IsPlotSelectableProperty =
        DependencyProperty.Register("IsPlotSelectable", typeof(bool), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Defaults to null, and OnMapSizeChanged maps a null value to a 999 by 999 mapper. Changing it
    /// always rebuilds the field mapper.
    /// </summary>
    public static readonly DependencyProperty MapSizeProperty =
        DependencyProperty.Register("MapSize", typeof(MapSize), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
                OnMapSizeChanged));

    /// <summary>
    /// Defaults to 999 and has no change callback.
    /// </summary>
    public static readonly DependencyProperty MaxRangeProperty =
        DependencyProperty.Register("MaxRange", typeof(int), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(999, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender, null));

    /// <summary>
    /// Defaults to 999 and has no change callback.
    /// </summary>
    public static readonly DependencyProperty MaxRowProperty =
        DependencyProperty.Register("MaxRow", typeof(int), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(999, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender, null));

    /// <summary>
    /// The default is a PlotPosition built from (1, 1). A null value is legal and clears the
    /// mapper's selection.
    /// </summary>
    public static readonly DependencyProperty SelectedPlotProperty =
        DependencyProperty.Register("SelectedPlot", typeof(PlotPosition), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(new PlotPosition(1, 1), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender,
                OnSelectedPlotChanged));

    /// <summary>
    /// Has no default value. Its callback moves the invalidation event handlers from the old
    /// provider to the new one.
    /// </summary>
    public static readonly DependencyProperty SpatialProviderProperty =
        DependencyProperty.Register("SpatialProvider", typeof(ISpatialProvider), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(OnSpatialProviderChanged));

    /// <summary>
    /// Defaults to 5.0. A new mapper copies this value when it is created in SetMapSize.
    /// </summary>
    public static readonly DependencyProperty ZoomLevelProperty =
        DependencyProperty.Register("ZoomLevel", typeof(double), typeof(GridViewSelection),
            new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender,
                OnZoomLevelChanged));

    /// <summary>
    /// <see cref="ZoomMaxProperty" />
    /// </summary>
    internal static readonly DependencyPropertyKey ZoomMaxKey =
        DependencyProperty.RegisterReadOnly("ZoomMax", typeof(double), typeof(GridViewSelection),
            new PropertyMetadata(0.0));

    /// <summary>
    /// Identifies the ZoomMax dependency property
    /// </summary>
    public static DependencyProperty ZoomMaxProperty = ZoomMaxKey.DependencyProperty;

    /// <summary>
    /// <see cref="ZoomMinProperty" />
    /// </summary>
    internal static readonly DependencyPropertyKey ZoomMinKey =
        DependencyProperty.RegisterReadOnly("ZoomMin", typeof(double), typeof(GridViewSelection),
            new PropertyMetadata(0.0));

    /// <summary>
    /// Identifies the ZoomMin dependency property
    /// </summary>
    public static DependencyProperty ZoomMinProperty = ZoomMinKey.DependencyProperty;

    /// <summary>
    /// The minimum pointer movement, in pixels on either axis, before a drag actually scrolls the
    /// view.
    /// </summary>
    private const int PanSensitivity = 5;
    /// <summary>
    /// Passed to the FieldMapper constructor together with PlotWidth as the plot dimensions.
    /// </summary>
    private const double PlotDepth = 10d;
    private const double PlotWidth = 25d;
    /// <summary>
    /// Added to every pointer position taken relative to SpatialGrid, together with
    /// _diffScrollWidth, before that position is used as a drag origin or a selection point.
    /// </summary>
    private readonly int _diffScrollHeight;
    private readonly int _diffScrollWidth;
    /// <summary>
    /// Armed by a press on the background rectangle. Cleared on mouse up or mouse leave.
    /// </summary>
    private bool _allowDrag;
    /// <summary>
    /// A one-shot flag set by ScrollToSelectedPlot. It keeps the next plain scroll event from
    /// showing the wireframe.
    /// </summary>
    private bool _disableWireFrame;
    /// <summary>
    /// Set only once a drag has moved at least PanSensitivity pixels, so the following mouse up is
    /// not treated as a click.
    /// </summary>
    private bool _dragging;
    /// <summary>
    /// The content-space point where the last pan step ended. Movement is measured from here.
    /// </summary>
    private Point _dragOrigin;
    /// <summary>
    /// Null until SetMapSize runs and again after disposal, so most members return early while it
    /// is null.
    /// </summary>
    private IFieldMapper? _fieldMapper;
    /// <summary>
    /// While true, WhenScrollingStops leaves the wireframe visible. Mouse up also requires it
    /// before a click selects a plot.
    /// </summary>
    private bool _mouseDown;
    /// <summary>
    /// The ScrollViewer offsets captured on each press.
    /// </summary>
    private Point _scrollStartOffset;

    public GridViewSelection()
    {
        // Must run first, because the event subscriptions below reference MapScrollViewer from the
        // XAML.
        InitializeComponent();

        // Consolidate ScrollViewer SizeChanged, ScrollChanged, and zoom range changes
        // into a single throttled DispatcherObservable subscription.
        Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                h => MapScrollViewer.SizeChanged += h,
                h => MapScrollViewer.SizeChanged -= h)
            .Select(e => Unit.Default)
            .Merge(Observable.FromEventPattern<ScrollChangedEventHandler, ScrollChangedEventArgs>(
                    h => MapScrollViewer.ScrollChanged += h,
                    h => MapScrollViewer.ScrollChanged -= h)
                .Select(e => Unit.Default))
            .Merge(Observable.FromEventPattern<ZoomRangeChangedEventArgs>(
                    h => ZoomRangeChanged += h,
                    h => ZoomRangeChanged -= h)
                .Select(e => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(300), ReactiveSchedulers.ThrottleScheduler)
            .ObserveOnDispatcher()
            .Subscribe(_ => WhenScrollingStops());

        // Aliased edges keep the grid lines drawn in OnRender crisp rather than anti-aliased.
        SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

        // RectBehind can only be sized against the viewport once it has loaded.
        RectBehind.Loaded += OnRectangleLoad;
        // Unloading disposes the mapper. ScrollViewerLoaded builds a new one if the control loads
        // again.
        Unloaded += WhenUnloaded;
    }

    /// <summary>
    ///     Indicates whether plots are selectable in the view
    /// </summary>
    public bool IsPlotSelectable
    {
        get => (bool)GetValue(IsPlotSelectableProperty);
        set => SetValue(IsPlotSelectableProperty, value);
    }

    /// <summary>
    ///     The dimensions of the field to be rendered by the field map control
    /// </summary>
    public MapSize MapSize
    {
        get => (MapSize)GetValue(MapSizeProperty);
        set => SetValue(MapSizeProperty, value);
    }

    /// <summary>
    ///     The maximum for the currently rendered range
    /// </summary>
    public int MaxRange
    {
        get => (int)GetValue(MaxRangeProperty);
        set => SetValue(MaxRangeProperty, value);
    }

    /// <summary>
    ///     The maximum row for the currently rendered range
    /// </summary>
    public int MaxRow
    {
        get => (int)GetValue(MaxRowProperty);
        set => SetValue(MaxRowProperty, value);
    }

    /// <summary>
    ///     The selected cell in the view
    /// </summary>
    public PlotPosition SelectedPlot
    {
        get => (PlotPosition)GetValue(SelectedPlotProperty);
        set => SetValue(SelectedPlotProperty, value);
    }

    /// <summary>
    ///     The spatial data provider backing the view
    /// </summary>
    public ISpatialProvider? SpatialProvider
    {
        get => (ISpatialProvider?)GetValue(SpatialProviderProperty);
        set => SetValue(SpatialProviderProperty, value);
    }

    /// <summary>
    ///     The current zoom level of the grid
    /// </summary>
    public double ZoomLevel
    {
        get => (double)GetValue(ZoomLevelProperty);
        set => SetValue(ZoomLevelProperty, value);
    }

    /// <summary>
    ///     The current maximum zoom level
    /// </summary>
    public double ZoomMax => (double)GetValue(ZoomMaxProperty);

    /// <summary>
    ///     The current minimum zoon level
    /// </summary>
    public double ZoomMin => (double)GetValue(ZoomMinProperty);


    /// <summary>
    /// Viewport sizes are truncated to whole pixels, for example 612.8 becomes 612.
    /// </summary>
    private int GridHeight => (int)MapScrollViewer.ViewportHeight;
    private int GridWidth => (int)MapScrollViewer.ViewportWidth;


    private void WhenUnloaded(object sender, RoutedEventArgs e)
    {
        DisposeFieldMapper();
    }

    private static void OnMapSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GridViewSelection view) return;

        // A null or non-MapSize value falls back to a 999 by 999 map. Only the mapper is rebuilt;
        // the property itself stays null.
        if (e.NewValue is not MapSize mapSize)
        {
            if (view.Dispatcher.CheckAccess()) view.SetMapSize(new MapSize(999, 999));
            else
                view.Dispatcher.BeginInvoke((Action)(() =>
                {
                    view.SetMapSize(new MapSize(999, 999));
                }));
            return;
        }
        else
        {
            if (view.Dispatcher.CheckAccess()) view.SetMapSize((MapSize)e.NewValue);
            else
                view.Dispatcher.BeginInvoke((Action)(() =>
                {
                    view.SetMapSize((MapSize)e.NewValue);
                }));
        }

        // Reached only for a real MapSize. It pushes the viewport size into the new mapper and
        // pans to the current selection.
        view.UpdateViewPortDimensions(true);
    }

    /// <summary>
    /// Tells the mapper the current viewport size, then realigns the ScrollViewer to the mapper's
    /// offsets. It optionally pans to the selected plot last, so the pan sees the new size.
    /// </summary>
    private void UpdateViewPortDimensions(bool scrollToSelectedPlot = false)
    {
        _fieldMapper?.SetViewportDimensions(GridWidth, GridHeight);
        AdjustScrollViewer();

        if (scrollToSelectedPlot) ScrollToSelectedPlot();
    }

    /// <summary>
    /// A cleared selection arrives as null through the as cast, and UpdateSelectedPlot passes that
    /// null on to the mapper and to listeners.
    /// </summary>
    private static void OnSelectedPlotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GridViewSelection view) return;

        if (view.Dispatcher.CheckAccess())
            view.UpdateSelectedPlot(e.NewValue as PlotPosition);
        else
            view.Dispatcher.BeginInvoke((Action)(() =>
            {
                view.UpdateSelectedPlot(e.NewValue as PlotPosition);
            }));
    }

    private static void OnSpatialProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not GridViewSelection view) return;

        // The old provider is detached before the new one is attached, so a replaced provider can
        // no longer invalidate this view.
        if (e.OldValue is ISpatialProvider oldProvider)
        {
            oldProvider.PlotInvalidated -= view.OnPlotInvalidated;
            oldProvider.MapInvalidated -= view.OnMapInvalidated;
        }

        if (e.NewValue is ISpatialProvider newProvider)
        {
            newProvider.PlotInvalidated += view.OnPlotInvalidated;
            newProvider.MapInvalidated += view.OnMapInvalidated;
        }

        // Any provider change drops every cached plot drawing and schedules a redraw, on the UI
        // thread when called from elsewhere.
        if (view.Dispatcher.CheckAccess()) {

            view.InvalidateMap();
            view.InvalidateVisual();
        }
        else
        {
            view.Dispatcher.BeginInvoke((Action)(() =>
            {
                view.InvalidateMap();
                view.InvalidateVisual();
            }));
        }
    }


    private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The Old and new values are the same so there is no need to do anything
        if (e.OldValue == e.NewValue) return;

        // SetZoomLevel does nothing until a mapper exists. SetMapSize later copies ZoomLevel into
        // the new mapper.
        var view = d as GridViewSelection;
        view?.SetZoomLevel((double)e.NewValue);
    }

    public void ClearSelection()
    {
        // SetCurrentValue keeps any two-way binding in place. The null flows through
        // OnSelectedPlotChanged to the mapper and to SelectedPlotChanged listeners.
        SetCurrentValue(SelectedPlotProperty, null);
    }

    public void FocusOnGrid()
    {
        SpatialGrid.Focus();
    }

    public void ScrollToSelectedPlot()
    {
        if (_fieldMapper == null) return;

        // Set before panning, so the ScrollChanged event caused by the pan does not bring up the
        // wireframe.
        _disableWireFrame = true;
        _fieldMapper.PanToSelectedPlot(false);
        AdjustScrollViewer();
    }

    public event EventHandler<PlotSelectedEventArgs>? SelectedPlotChanged;

    /// <summary>
    /// Updates the mapper's selection, then raises SelectedPlotChanged with the same value, which
    /// may be null.
    /// </summary>
    public void UpdateSelectedPlot(PlotPosition? selectedPlot = null)
    {
        _fieldMapper?.SelectPlot(selectedPlot);
        SelectedPlotChanged?.Invoke(this, new PlotSelectedEventArgs(selectedPlot));
    }

    public event EventHandler<ZoomRangeChangedEventArgs>? ZoomRangeChanged;

    /// <summary>
    /// On each render, ZoomMin is refreshed from the mapper and ZoomRangeChanged is raised with the
    /// previous minimum. Because that event feeds the 300 ms throttle, each render restarts the
    /// quiet period before the wireframe is hidden.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_fieldMapper == null) return;

        var oldMin = ZoomMin;

        SetValue(ZoomMinKey, _fieldMapper.MinZoom);

        NotifyZoomRangeChanged(oldMin, ZoomMax);

        _fieldMapper.DrawFieldMap(drawingContext, SpatialProvider);
    }

    /// <summary>
    /// Pans by the difference between the last origin and the pointer. For example, origin
    /// (100,100) and pointer (93,102) give changes of 7 and -2: 7 reaches PanSensitivity, so the
    /// view scrolls 7 right and 2 up. Smaller moves on both axes accumulate, because the origin
    /// stays put until a step is taken.
    /// </summary>
    protected void WhenMouseMove(object sender, MouseEventArgs e)
    {
        if (_fieldMapper == null) return;

        if (_allowDrag)
        {
            var position = e.GetPosition(SpatialGrid);

            var point = new Point(
                (int)position.X + _diffScrollWidth,
                (int)position.Y + _diffScrollHeight);

            var changeX = (int)_dragOrigin.X - (int)point.X;
            var changeY = (int)_dragOrigin.Y - (int)point.Y;

            if (Math.Abs(changeX) >= PanSensitivity || Math.Abs(changeY) >= PanSensitivity)
            {
                MapScrollViewer.ScrollToHorizontalOffset(MapScrollViewer.HorizontalOffset + changeX);
                MapScrollViewer.ScrollToVerticalOffset(MapScrollViewer.VerticalOffset + changeY);
                _dragging = true;

                // Resetting the origin after each step keeps every pan relative to the last
                // applied move rather than to the original press.
                _dragOrigin = new Point(position.X + _diffScrollWidth, position.Y + _diffScrollHeight);
                InvalidateVisual();
            }

            // Keeps _mouseDown set throughout a drag, so WhenScrollingStops does not hide the
            // wireframe mid-drag.
            WhenMouseDown(null, null);
        }
    }

    protected void WhenMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_fieldMapper == null) return;

        _allowDrag = false;

        // A completed drag ends here without selecting. Only a press and release with no pan
        // counts as a click.
        if (_dragging)
        {
            _dragging = false;
        }
        else
        {
            var position = e.GetPosition(SpatialGrid);

            var point = new Point(
                (int)position.X + _diffScrollWidth,
                (int)position.Y + _diffScrollHeight);

            if (IsPlotSelectable && _mouseDown)
            {
                _fieldMapper.SelectPlot(point);
                // SetCurrentValue triggers OnSelectedPlotChanged, which passes the mapper's
                // resolved plot back to it and notifies listeners.
                SetCurrentValue(SelectedPlotProperty, _fieldMapper.SelectedPlot);
            }
        }

        if (IsMouseCaptured)
            ReleaseMouseCapture();

        _mouseDown = false;

        // Releasing the button hides the wireframe straight away instead of waiting for the
        // throttled stop.
        if (_fieldMapper.DrawWireFrame)
            DisableWireFrame();

        InvalidateVisual();
    }

    /// <summary>
    /// Provider events may arrive off the UI thread, so the cache work is queued on the dispatcher.
    /// A text-only change keeps the drawing caches and clears only the text caches.
    /// </summary>
    internal void OnMapInvalidated(object? sender, SpatialMapInvalidatedEventArgs e)
    {
        Dispatcher.SafeBeginInvoke(new Action(() =>
        {
            if (_fieldMapper != null)
            {
                if (e.TextChangeOnly)
                    _fieldMapper.InvalidateTextCaches();
                else
                    _fieldMapper.InvalidateCaches();
            }
            InvalidateVisual();
        }));
    }

    /// <summary>
    /// Clears only the listed plots from the mapper's caches, then redraws.
    /// </summary>
    internal void OnPlotInvalidated(object? sender, SpatialPlotInvalidatedEventArgs e)
    {
        Dispatcher.SafeBeginInvoke(new Action(() =>
        {
            if (_fieldMapper != null)
            {
                foreach (var plot in e.InvalidatedPlots)
                    _fieldMapper.InvalidatePlot(plot);
            }
            InvalidateVisual();
        }));
    }
    /// <summary>
    /// An existing mapper is disposed and a new one is created for the given mapSize.
    /// </summary>
    internal void SetMapSize(MapSize mapSize)
    {
        // A null size is ignored and leaves any existing mapper in place.
        if (mapSize == null) return;

        // Replacing a mapper disposes it and recurses. DisposeFieldMapper nulls the field, so the
        // recursive call always takes the creation branch.
        if (_fieldMapper != null)
        {
            DisposeFieldMapper();
            SetMapSize(mapSize);
        }
        else
        {
            _fieldMapper = new FieldMapper(1, mapSize, PlotWidth, PlotDepth);
            // Events are subscribed before CreateGrid, SelectPlot and the zoom assignment run, so
            // any SelectedPlotChanged or ZoomChanged they raise reaches this view.
            SubscribeFieldMapperEvents();

            _fieldMapper.CreateGrid(true);
            // The new mapper takes over the view's current selection and zoom, so rebuilding keeps
            // both.
            _fieldMapper.SelectPlot(SelectedPlot);
            _fieldMapper.CurrentZoom = ZoomLevel;
            SetScrollRectangleSize();
        }
    }

    private void AdjustScrollViewer()
    {
        if (_fieldMapper == null) return;

        // The mapper's vertical offset is measured from the opposite end of the scroll range. For
        // example, a ScrollableHeight of 800 and a mapper offset of 200 give a ScrollViewer offset
        // of 600.
        var newOffsetY = MapScrollViewer.ScrollableHeight - _fieldMapper.ScrollVerticalOffset;
        // Scrolls only when either offset actually differs, which avoids raising further
        // ScrollChanged events for no change.
        if (
            Math.Abs(MapScrollViewer.HorizontalOffset - _fieldMapper.ScrollHorizontalOffset)
            > double.Epsilon ||
            Math.Abs(MapScrollViewer.VerticalOffset - newOffsetY) > double.Epsilon)
        {
            MapScrollViewer.ScrollToVerticalOffset(newOffsetY);
            MapScrollViewer.ScrollToHorizontalOffset(_fieldMapper.ScrollHorizontalOffset);
        }
    }

    private void DisableWireFrame()
    {
        if (_fieldMapper == null) return;

        _fieldMapper.DrawWireFrame = false;
        InvalidateVisual();

        TopRangeBorder.Visibility = Visibility.Collapsed;
        BottomRangeBorder.Visibility = Visibility.Collapsed;
        RightRowBorder.Visibility = Visibility.Collapsed;
        LeftRowBorder.Visibility = Visibility.Collapsed;
    }

    private void EnableWireframe()
    {
        if (_fieldMapper == null) return;

        _fieldMapper.DrawWireFrame = true;
        // The edge labels are refreshed before the borders become visible, so they never show
        // stale plot names.
        UpdateScrollText();

        TopRangeBorder.Visibility = Visibility.Visible;
        BottomRangeBorder.Visibility = Visibility.Visible;
        RightRowBorder.Visibility = Visibility.Visible;
        LeftRowBorder.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Handles selections made inside the mapper. A selection made by clicking with the pointer
    /// over the control is already in view, so the pan happens only when selection is disabled or
    /// the pointer is elsewhere.
    /// </summary>
    private void HandleSelectedPlotChanged(object sender, EventArgs e)
    {
        if (_fieldMapper?.SelectedPlot != null)
        {
            SetCurrentValue(SelectedPlotProperty, _fieldMapper.SelectedPlot);

            if (!IsPlotSelectable || !IsMouseOver) ScrollToSelectedPlot();
        }
    }

    private void InvalidateMap()
    {
        _fieldMapper?.InvalidateCaches();
    }

    /// <summary>
    /// Callers pass the previous value for the limit they changed and the current value for the
    /// other, so only one side of the event reports a change.
    /// </summary>
    private void NotifyZoomRangeChanged(double oldMin, double oldMax)
    {
        ZoomRangeChanged?.Invoke(
            this,
            new ZoomRangeChangedEventArgs(oldMin, ZoomMin, oldMax, ZoomMax));
    }

    /// <summary>
    /// Presses are ignored while the control is disabled. Otherwise the press records the
    /// content-space origin and arms both a drag and a click.
    /// </summary>
    private void OnMouseDownRect(object sender, MouseButtonEventArgs e)
    {
        if (!IsEnabled) return;

        var position = e.GetPosition(SpatialGrid);

        var point = new Point(
            position.X + _diffScrollWidth,
            position.Y + _diffScrollHeight);

        _dragOrigin = new Point(point.X, point.Y);
        _allowDrag = true;
        _mouseDown = true;

        _scrollStartOffset.X = MapScrollViewer.HorizontalOffset;
        _scrollStartOffset.Y = MapScrollViewer.VerticalOffset;
    }

    private void OnRectangleLoad(object sender, RoutedEventArgs e)
    {
        SetScrollRectangleSize();
    }

    /// <summary>
    /// A zoom shows the wireframe and publishes the mapper's new maximum zoom. It then resizes the
    /// scroll rectangle to the new full size before realigning the offsets against it.
    /// </summary>
    private void OnZoomChanged(object? sender, ZoomChangedEventArgs e)
    {
        EnableWireframe();

        var oldMax = ZoomMax;
        SetValue(ZoomMaxKey, e.MaxZoom);
        NotifyZoomRangeChanged(ZoomMin, oldMax);

        SetScrollRectangleSize();
        AdjustScrollViewer();
    }

    private void RecreateMap()
    {
        _fieldMapper?.CreateGrid(false);
    }

    private void ScrollViewerLoaded(object sender, RoutedEventArgs e)
    {
        // Builds a mapper, including after Unloaded disposed the previous one. SetMapSize ignores
        // a null MapSize, hence the check that follows.
        SetMapSize(MapSize);

        if (_fieldMapper == null || MapSize == null) return;

        UpdateViewPortDimensions(true);
    }

    /// <summary>
    /// RectBehind gives the ScrollViewer its scroll extent. Each side is at least the viewport
    /// size, so a 400-wide map in a 600-wide viewport gets a 600-wide rectangle and no horizontal
    /// scrolling.
    /// </summary>
    private void SetScrollRectangleSize()
    {
        if (_fieldMapper == null) return;

        RectBehind.Width = _fieldMapper.FullWidth < MapScrollViewer.ViewportWidth
            ? MapScrollViewer.ViewportWidth
            : _fieldMapper.FullWidth;

        RectBehind.Height = _fieldMapper.FullHeight < MapScrollViewer.ViewportHeight
            ? MapScrollViewer.ViewportHeight
            : _fieldMapper.FullHeight;
    }

    /// <summary>
    /// ZoomLevel is set to the value the mapper reports back, so if the mapper stores a different
    /// value the property follows it. The re-entrant OnZoomLevelChanged then finds no difference
    /// and stops.
    /// </summary>
    private void SetZoomLevel(double newValue)
    {
        if (_fieldMapper != null && Math.Abs(_fieldMapper.CurrentZoom - newValue) > double.Epsilon)
        {
            _fieldMapper.CurrentZoom = newValue;
            ZoomLevel = _fieldMapper.CurrentZoom;
        }
    }

    private void DisposeFieldMapper()
    {
        // The field is cleared before anything else, so callbacks that run meanwhile see no
        // mapper.
        var fieldMapper = _fieldMapper;
        _fieldMapper = null;

        if (fieldMapper is null) return;

        fieldMapper.SelectedPlotChanged -= HandleSelectedPlotChanged;
        fieldMapper.ZoomChanged -= OnZoomChanged;
        fieldMapper.RedrawRequested -= WhenFieldMapperRedrawRequested;

        // Dispose runs on the thread pool so the UI thread is not blocked. SafeFireAndForget
        // observes any exception it throws.
        Task.Run(() => fieldMapper.Dispose()).SafeFireAndForget();
    }

    private void SubscribeFieldMapperEvents()
    {
        // Assumes _fieldMapper was just assigned. These three subscriptions are the ones
        // DisposeFieldMapper removes.
        _fieldMapper!.SelectedPlotChanged += HandleSelectedPlotChanged;
        _fieldMapper.ZoomChanged += OnZoomChanged;
        _fieldMapper.RedrawRequested += WhenFieldMapperRedrawRequested;
    }

    private void WhenFieldMapperRedrawRequested(object? sender, EventArgs e)
    {
        // Invoke blocks the raising thread until the redraw has been queued on the UI thread.
        Dispatcher.Invoke(InvalidateVisual);
    }

    /// <summary>
    /// The top and right labels come from the highest visible plot, and the bottom and left labels
    /// from the lowest. Both pass through the provider's display names.
    /// </summary>
    private void UpdateScrollText()
    {
        if (_fieldMapper == null || SpatialProvider == null)
        {
            TopRange.Text = string.Empty;
            BottomRange.Text = string.Empty;
            RightRow.Text = string.Empty;
            LeftRow.Text = string.Empty;
            return;
        }

        var minPlot = _fieldMapper.MinimumPlotVisible;
        Tuple<string, string> minPlotInfo;
        if (minPlot != null)
        {
            try { minPlotInfo = SpatialProvider.GetDisplayPlot(new PlotKey(minPlot.Range, minPlot.Row)); }
            catch { minPlotInfo = new Tuple<string, string>(minPlot.Range.ToString(), minPlot.Row.ToString()); }
        }
        else
        {
            minPlotInfo = new Tuple<string, string>(string.Empty, string.Empty);
        }

        var maxPlot = _fieldMapper.MaximumPlotVisible;
        Tuple<string, string> maxPlotInfo;
        if (_fieldMapper.MaximumPlotVisible != null)
        {
            try { maxPlotInfo = SpatialProvider.GetDisplayPlot(new PlotKey(maxPlot!.Range, maxPlot.Row)); }
            catch { maxPlotInfo = new Tuple<string, string>(maxPlot!.Range.ToString(), maxPlot.Row.ToString()); }
        }
        else
        {
            maxPlotInfo = new Tuple<string, string>(string.Empty, string.Empty);
        }

        TopRange.Text = maxPlotInfo.Item1;
        BottomRange.Text = minPlotInfo.Item1;
        RightRow.Text = maxPlotInfo.Item2;
        LeftRow.Text = minPlotInfo.Item2;
    }

    /// <summary>
    /// Also called by WhenMouseMove with null arguments during a drag.
    /// </summary>
    private void WhenMouseDown(object? sender, MouseButtonEventArgs? e)
    {
        _mouseDown = true;
    }

    private void WhenMouseLeave(object? sender, MouseEventArgs e)
    {
        // Acts only while a press is in progress. Leaving mid-press ends the drag without
        // selecting anything.
        if (!_mouseDown) return;
        if (_fieldMapper == null) return;

        _allowDrag = false;

        if (_dragging) _dragging = false;

        if (IsMouseCaptured) ReleaseMouseCapture();

        _mouseDown = false;

        if (_fieldMapper.DrawWireFrame)
            DisableWireFrame();

        InvalidateVisual();
    }

    /// <summary>
    /// Content or viewport size changes only resynchronize the mapper, without touching the
    /// wireframe. Plain user scrolling shows the wireframe unless ScrollToSelectedPlot caused it.
    /// </summary>
    private void WhenScrollChanges(object sender, ScrollChangedEventArgs e)
    {
        if (_fieldMapper == null) return;

        var scrollContentChanged = false;
        if (Math.Abs(e.ExtentHeightChange) > 0 ||
            Math.Abs(e.ExtentWidthChange) > 0)
        {
            AdjustScrollViewer();
            scrollContentChanged = true;
        }

        if (Math.Abs(e.ViewportHeightChange) > 0 ||
            Math.Abs(e.ViewportWidthChange) > 0)
        {
            UpdateViewPortDimensions();
            scrollContentChanged = true;
        }

        if (scrollContentChanged)
        {
            // Offsets are rounded up to whole pixels before reaching the mapper, so 12.3 becomes
            // 13.
            _fieldMapper.ScrollHorizontalOffset = (int)Math.Ceiling(MapScrollViewer.HorizontalOffset);
            _fieldMapper.ScrollVerticalOffset = (int)Math.Ceiling(MapScrollViewer.VerticalOffset);

            InvalidateVisual();
            return;
        }

        if (!_disableWireFrame) EnableWireframe();
        else _disableWireFrame = false;

        _fieldMapper.ScrollHorizontalOffset = (int)Math.Ceiling(MapScrollViewer.HorizontalOffset);
        _fieldMapper.ScrollVerticalOffset = (int)Math.Ceiling(MapScrollViewer.VerticalOffset);
        InvalidateVisual();
    }

    /// <summary>
    /// Runs once size, scroll and zoom-range events have paused for 300 ms. It leaves the wireframe
    /// up while the button is still held.
    /// </summary>
    private void WhenScrollingStops()
    {
        if (_fieldMapper == null || _mouseDown || !_fieldMapper.DrawWireFrame)
            return;

        DisableWireFrame();
    }
}
