namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Map layouts for plot addressing.
    /// </summary>
    public enum MapType
    {
        RangeRow,
        FourRow,
        PlotId,
        CustomVariableSize,

        // Further layouts the program reads.
        Grid,
        Search,
        Serpentine,
        Filler,

        // The program's names for the same types.
        RangesRows = RangeRow,
        Range = RangeRow,
        ZigZag = RangeRow,
        StandardPlots = PlotId,
        CSV4Row = FourRow,
        Identifier = PlotId,
        // The list view's name: a standard-plots map, whose plots carry a standard plot id.
        SubPlot = PlotId
    }
}
