namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// A spatial provider offered for an attribute and its rank; the lowest rank wins, and
    /// int.MaxValue with no provider means none.
    /// </summary>
    public record SpatialProviderResult(ISpatialProvider Provider, int Rank);
}
