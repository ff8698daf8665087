using ELBELIA.Devices.HM800.Commands;
using System;

namespace ELBELIA.Devices.HM800.CAN.IO
{
    /// <summary>
    /// The common interface to all CAN communication
    /// </summary>
    public interface ICanCommunication : IModuleMessageProvider, IDisposable
    {
        /// <summary>
        /// Sends a command over CAN with a timeout value that depends upon and interface
        /// implementation.
        /// I.e managed code is less than a second, IOPort is longer than a second.
        /// </summary>
        /// <param name="canAddress">The module's addresss</param>
        /// <param name="commandId">The command id</param>
        /// <param name="data">Any command data that must be sent to the module</param>
        /// <param name="timeout">The length to wait before the request is considered timed out</param>
        /// <param name="type">The type of command to send, defaults to the default <see cref="CanCommandType"/></param>
        /// <returns>The reply code from the module</returns>
        int SendCommand(byte canAddress, byte commandId, byte[] data, int timeout = 1250, CanCommandType type = 0);

        /// <summary>
        /// Sends a command over CAN with a timeout value that depends upon and interface
        /// implementation.
        /// I.e managed code is less than a second, IOPort is longer than a second.
        /// </summary>
        /// <param name="canAddress">The module's addresss</param>
        /// <param name="commandId">The command id</param>
        /// <param name="timeout">The length to wait before the request is considered timed out</param>
        /// <param name="type">The type of command to send, defaults to the default <see cref="CanCommandType"/></param>
        /// <returns>The reply code from the module</returns>
        int SendCommand(byte canAddress, byte commandId, int timeout = 1250, CanCommandType type = 0);

        /// <summary>
        /// Sends a command over CAN with a timeout value that depends upon and interface
        /// implementation.
        /// I.e managed code is less than a second, IOPort is longer than a second.
        /// </summary>
        /// <param name="canData">The data to send</param>
        /// <param name="timeout">The length to wait before the request is considered timed out</param>
        /// <param name="type">The type of command to send. If null, the default for the command is used.</param>
        /// <returns>The reply code from the module</returns>
        int SendCommand(CanData canData, int timeout = 1250, CanCommandType? type = null);

        /// <summary>
        /// Adds a control translator for the associated <see cref="CanCommandKey"/>
        /// </summary>
        /// <param name="commandKey"><see cref="CanCommandKey"/></param>
        /// <param name="translator">The <see cref="IControlTranslator"/></param>
        void AddControlTranslator(CanCommandKey commandKey, IControlTranslator translator);

        /// <summary>
        /// Exposes a method to instruct the CAN interface that it can respond to CAN requests
        /// </summary>
        void Enable();
    }
}
