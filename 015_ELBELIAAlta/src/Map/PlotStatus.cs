namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// FillWithData has no explicit value, so it is 3. None marks a plot made only to hold data
    /// saved for a position that had no plot.
    /// </summary>
    public enum PlotStatus
    {
        Active = 0,
        NonActive = 1,
        Filler = 2,
        FillWithData,
        None,
        HasData,
        Inactive = NonActive,
        // A plot created before any data is saved for it.
        NotSampled = Active
    }
}
