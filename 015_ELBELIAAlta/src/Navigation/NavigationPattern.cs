namespace ELBELIA.Alta.Navigation
{
    public enum NavigationPattern
    {
        None,
        Serpentine,
        RowSerpentine = Serpentine,
        Sequential,
        Circular
    }
}
