/*
 * Reads a six-byte CAN status reply into three counters on the HM800 module and completes
 * RetrieveCanStatus. When an error occurs, the same three properties are marked as failed and the
 * command is failed.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handles the Get CAN Status command.
    /// </summary>
    public class CANStatusCommandHandler : ModuleCommandReplyHandler<HM800Module>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CANStatusCommandHandler" /> class.
        /// </summary>
        /// <param name="module">The HM800 module.</param>
        public CANStatusCommandHandler(HM800Module module)
            : base(module)
        {
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The property notifications receive the raw error, and only the finalize uses the
            // transformed exception.
            Module.NotifyPropertyQueryError(HM800Module.CanErrorWarningLimitPropertyName, error);
            Module.NotifyPropertyQueryError(HM800Module.CanReceiveErrorsCountPropertyName, error);
            Module.NotifyPropertyQueryError(HM800Module.CanTransmitErrorsCountPropertyName, error);
            commandFinalizer.Finalize(CommandKey.RetrieveCanStatus, commandFinalizer.TransformException(CommandKey.RetrieveCanStatus, error));
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Only a reply of exactly six bytes is accepted; otherwise Parse returns false.
            if (!ValidateDataExactLength(data, 6, commandFinalizer))
            {
                return false;
            }

            // Bytes 0 to 2 are not read. Bytes 3, 4 and 5 hold the warning limit, the receive
            // error count and the transmit error count, each taken as one unsigned byte.
            Module.CanErrorWarningLimit = data[3];
            Module.CanReceiveErrorsCount = data[4];
            Module.CanTransmitErrorsCount = data[5];
            commandFinalizer.Finalize(CommandKey.RetrieveCanStatus);
            return true;
        }
    }
}
