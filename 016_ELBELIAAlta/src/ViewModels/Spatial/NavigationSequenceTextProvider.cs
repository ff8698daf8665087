using System.Globalization;
using DotNext.Threading;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels.Spatial;

/// <summary>
/// Supplies the label drawn on each plot: recorded sequence number for observed plots, projected
/// number for plots ahead in the navigation list, "?" for plots outside it and "..." while the list
/// is being rebuilt.
/// </summary>
public class NavigationSequenceTextProvider
{
    private readonly AsyncLazy<MapSize> _mapSize;
    private readonly INavigator _navigator;

    private readonly SemaphoreSlim _lock = new(1, 1);

    private readonly List<PlotKey> _lateInvalidationPlots = new();
    private readonly SubMapContext? _subMapContext;
    private bool _invalidatingNextPlots;

    public NavigationSequenceTextProvider(
        IMapStorageAccess storageAccess,
        INavigator navigator
    )
    {
        StorageAccess = storageAccess;
        StorageAccess.MapInfoUpdated += OnMapInfoUpdated;
        _navigator = navigator;
        if (_navigator is not null)
        {
            _navigator.PlotChanged += OnNavigatorPlotChanged;
        }

        _mapSize = new AsyncLazy<MapSize>(async _ =>
        {
            MapInfo info = await StorageAccess.CachedStorage.GetMapInfo();
            return info.MapSize;
        }, false);

        _subMapContext = storageAccess.MapContext.SubMapContext;
    }

    /// <summary>
    /// Static, so every provider instance shares one last sequence number; a rebuild in one
    /// instance changes the numbers the others print.
    /// </summary>
    private static int _lastSequenceNumber;

    public IMapStorageAccess StorageAccess { get; }

    private Dictionary<PlotKey, int?>? NextPlots { get; set; }

    public void Dispose()
    {
        NextPlots = null;

        if (_navigator is not null)
        {
            _navigator.PlotChanged -= OnNavigatorPlotChanged;
        }

        if (StorageAccess is not null)
        {
            StorageAccess.MapInfoUpdated -= OnMapInfoUpdated;
        }
    }

    /// <summary>
    /// Get the plot text given a PlotKey and Identifier If we have a sequencenumber for the plot, meaning that it has
    /// an observation in the sequence, then just return the text.
    /// </summary>
    /// <param name="plotKey">Plot key</param>
    /// <param name="currentIdentifier">Identifier of the current observer/primary observer if it differs from the plot key</param>
    /// <returns>A task containing result of string or null</returns>
    public async Task<string> GetPlotText(PlotKey plotKey, Identifier? currentIdentifier)
    {
        if (_navigator is null)
        {
            return string.Empty;
        }

        // A recorded sequence number wins over any projection, so observed plots keep their number
        // even when the navigation list is rebuilt.
        int? seqNum = await StorageAccess.CachedStorage
            .GetLatestSequenceNumber(plotKey, _navigator.NavigationOrder);
        if (seqNum is { } sequenceNumber and > 0)
        {
            Dictionary<PlotKey, int?>? nextPlots = NextPlots;
            if (nextPlots is not null && nextPlots.ContainsKey(plotKey))
            {
                // Overwrite the projected value so the dictionary agrees with what was drawn; a
                // plot absent from the list is left out of it.
                nextPlots[plotKey] = sequenceNumber;
            }

            return $"{sequenceNumber}";
        }

        // Below this only deals with plots in the sequence that haven't been observed/observed this pass yet

        if (NextPlots is null)
        {
            // No list has been built yet (or there is no navigator), so no projected numbers exist
            // and the label stays blank.
            return string.Empty;
        }

        // if we got here, we have to have a NextPlots to determine the text... if we don't
        // then nothing here has any sequence number, so the text should be empty
        PlotPosition plotPosition = new(plotKey.PlotRange, plotKey.PlotRow);

        // if it's outside the sub map context, return "" since we don't want to have any labels
        // in that area. if we don't have a subMapContext, this will be false since SubMapContext's
        // isSupported will be set to false. Otherwise we should check to see if it's within the
        // currently viewed submap
        if (SubMapInfo.IsOutSideSubMap(plotPosition, _subMapContext))
        {
            return string.Empty;
        }

        return GetSequenceNumberText(plotKey, NextPlots);
    }

    /// <summary>
    /// Convenience method to get the plot text if only the sequence key is needed
    /// </summary>
    /// <param name="plotKey"></param>
    /// <returns></returns>
    public Task<string> GetPlotText(PlotKey plotKey)
    {
        return GetPlotText(plotKey, null);
    }

