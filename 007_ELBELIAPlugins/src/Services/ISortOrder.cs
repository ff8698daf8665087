/*
 * Gives an implementer an integer order key.
 */
namespace ELBELIA.Plugins.Services
{
    public interface ISortOrder
    {
        int Order { get; }
    }
}
