namespace ELBELIA.Alta.Graphing
{
    /// <summary>
    /// Chart styles a graph can use.
    /// </summary>
    public enum GraphTypes
    {
        Bar,
        Line
    }
}
