/*
 * Sends FIFO reset and FIFO status requests to the CAN converter module through the base-class
 * Execute path, which turns each send's return code into a CommandExecutionState.
 */
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.IO.Ports;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    public partial class CanConverterCommands : CanCommunicationCommands, ICANConverterCommands
    {
        /// <summary>
        /// The address is fixed to the universal transformer entry of the address range, so callers
        /// cannot choose it.
        /// </summary>
        public CanConverterCommands(ICanCommunication can, IDeviceLogger logger)
            : base((byte)HardwareConstants.CanAddressRange.UniversalTransformer, can, logger)
        {
        }
    }
}

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    public partial class CanConverterCommands
    {
        /// <summary>Empties the converter's receive FIFO.</summary>
        public CommandExecutionState ResetFifo()
        {
            return Execute(CANConverterCommandIds.ResetFifo);
        }

        /// <summary>Asks the converter how full its FIFO is.</summary>
        public CommandExecutionState GetFifoStatus()
        {
            return Execute(CANConverterCommandIds.GetFifoStatus);
        }
    }
}
