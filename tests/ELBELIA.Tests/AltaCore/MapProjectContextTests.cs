/*
 * Checks that a map context starts with no sub-map and, once one is attached, gives the sub-map's
 * name, inclusive absolute bounds, derived size and its outside test.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using Xunit;

namespace ELBELIA.Tests.AltaCore;

/// <summary>The open map's context as the program reads it: the attached sub-map's identity and bounds.</summary>
public class MapProjectContextTests
{
    [Fact]
    public void An_attached_sub_map_gives_its_name_and_inclusive_absolute_bounds()
    {
        var context = new MapProjectContext("Trial", new MapSize(10, 8), MapType.RangeRow);
        Assert.Null(context.SubMapContext);

        context.AttachSubmap(new SubMapInfo("East", SubMapType.RangeRow, new PlotPosition(3, 2), new PlotPosition(5, 6)));

        var sub = context.SubMapContext;
        Assert.Equal("East", sub.Identifier.Value);
        Assert.Equal((3, 2, 5, 6), (sub.MapBounds.StartRange, sub.MapBounds.StartRow, sub.MapBounds.EndRange, sub.MapBounds.EndRow));
        // The size comes from the inclusive bounds: ranges 3 to 5 are 3 deep, and rows 2 to 6 are
        // 5 wide.
        Assert.Equal((3, 5), (sub.MapSize.RangesDeep, sub.MapSize.RowsWide));
        // Range 6 is one past the end range, so it is outside; the end position itself counts as
        // inside.
        Assert.True(SubMapInfo.IsOutSideSubMap(new PlotPosition(6, 2), sub));
        Assert.False(SubMapInfo.IsOutSideSubMap(sub.MapBounds.EndPosition, sub));
    }
}
