namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Map layouts for plot addressing.
    /// </summary>
    public enum MapType
    {
        RangeRow,
        FourRow,
        PlotId
    }
}
