namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// The kind of run a navigation serves; each keeps its own plot sequence numbers.
    /// </summary>
    public enum NavigationOrder
    {
        Harvest,
        NoteTaking
    }
}
