namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// What a <see cref="SpatialAttribute"/> wraps.
    /// </summary>
    public enum SpatialAttributeType
    {
        Unknown,
        Identifier,
        Trait,
        Statistic
    }
}
