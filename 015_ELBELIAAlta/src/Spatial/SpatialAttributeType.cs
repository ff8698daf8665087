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
        Statistic,
        // The spatial screen's names: an identifier, and an attribute saved by its name alone.
        Id = Identifier,
        Combined = Statistic + 1,
        // The trait icon converter's names: no attribute type, and attributes beyond traits and
        // identifiers; the plot selector's map image and overlay layers.
        Undefined = Unknown,
        Extra = Statistic,
        MapImage = Combined + 1,
        Overlay
    }
}
