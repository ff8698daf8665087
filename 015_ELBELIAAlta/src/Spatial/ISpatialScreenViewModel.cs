/*
 * An empty interface: it declares no members for implementers to supply.
 */
namespace ELBELIA.Alta.Spatial
{
    public interface ISpatialScreenViewModel
    {
    }
}
