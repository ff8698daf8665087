/*
 * Builds the legend shown beside the navigation map as a read-only list of styled entries. With a
 * navigator it builds its own entries: the current and next positions, a visited plot whose look
 * depends on the navigation order, a projected sequence number and a plot outside the pattern. It
 * then adds submap and filler entries only when the map context calls for them. Without a
 * navigator it reuses the elements of a default legend for the same map context. The constructor
 * builds the legend once, and CreateScreenMessage wraps this view model in a message for display.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;
using Brushes = System.Windows.Media.Brushes;

namespace ELBELIA.Alta.ViewModels.Spatial;

public sealed class NavigationSpatialLegendViewModel : SpatialLegendViewModel<NavigationSpatialLegendMessage>
{
    private static readonly string CurrentPrimaryObserverPositionDescription =
        Properties.Resource.NavigationSpatialLegend_CurrentPrimaryObserverPositionDescription_Current_position;

    private static readonly string NextPositionDescription =
        Properties.Resource.NavigationSpatialLegend_NextPositionDescription_Next_position;

    private static readonly string OutsideNavigationDescription =
        Properties.Resource.NavigationSpatialLegend_OutsideNavigationDescription_Outside_navigation_pattern;

    private static readonly string ProjectedSequenceDescription =
        Properties.Resource.NavigationSpatialLegend_ProjectedSequenceDescription_Projected_sequence_number;

    private static readonly string VisitedPositionDescription =
        Properties.Resource.NavigationSpatialLegend_VisitedPositionDescription_Visited;

    private readonly IAsyncDispatcher _dispatcher;
    private readonly bool _hasNavigator;
    private readonly MapProjectContext _mapContext;
    private readonly NavigationOrder _navigationOrder;
    private readonly SubMapContext? _subMapContext;

    public NavigationSpatialLegendViewModel(
        MapProjectContext mapContext,
        bool hasNavigator,
        NavigationOrder navigationOrder,
        IAsyncDispatcher dispatcher) : base(mapContext)
    {
        // CreateLegend reads all of these fields, so they are assigned before the call below;
        // moving the call above them would build the legend from unset values.
        _mapContext = mapContext ?? throw new ArgumentNullException(nameof(mapContext));
        _hasNavigator = hasNavigator;
        _subMapContext = mapContext.SubMapContext;
        _navigationOrder = navigationOrder;
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        CreateLegend();
    }

    public override void CreateLegend()
    {
        if (_hasNavigator)
        {
            // Only Sequential and Serpentine have a visited style; any other order throws, so a
            // new order needs a case here.
            LegendElement visitedLegendElement = _navigationOrder switch
            {
                // This should have the look of a plot you've been by, (other than the things like the
                // obstructions, planned path, etc).
                NavigationOrder.Sequential => new LegendElement(
                    new SpatialStyle(
                        Brushes.White,
                        SpatialStyleMaker.CombineObservationsOnlyColor)
                    { SampleText = "1" },
                    VisitedPositionDescription,
                    _dispatcher),
                NavigationOrder.Serpentine => new LegendElement(
                    new SpatialStyle(Brushes.Black, Colors.Tan) { SampleText = "1" },
                    VisitedPositionDescription,
                    _dispatcher),
                _ => throw new ArgumentOutOfRangeException(nameof(_navigationOrder))
            };

            // Entries are added in display order. The sample texts match the plot labels: a number
            // for visited and projected plots, and "?", which the sequence text provider returns
            // for plots not in its projected list.
            List<LegendElement> list = new()
            {
                new LegendElement(Colors.ForestGreen, CurrentPrimaryObserverPositionDescription, _dispatcher),
                new LegendElement(Colors.LightGreen, NextPositionDescription, _dispatcher),
                visitedLegendElement,
                new LegendElement(
                    new SpatialStyle(Brushes.DimGray, Colors.White)
                    {
                        SampleText = $"{9}"
                    },
                    ProjectedSequenceDescription,
                    _dispatcher),
                new LegendElement(
                    new SpatialStyle(Brushes.Red, Colors.White)
                    {
                        SampleText = "?"
                    },
                    OutsideNavigationDescription,
                    _dispatcher)
            };

            // The outside-submap entry is added only when the map context has a submap context.
            if (_subMapContext is not null)
            {
                list.Add(new LegendElement(
                    SpatialStyleMaker.OutsideSubMapColor,
                    DefaultSpatialLegendViewModel.OutsideSubmapDescription,
                    _dispatcher
                ));
            }

            // Filler maps get one extra entry for filler-only data.
            if (_mapContext.MapType == MapType.Filler)
            {
                list.Add(new LegendElement(
                    SpatialStyleMaker.FillerOnlyColor,
                    DefaultSpatialLegendViewModel.FillerDataDescription,
                    _dispatcher
                ));
            }

            LegendElements = new ReadOnlyCollection<LegendElement>(list);
        }
        else
        {
            if (_mapContext is not null)
            {
                // Builds a default legend only to copy its elements.
                DefaultSpatialLegendViewModel defaultLegend = new(null, _mapContext, _dispatcher);
                LegendElements = defaultLegend.LegendElements;
            }
        }
    }

    public override IScreenChangeMessage CreateScreenMessage()
    {
        // Uses the view-model constructor, so the message is a user-interface request.
        return new NavigationSpatialLegendMessage(this);
    }
}
