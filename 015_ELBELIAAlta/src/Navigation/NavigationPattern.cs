namespace ELBELIA.Alta.Navigation
{
    public enum NavigationPattern
    {
        None,
        Serpentine,
        RowSerpentine = Serpentine,
        // The program's name of the same back-and-forth pattern.
        Zigzag = Serpentine,
        Sequential,
        Circular
    }
}
