namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// How standard plot ids are laid out over the map.
    /// </summary>
    public enum LayoutPattern
    {
        RowColumn,
        Serpentine,
        Sequential = RowColumn,
        SequentialPattern = RowColumn,
        SerpintinePattern = Serpentine
    }
}
