namespace ELBELIA.Alta.ViewModels.Helpers
{
    /// <summary>
    /// The harvest screen's cycle and countdown icons, plain and selected.
    /// </summary>
    public enum HarvestImage
    {
        Cycle,
        SelectedCycle,
        CountdownTimer,
        SelectedCountdownTimer
    }
}
