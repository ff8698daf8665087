namespace ELBELIA.Alta.Harvest
{
    /// <summary>
    /// Whether a harvest setup can resume, and why not when it cannot.
    /// </summary>
    public sealed record HarvestResumeState(bool CanResume, string Error);
}
