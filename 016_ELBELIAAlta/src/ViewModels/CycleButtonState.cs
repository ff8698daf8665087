namespace ELBELIA.Alta.ViewModels;

/// <summary>
/// What the harvest cycle button shows.
/// </summary>
public enum CycleButtonState
{
    Locked,
    Start,
    Ready,
    Go,
    Queued,
    Countdown,
    InCycle,
    Running
}
