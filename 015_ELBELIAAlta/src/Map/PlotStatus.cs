namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// FillWithData has no explicit value, so it is 3.
    /// </summary>
    public enum PlotStatus
    {
        Active = 0,
        NonActive = 1,
        Filler = 2,
        FillWithData
    }
}