    /// <summary>
    /// Quick convenience method to determine if a sequence key is in the NextPlots dictionary
    /// </summary>
    /// <param name="plotKey">PlotKey to look up</param>
    /// <returns>True if key exists in NextPlots</returns>
    public bool IsPlotInNavigationSequence(PlotKey plotKey)
    {
        Dictionary<PlotKey, int?>? nextPlots = NextPlots;
        return nextPlots is not null && nextPlots.ContainsKey(plotKey);
    }

    public event EventHandler<SpatialPlotInvalidatedEventArgs>? PlotsInvalidated;

    public async Task Reset()
    {
        await GetNextPlots(true);
    }

    private async Task GetNextPlots(bool invalidate)
    {
        if (_navigator is not null && (invalidate || NextPlots is null))
        {
            using (await _lock.WaitAsyncAsDisposable())
            {
                // While this is set, label requests return "..." and queue their plot so it can be
                // redrawn once the numbers are ready.
                _invalidatingNextPlots = true;
                // The current observer plot takes last + 1, so the first plot in the next list
                // starts at last + 2. With last = 7: current shows 8, list items show 9, 10, 11
                // and so on.
                _lastSequenceNumber = await StorageAccess.CachedStorage.GetLastSequenceNumber(_navigator.NavigationOrder);
                MapSize mapSize = await _mapSize.WithCancellation(CancellationToken.None);
                IList<PlotPosition> nextList =
                    _navigator.GetNextList(_navigator.CurrentObserverPlot, mapSize.RangesDeep * mapSize.RowsWide);

                Dictionary<PlotKey, int?> nextPlots = new();
                if (nextList is not null)
                {
                    for (int i = 0; i < nextList.Count; i++)
                    {
                        nextPlots.Add(new PlotKey(nextList[i]), i + _lastSequenceNumber + 2);
                    }
                }

                NextPlots = nextPlots;

                _invalidatingNextPlots = false;

                // Plots asked for mid-rebuild showed "..."; raising the event here makes the view
                // request them again now that real numbers exist.
                if (_lateInvalidationPlots.Count > 0)
                {
                    NotifyPlotsInvalidated(new SpatialPlotInvalidatedEventArgs(_lateInvalidationPlots.ToArray()));
                    _lateInvalidationPlots.Clear();
                }
            }
        }
        else if (_navigator is null)
        {
            NextPlots = null;
        }
    }

    private string GetSequenceNumberText(PlotKey requestedPlot,
        IReadOnlyDictionary<PlotKey, int?> nextPlots)
    {
        // The current plot is checked before the rebuild flag, so it always gets last + 1 even
        // during a rebuild.
        if (requestedPlot.PlotRange == _navigator.CurrentObserverPlot.Range &&
            requestedPlot.PlotRow == _navigator.CurrentObserverPlot.Row)
        {
            return $"{_lastSequenceNumber + 1}";
        }

        if (_invalidatingNextPlots)
        {
            _lateInvalidationPlots.Add(requestedPlot);
            return "...";
        }

        if (nextPlots.ContainsKey(requestedPlot))
        {
            return nextPlots[requestedPlot]?.ToString(CultureInfo.InvariantCulture) ?? "?";
        }

        // Reached for plots with no recorded number that are not in the navigation list: outside
        // the navigation pattern.
        return "?";
    }

    private void NotifyPlotsInvalidated(SpatialPlotInvalidatedEventArgs e)
    {
        PlotsInvalidated?.Invoke(this, e);
    }

    /// <summary>
    /// Event handler for when a pass has been added/removed from a map
    /// </summary>
    private async void OnMapInfoUpdated(object? sender, MapInfoUpdatedEventArgs e)
        => await e.HandleAsync(async () => await GetNextPlots(true));

    private async void OnNavigatorPlotChanged(object? sender, PlotChangedEventArgs e)
    {
        // A location change or a missing list needs a full rebuild; it runs on the thread pool so
        // the event handler returns at once.
        if (e.IsLocationChange || NextPlots is null)
        {
            AsyncAwaitBestPractices.SafeFireAndForgetExtensions.SafeFireAndForget(
                Task.Run(() => GetNextPlots(true)));
        }
        else if (NextPlots?.Count > 0 && _navigator is not null)
        {
            // Otherwise the list still holds, and only the last recorded number is refreshed so
            // the current plot's label advances.
            await e.HandleAsync(async () =>
            {
                 _lastSequenceNumber = await StorageAccess.CachedStorage
                    .GetLastSequenceNumber(_navigator.NavigationOrder);
            });
        }
    }
}
