namespace ELBELIA.Alta.Messaging
{
    /// <summary>
    /// Order of note entry: all traits for a plot first, or one trait across plots first.
    /// </summary>
    public enum NoteTakingCollectionOrder
    {
        PlotFirst,
        TraitFirst,
        Position = PlotFirst,
        Trait = TraitFirst,
        ByTrait = TraitFirst,
        CollectorPiece = PlotFirst,
        CollectorSpan = TraitFirst,
        // The note-taking screen's name: the traits of one plot's box first.
        Box = PlotFirst
    }
}
