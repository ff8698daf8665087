namespace ELBELIA.Alta.Navigation
{
    public enum NavigationPattern
    {
        None,
        Serpentine,
        Sequential,
        Circular
    }
}
