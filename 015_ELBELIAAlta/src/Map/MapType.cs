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

        // The program's names for the same types.
        RangesRows = RangeRow,
        ZigZag = RangeRow,
        StandardPlots = PlotId
    }
}
