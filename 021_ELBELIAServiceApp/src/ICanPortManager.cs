/*
 * Hands out CAN port handles synchronously or asynchronously; VcgServiceCommands disposes the
 * handle it receives once it is done with the port.
 */
using System.Threading.Tasks;

namespace ELBELIA.ServiceApp
{
    public interface ICanPortManager
    {
        PortHandle GetPort();
        Task<PortHandle> GetPortAsync();
    }
}
