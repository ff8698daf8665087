using System;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// The kinds of data a plot holds, combined to pick its spatial style.
    /// </summary>
    [Flags]
    public enum PlotStyle
    {
        None = 0,
        IsFiller = 1,
        HasGrainGageData = 2,
        HasCombineObservations = 4,
        HasQuickNoteData = 8,
        HasEdit = 16
    }
}
