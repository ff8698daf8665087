/*
 * Checks that the navigator manager exposes one wrapper object whose behaviour follows whichever
 * pattern navigator is activated. Deactivation is expected to reset the wrapper and dispose the
 * navigation service. A second test gives the built-in navigation service a four-row map in which
 * rows 1 to 3 hold grain gage data, and reads back the left and right boundaries it computes for
 * harvest order. The constructor turns navigation sounds off through a static switch that every
 * test in the process shares.
 */
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Plugins.Services;
using ELBELIA.Tests.Plugins;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Session;

/// <summary>The navigator manager hands out the activated pattern navigator behind one stable wrapper.</summary>
public class NavigatorManagerTests
{
    /// <summary>A navigation service that owns resources.</summary>
    public interface IDisposableNavigationService : INavigationServiceProvider, IDisposable
    {
    }

    public NavigatorManagerTests()
    {
        NavSounds.Disable = true;
    }

    [Fact]
    public async Task Activated_pattern_navigator_drives_the_wrapper_until_deactivated()
    {
        using var manager = new NavigatorManager(NullLoggerFactory.Instance);
        var wrapper = manager.Navigator;
        var changes = 0;
        manager.NavigatorChanged += (_, _) => changes++;
        PlotChangedEventArgs? plotChanged = null;
        wrapper.PlotChanged += (_, e) => plotChanged = e;
        Assert.False(manager.IsNavigatorActive);

        var start = new PlotPosition(1, 1);
        // A 3 by 2 serpentine navigator that starts at (1,1) heading up. Its first step is
        // expected to move the observer to (2,1).
        var navigator = new Navigator(new NavigationSoundPlayer(), new MapSize(3, 2), NavigationPattern.Serpentine, 1, NavigationOrder.Harvest,
            start, start, start, NavigationDirection.Up, NavigationDirection.Right, null, null);
        var service = Fake<IDisposableNavigationService>.Create();
        // Activation is expected to raise NavigatorChanged once, and to raise a location-change
        // PlotChanged for the start plot through the wrapper.
        await manager.ActivateNavigator(service, null, navigator);

        Assert.True(manager.IsNavigatorActive);
        Assert.Same(wrapper, manager.Navigator);
        Assert.Same(service, manager.ActiveNavigationService);
        Assert.Equal(1, changes);
        Assert.Equal(NavigationPattern.Serpentine, wrapper.Pattern);
        Assert.True(plotChanged!.IsLocationChange);
        Assert.Equal(start, plotChanged.CurrentObserverPlot);

        Assert.True(await wrapper.MoveToNextLocation());
        Assert.Equal(new PlotPosition(2, 1), wrapper.CurrentObserverPlot);
        Assert.Equal(new PlotPosition(2, 1), plotChanged.CurrentObserverPlot);
        // A step along the pattern reports a plot change that is not a location change.
        Assert.False(plotChanged.IsLocationChange);

        manager.DeactivateNavigator();

        Assert.False(manager.IsNavigatorActive);
        Assert.Null(manager.ActiveNavigationService);
        Assert.Equal(NavigationOrder.ScanThenResult, wrapper.NavigationOrder);
        // Deactivation disposes the service, and that is the only call the service receives.
        Assert.Equal(new[] { nameof(IDisposable.Dispose) }, Fake<IDisposableNavigationService>.Of(service).Calls);
    }

    [Fact]
    public async Task An_unharvested_last_row_lies_between_the_zigzag_boundaries()
    {
        // Rows 1 to 3 of a four-row map hold grain gage data; row 4 does not.
        var storage = Fake<IGeoMapStorage>.Create((m, a) => m.Name == nameof(IGeoMapStorage.HasAnyGrainGageData)
            ? Task.FromResult(((PlotKey)a[0]).PlotRow < 4) : null);
        var access = Fake<IMapStorageAccess>.Create((m, _) => m.Name switch
        {
            "get_MapContext" => new MapProjectContext("Field", new MapSize(2, 4), MapType.RangeRow),
            "get_CachedStorage" => storage,
            _ => null,
        });

        var boundaries = await BuiltInNavigationService.GetNavigatorLeftAndRightBoundaries(access, NavigationOrder.Harvest);

        // With row 4 lacking data, the boundaries come out as 3 and 5, which bracket that row.
        Assert.Equal(3, boundaries.Item1);
        Assert.Equal(5, boundaries.Item2);
    }
}
