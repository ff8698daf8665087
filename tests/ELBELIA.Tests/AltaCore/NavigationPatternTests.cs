/*
 * Checks the plot order that each navigation pattern walks on small maps by stepping a Navigator
 * from its start until it reports no further location, with one or two observers and different
 * orders, secondary directions and start rows. A shared helper builds every navigator from a range
 * count, row count, pattern and start row. Other tests cover jumps off the map and walking back
 * over the same path.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using Xunit;

namespace ELBELIA.Tests.AltaCore;

/// <summary>Navigators built as the program's navigation service builds them, walked plot by plot.</summary>
public class NavigationPatternTests
{
    public NavigationPatternTests()
    {
        // xUnit builds a new instance for every test, so sounds are switched off before each one.
        NavSounds.Disable = true;
    }

    /// <summary>
    /// Starts at range 1 of the given row; the same position is passed for all three start
    /// arguments, with Up as the primary direction.
    /// </summary>
    private static Navigator NewNavigator(NavigationPattern pattern, int ranges, int rows, int observers, NavigationOrder order,
        NavigationDirection secondary, int startRow)
    {
        var start = new PlotPosition(1, startRow);
        return new Navigator(new NavigationSoundPlayer(), new MapSize(ranges, rows), pattern, observers, order,
            start, start, start, NavigationDirection.Up, secondary, null, null);
    }

    private static List<(int, int)> WalkForward(Navigator navigator)
    {
        // The start plot is recorded first, so a walk always lists at least one plot.
        var visited = new List<(int, int)> { (navigator.CurrentObserverPlot.Range, navigator.CurrentObserverPlot.Row) };
        while (navigator.MoveToNextLocation())
        {
            visited.Add((navigator.CurrentObserverPlot.Range, navigator.CurrentObserverPlot.Row));
        }

        return visited;
    }

    private static List<(int, int)> Walk(NavigationPattern pattern, int ranges, int rows, int observers = 1,
        NavigationOrder order = NavigationOrder.Harvest, NavigationDirection secondary = NavigationDirection.Right, int startRow = 1)
    {
        return WalkForward(NewNavigator(pattern, ranges, rows, observers, order, secondary, startRow));
    }

    [Fact]
    public void Serpentine_turns_back_down_the_next_row()
    {
        // Range rises along row 1, then falls along row 2.
        Assert.Equal(new[] { (1, 1), (2, 1), (3, 1), (3, 2), (2, 2), (1, 2) }, Walk(NavigationPattern.Serpentine, 3, 2));
    }

    [Fact]
    public void A_jump_the_pattern_cannot_reach_with_the_observer_reset_reports_no_piece_as_without_the_reset()
    {
        var navigator = NewNavigator(NavigationPattern.Serpentine, 3, 2, 1, NavigationOrder.Harvest, NavigationDirection.Right, 1);
        CurrentCollectorPieceChangedEventArgs? changed = null;
        navigator.CurrentCollectorPieceChanged += (_, e) => changed = e;

        // Range 4 lies beyond the three ranges of this map.
        navigator.MoveToAnyLocation(new PlotPosition(4, 1), true);

        Assert.True(changed!.IsLocationChange);
        Assert.Null(changed.Current);
    }

    [Fact]
    public void Moving_to_the_next_piece_with_no_piece_set_reports_the_end_of_the_path()
    {
        var start = new PlotPosition(2, 2);
        // The second navigator is limited to plots (2,2) to (3,3) of a 4 by 4 map; (9,1) lies
        // outside both maps.
        foreach (var navigator in new[]
        {
            NewNavigator(NavigationPattern.Serpentine, 3, 2, 1, NavigationOrder.Harvest, NavigationDirection.Right, 1),
            new Navigator(new NavigationSoundPlayer(), new MapSize(4, 4), new MapDimensions(start, new PlotPosition(3, 3)),
                NavigationPattern.Serpentine, 1, NavigationOrder.Harvest, start, start, start, NavigationDirection.Up, NavigationDirection.Right, null, null),
        })
        {
            var completed = false;
            navigator.NavigationPathCompleted += (_, _) => completed = true;
            navigator.MoveToAnyLocation(new PlotPosition(9, 1));

            Assert.False(navigator.MoveCollectorPieceNext());
            Assert.True(completed);
        }
    }

    [Fact]
    public void Circular_comes_back_down_the_far_row_and_closes_in()
    {
        // Row 1 goes forward, row 4 back, then row 2 forward and row 3 back, closing toward the
        // middle.
        Assert.Equal(new[] { (1, 1), (2, 1), (3, 1), (3, 4), (2, 4), (1, 4), (1, 2), (2, 2), (3, 2), (3, 3), (2, 3), (1, 3) },
            Walk(NavigationPattern.Circular, 3, 4));
    }

    [Fact]
    public void Sequential_starts_every_row_at_the_first_range()
    {
        Assert.Equal(new[] { (1, 1), (2, 1), (3, 1), (1, 2), (2, 2), (3, 2) }, Walk(NavigationPattern.Sequential, 3, 2));
    }

    /// <summary>
    /// With two observers each step covers two rows; only row 1 is left for the last width, so just
    /// one plot is visited per range there.
    /// </summary>
    [Fact]
    public void Sequential_harvest_steps_whole_combine_widths_and_keeps_the_observer_order()
    {
        // The combine covers rows 4-5 from the start, then 2-3 and 1 in the secondary direction.
        Assert.Equal(new[] { (1, 4), (1, 5), (2, 4), (2, 5), (1, 2), (1, 3), (2, 2), (2, 3), (1, 1), (2, 1) },
            Walk(NavigationPattern.Sequential, 2, 5, 2, NavigationOrder.Harvest, NavigationDirection.Left, 4));
    }

    [Fact]
    public void Sequential_note_taking_lays_the_observers_toward_the_secondary_direction()
    {
        // Row 5 comes before row 4 at each range: the observers are laid out toward Left.
        Assert.Equal(new[] { (1, 5), (1, 4), (2, 5), (2, 4), (1, 3), (1, 2), (2, 3), (2, 2), (1, 1), (2, 1) },
            Walk(NavigationPattern.Sequential, 2, 5, 2, NavigationOrder.NoteTaking, NavigationDirection.Left, 5));
    }

    [Fact]
    public void Sequential_walks_back_the_way_it_came()
    {
        var navigator = NewNavigator(NavigationPattern.Sequential, 3, 3, 2, NavigationOrder.Harvest, NavigationDirection.Right, 1);
        var forward = WalkForward(navigator);
        var backward = new List<(int, int)> { (navigator.CurrentObserverPlot.Range, navigator.CurrentObserverPlot.Row) };
        while (navigator.MoveToPreviousLocation())
        {
            backward.Add((navigator.CurrentObserverPlot.Range, navigator.CurrentObserverPlot.Row));
        }

        // Reversing the backward walk must give the forward walk exactly; 9 plots for 3 ranges by
        // 3 rows.
        backward.Reverse();
        Assert.Equal(9, forward.Count);
        Assert.Equal(forward, backward);
    }
}
