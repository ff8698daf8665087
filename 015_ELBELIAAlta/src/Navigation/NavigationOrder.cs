namespace ELBELIA.Alta.Navigation
{
    /// <summary>
    /// The kind of run a navigation serves; each keeps its own plot sequence numbers.
    /// </summary>
    public enum NavigationOrder
    {
        Harvest,
        NoteTaking,

        // The program names the orders a quad view supports by position: note taking's keypad and
        // notes are First, the harvest graph and real-time weight are Second.
        First = NoteTaking,
        Second = Harvest,
        Third,

        // The program's further orders; the initial trait group is numbered in the note taking order.
        InitialTraitGroup = NoteTaking,
        Note = NoteTaking,
        None = -1,
        Backcheck = 10,
        ExecutionOrder,
        Scanning,
        Playback,
        Visited,
        NotVisited
    }
}
