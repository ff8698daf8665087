namespace ELBELIA.Devices
{
    /// <summary>
    /// A collector that can report that all the traits it collects are repetitive (saved per day).
    /// </summary>
    public interface ITraitRepetitionAware
    {
        bool AreAllTraitsRepetitive { get; }
    }
}
