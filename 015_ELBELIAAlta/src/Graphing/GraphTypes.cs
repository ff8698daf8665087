namespace ELBELIA.Alta.Graphing
{
    /// <summary>
    /// Chart styles a graph can use.
    /// </summary>
    public enum GraphTypes
    {
        Bar,
        Line,
        // The harvest graph's views: plot values against the average, or against their range.
        Average,
        Range
    }
}
