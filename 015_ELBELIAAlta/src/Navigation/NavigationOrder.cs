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
        // A plot collector gives the run a sequence.
        Sequenced = Harvest,
        Unsequenced = NoteTaking,
        Third,

        // The program's further orders; the initial trait group is numbered in the note taking order.
        InitialTraitGroup = NoteTaking,
        Note = NoteTaking,
        // Plot by plot: the order of note taking.
        Plot = NoteTaking,
        // Older names of the same two orders that the program still reads.
        Sequential = Harvest,
        RandomNavigation = Harvest,
        Playback = Harvest,
        Serpentine = NoteTaking,
        Guided = NoteTaking,
        Scanning = NoteTaking,
        // The program's names: a harvest's free (random) order and its sequence numbers, and note
        // taking's straight order.
        Free = Harvest,
        Random = Harvest,
        Sequence = Harvest,
        Straight = NoteTaking,
        // The spatial screen's names: a harvest's order read from the map file, and note taking's
        // order that runs down the observers of a plot.
        File = Harvest,
        Vertical = NoteTaking,
        // The harvest setup's names: collecting with a device, and note taking after collection.
        Collection = Harvest,
        PostCollection = NoteTaking,
        None = -1,
        Backcheck = 10,
        ExecutionOrder,
        Visited,
        NotVisited,
        // The order of a navigator that has no map loaded.
        ScanThenResult,
        // The legend's order when no navigator runs.
        SelectedIdList,
        // Combine observations' names: a harvest run lengthwise (with its cycle button), note
        // taking by range and row, and a manually steered run.
        Longitudinal = Harvest,
        RangeRow = NoteTaking,
        Manual = SelectedIdList + 1,
        // The list view's names: note taking's rows follow the note editor by sequence number; a
        // harvest's rows are added by the grain gage's plots (by identifier).
        BySequenceNumber = NoteTaking,
        ByIdentifier = Harvest
    }
}
