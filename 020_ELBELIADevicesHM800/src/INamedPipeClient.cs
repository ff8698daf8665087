/*
 * Wraps the client side of a named pipe behind an interface: it can connect, report its state, set
 * the read mode, read into a buffer and close.
 */
using System;
using System.IO.Pipes;

namespace ELBELIA.Devices.HM800
{
    public interface INamedPipeClient : IDisposable
    {
        bool CanRead { get; }
        bool IsConnected { get; }
        PipeTransmissionMode ReadMode { get; set; }
        void Close();
        void Connect();
        int Read(byte[] serverResponseBuffer, int offset, int length);
    }
}
