namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Whether standard plot ids run along ranges (horizontal) or along rows (vertical).
    /// </summary>
    public enum PatternDirection
    {
        Horizontal,
        Vertical,
        HorizontalPattern = Horizontal,
        VerticalPattern = Vertical
    }
}
