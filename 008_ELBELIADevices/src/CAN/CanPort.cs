using System;
using System.Collections.Generic;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A connection to the CAN bus: a converter on a serial port or an emulator.
    /// </summary>
    public interface ICanPort : IDisposable
    {
        event EventHandler<CanDataReceivedEventArgs> CanDataReceived;

        event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;

        bool IsOpen { get; }

        /// <summary>The addresses of the modules heard on the bus.</summary>
        IEnumerable<byte> CommunicatingAddresses { get; }

        bool IsDetectingModules { get; }

        void Open();

        /// <summary>Writes the message; 0 when it was sent.</summary>
        int Write(CanData data);

        /// <summary>Writes one frame; 0 when it was sent.</summary>
        int Write(CanFrame frame);

        /// <summary>True while the bus still answers.</summary>
        bool CheckConnection();
    }

    /// <summary>
    /// The back channel of a port, through which an emulator writes and raises what the port
    /// receives.
    /// </summary>
    public interface ICanPortControl
    {
        IDeviceLogger Logger { get; }

        ICanPort CanPort { get; }

        void Write(CanFrame frame);

        void RaiseCanDataReceived(CanDataReceivedEventArgs arg);

        void RaiseCanErrorReceived(CanErrorReceivedEventArgs arg);
    }

    /// <summary>
    /// CAN errors. Several names stand for the same error.
    /// </summary>
    public enum CanError
    {
        ReadError,
        CanReadError = ReadError,
        WriteError,
        WriteFailure = WriteError,
        SendFailure = WriteError,
        InvalidPacket,
        InvalidFrame = InvalidPacket,
        OtherError,
        Unknown = OtherError,
        PortError,
        IoCancelled,
        AccessDenied,
        DeviceUnplugged = AccessDenied,
        Reconnected
    }

    public class CanDataReceivedEventArgs : EventArgs
    {
        public CanDataReceivedEventArgs(CanData data)
        {
            Data = data;
        }

        public CanData Data { get; }

        /// <summary>Set by a handler that consumed the data.</summary>
        public bool Handled { get; set; }
    }

    public class CanErrorReceivedEventArgs : EventArgs
    {
        public CanErrorReceivedEventArgs(CanError error, CanFrame frame = null, Exception exception = null)
        {
            Error = error;
            Frame = frame;
            Exception = exception;
        }

        public CanError Error { get; }

        public CanFrame Frame { get; }

        public Exception Exception { get; }

        /// <summary>The address of the node that sent the frame (0 without a frame).</summary>
        public byte Sender => Frame == null ? (byte)0 : Frame.IsExtended ? Frame.SourceAddress : (byte)(Frame.Id & 0x7F);
    }
}
