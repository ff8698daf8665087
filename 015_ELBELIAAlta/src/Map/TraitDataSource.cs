namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Where a trait value came from.
    /// </summary>
    public enum TraitDataSource
    {
        Keyboard,
        Gps,
        Device,
        Dependency
    }
}
