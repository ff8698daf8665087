/*
 * Declares a connection layer that reports Connect, Disconnect and status results as int codes,
 * and that hands out named pipe clients and the transport pipe name.
 */
using System.IO.Pipes;

namespace ELBELIA.Devices.HM800
{
    public interface IHM800Communication
    {
        int CheckCANConnectionStatus();
        int Connect(byte[] modules, int modulesLength, string portName, string commandFileFolderPath);
        int Disconnect();
        INamedPipeClient GetNewPipeClient(string serverName, string pipeName, PipeDirection direction, PipeOptions options);
        string GetTransportPipeName();
    }
}
