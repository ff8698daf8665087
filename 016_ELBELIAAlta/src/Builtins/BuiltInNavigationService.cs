/*
 * Standard navigation provider that builds a Navigator from harvest-setup navigation data and
 * keeps it as the current navigator. CreateNavigator carries the previous navigator's left and
 * right row boundaries into the new one and sizes it to the whole map or to the sub-map bounds.
 * For the zigzag pattern it then resets those boundaries from stored grain gage data through
 * GetNavigatorLeftAndRightBoundaries. GetCurrentNavigationData turns the current navigator's state
 * back into harvest-setup data, and Dispose drops the navigator.
 */
using Microsoft.Extensions.DependencyInjection;

using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging.Navigation;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;

using static Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

/// <summary>
/// Provides the built-in navigation service for the Melbevo software.
/// </summary>
public class BuiltInNavigationService : NavigationServiceProvider
{
    public const string ServiceName = "Standard";

    public Navigator? CurrentNavigator { get; private set; }

    public override string DisplayName => Properties.Resource.StandardNavigation;

    /// <summary>
    /// Gets whether random navigation is enabled.
    /// </summary>
    public bool EnableRandomNavigation { get; private set; }

    public override string Name => ServiceName;


    /// <summary>
    /// Gets the boundaries around the plots that have already been harvested.
    /// </summary>
    /// <param name="storage">Contains the map.</param>
    /// <param name="navigationOrder">The current navigation order.</param>
    /// <returns>Two boundaries within which the not-yet-harvested plots lie.</returns>
    public static async Task<Tuple<int, int>> GetNavigatorLeftAndRightBoundaries(IMapStorageAccess storage, NavigationOrder navigationOrder)
    {
        // The left boundary starts at the last row and the right boundary at the first, or at the
        // sub-map's end and start rows, so a boundary that is never moved stays on the far side.
        int leftBoundary = storage.MapContext.MapSize.RowsWide;
        int rightBoundary = 1;

        if (storage.MapContext.SubMapContext != null)
        {
            leftBoundary = storage.MapContext.SubMapContext.MapBounds.EndRow;
            rightBoundary = storage.MapContext.SubMapContext.MapBounds.StartRow;
        }

        int startLeft = 1;
        int startRight = storage.MapContext.MapSize.RowsWide;

        if (storage.MapContext.SubMapContext != null)
        {
            startLeft = storage.MapContext.SubMapContext.MapBounds.StartRow;
            startRight = storage.MapContext.SubMapContext.MapBounds.EndRow;
        }

        int mapBottom = 1;
        int mapTop = storage.MapContext.MapSize.RangesDeep;

        if (storage.MapContext.SubMapContext != null)
        {
            mapBottom = storage.MapContext.SubMapContext.MapBounds.StartRange;
            mapTop = storage.MapContext.SubMapContext.MapBounds.EndRange;
        }

        // Two rows are scanned at once, one inward from each edge. A boundary changes only while
        // its row has not passed it, so it is set at the first row with no data from that side.
        // For example, with rows 1 to 10 where 1 to 3 and 9 to 10 hold data, row 8 sets the right
        // boundary to 9 and row 4 sets the left to 3, giving (3, 9).
        for (int leftRow = startLeft, rightRow = startRight; leftRow <= startRight; leftRow++, rightRow--)
        {
            if (leftRow <= leftBoundary)
            {
                // Check for left boundary
                if (!await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapBottom, leftRow), RepetitiveId.None) &&
                    !await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapTop, leftRow), RepetitiveId.None) &&
                    !await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapTop, leftRow), RepetitiveId.Today) &&
                    !await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapBottom, leftRow), RepetitiveId.Today))
                {
                    leftBoundary = leftRow - 1;
                }
            }

            if (rightRow >= rightBoundary)
            {
                // Check for right boundary
                if (!await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapBottom, rightRow), RepetitiveId.None) &&
                    !await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapTop, rightRow), RepetitiveId.None) &&
                    !await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapTop, rightRow), RepetitiveId.Today) &&
                    !await storage.CachedStorage.HasAnyGrainGageData(new PlotKey(mapBottom, rightRow), RepetitiveId.Today))
                {
                    rightBoundary = rightRow + 1;
                }
            }

            // Both boundaries have moved off their starting rows, so the scan can stop. With no
            // data at all this happens on the first pass, giving (0, 11) for a 10-row map.
            if (leftBoundary < startRight && rightBoundary > startLeft)
            {
                break;
            }
        }

        return new Tuple<int, int>(leftBoundary, rightBoundary);
    }

    public override async Task<INavigator?> CreateNavigator(NavigationData data, MapProjectContext mapContext, IServiceProvider services)
    {
        // The standard service's navigation data is the harvest setup's, which carries the pattern,
        // the starting plot and the directions.
        var navigationData = (HarvestSetupNavigationData)data;
        EnableRandomNavigation = navigationData.EnableRandomNavigation;

        // Boundaries from the previous navigator are handed to the new one; on the first call both
        // are null.
        int? leftRowBoundary = null;
        int? rightRowBoundary = null;
        if (CurrentNavigator != null)
        {
            leftRowBoundary = CurrentNavigator.LeftBoundary;
            rightRowBoundary = CurrentNavigator.RightBoundary;
        }

        // Without a sub-map, the starting plot is also used as the current plot and the observer
        // position. With a sub-map, the navigator is bounded by the sub-map's start and end
        // positions and continues from the current positions stored in the data.
        if (mapContext.SubMapContext == null)
        {
            CurrentNavigator = new Navigator(new NavigationSoundPlayer(), mapContext.MapSize, navigationData.Pattern, navigationData.Observers,
                                             navigationData.NavigationOrder, navigationData.StartingPlotPosition, navigationData.StartingPlotPosition, navigationData.StartingPlotPosition,
                                                 navigationData.StartingPrimaryDirection, navigationData.StartingSecondaryDirection, leftRowBoundary, rightRowBoundary);
        }
        else
        {
            CurrentNavigator = new Navigator(
                new NavigationSoundPlayer(),
                mapContext.MapSize,
                new MapDimensions(
                    mapContext.SubMapContext.MapBounds.StartPosition,
                    mapContext.SubMapContext.MapBounds.EndPosition),
                navigationData.Pattern, navigationData.Observers,
                navigationData.NavigationOrder, navigationData.StartingPlotPosition, navigationData.CurrentPlotPosition,
                navigationData.CurrentPrimaryObserverPosition,
                navigationData.StartingPrimaryDirection,
                navigationData.StartingSecondaryDirection, leftRowBoundary, rightRowBoundary);
        }

        if (CurrentNavigator.Pattern == NavigationPattern.Zigzag)
        {
            var storage = services.GetRequiredService<IMapStorageAccess>();
            var leftAndRightBoundaries = await GetNavigatorLeftAndRightBoundaries(storage, CurrentNavigator.NavigationOrder);

            // The left value exceeds the right only when no scanned row was free of data, so the
            // scan never moved either boundary. The boundaries are then placed one row outside the
            // current observer plot and the last collector instead.
            if (leftAndRightBoundaries.Item1 > leftAndRightBoundaries.Item2)
            {
                CurrentNavigator.LeftBoundary = CurrentNavigator.CurrentObserverPlot.Row - 1;
                CurrentNavigator.RightBoundary = CurrentNavigator.CurrentCollectorPiece.LastCollector.Row + 1;
            }
            else
            {
                CurrentNavigator.LeftBoundary = leftAndRightBoundaries.Item1;
                CurrentNavigator.RightBoundary = leftAndRightBoundaries.Item2;
            }
        }

        return CurrentNavigator;
    }

    public override NavigationData DeserializeNavigationData(string serializedNavigationData)
    {
        // A null or empty string gives no navigation data instead of being deserialized.
        if (String.IsNullOrEmpty(serializedNavigationData))
        {
            return null;
        }
        else
        {
            return HarvestSetupNavigationData.Deserialize(serializedNavigationData);
        }
    }

    public override NavigationData GetCurrentNavigationData()
    {
        // Before the first CreateNavigator call, or after Dispose, there is no state to report.
        if (CurrentNavigator == null)
        {
            return null;
        }

        // The current primary collector and the current directions are stored instead of the
        // starting ones, so navigation data built from this reflects where the navigator is now.
        NavigationData navigationData = new HarvestSetupNavigationData(Name, CurrentNavigator.NavigationOrder,
                                                 CurrentNavigator.NumberOfObservers, CurrentNavigator.CurrentCollectorPiece.CurrentPrimaryCollector,
                                                 CurrentNavigator.Pattern,
                                                 CurrentNavigator.CurrentPrimaryDirection,
                                                 CurrentNavigator.CurrentSecondaryDirection, EnableRandomNavigation);
        return navigationData;
    }

    public override INavigationSetupMessage? GetSetupMessage(bool isRelocation)
    {
        // A relocation gets a message that carries this provider; a fresh setup gets a harvest
        // setup message.
        if (isRelocation)
        {
            return new NavigationRelocationMessage(this);
        }
        else
        {
            return new HarvestNavigationSetupMessage();
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Clearing the navigator makes GetCurrentNavigationData return null and means the next
        // CreateNavigator starts without carried-over boundaries.
        CurrentNavigator = null;
    }
}
