using System;

namespace ELBELIA.Devices.HM800.CAN.IO.Emulator
{
    /// <summary>
    /// An interface to an emulated device
    /// </summary>
    public interface IHM800Emulator : IDisposable
    {
        /// <summary>
        /// Processes an incoming request
        /// </summary>
        /// <param name="data">The incoming request</param>
        void ProcessRequest(CanData data);

        /// <summary>
        /// The modules supported by this emulator
        /// </summary>
        byte[] Modules { get; }
    }

    /// <summary>
    /// The underlying int values follow declaration order, so inserting or reordering members
    /// changes any stored values.
    /// </summary>
    internal enum EmulatorStorageValueType : int
    {
        ByteArray,
        Double,
        Integer,
        String
    }
}
