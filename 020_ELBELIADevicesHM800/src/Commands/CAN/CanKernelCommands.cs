using System.Text;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.IO.Ports;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Generic command implementation used by the common CAN modules.
    /// </summary>
    public class CANKernelCommands : CanCommunicationCommands, IKernelCommands
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CANKernelCommands"/> class.
        /// </summary>
        /// <param name="canAddress">Address of the CAN module to communicate with.</param>
        /// <param name="can">The can communication.</param>
        /// <param name="logger">The logger.</param>
        public CANKernelCommands(byte canAddress, ICanCommunication can, IDeviceLogger logger)
            : base(canAddress, can, logger)
        {
        }

        /// <summary>
        /// Executes the command to put the module in firmware update mode.
        /// </summary>
        public CommandExecutionState EnableFirmwareUpdateMode()
        {
            // This sends the same EnableDfu command as SignalFirmwareReadiness, but with the
            // EnableBootloader sub-parameter and the default timeout.
            return Execute(CanCommandIds.EnableDfu, new byte[] { (byte)CanCommandIds.EnableDfuParameters.EnableBootloader }, DeviceDefines.DefaultDeviceTimeout, CanCommandType.Default);
        }

        /// <summary>
        /// Gets the build number.
        /// </summary>
        /// <returns>Build number of the firmware.</returns>
        public CommandExecutionState GetBuildNumber()
        {
            return Execute(CanCommandIds.GetFirmwareBuildNumber);
        }

        /// <summary>
        /// Gets the build time.
        /// </summary>
        /// <returns>Time of the firmware build.</returns>
        public CommandExecutionState GetBuildTime()
        {
            return Execute(CanCommandIds.GetFirmwareBuildTime);
        }

        /// <summary>
        /// Gets the CAN status.
        /// </summary>
        public CommandExecutionState GetCanStatus()
        {
            return Execute(CanCommandIds.GetCanStatus);
        }

        /// <summary>
        /// Gets the hardware Id.
        /// </summary>
        public CommandExecutionState GetHardwareId()
        {
            return Execute(CanCommandIds.GetHardwareId);
        }

        /// <summary>
        /// Gets the serial number of the module.
        /// </summary>
        /// <returns>Serial number of the module.</returns>
        public CommandExecutionState GetSerialNumber()
        {
            return Execute(CanCommandIds.GetSerialNumber);
        }

        /// <summary>
        /// Performs a hard reset of the module.
        /// </summary>
        public CommandExecutionState ResetHard()
        {
            // Resets use the Reset command type, unlike the plain queries here that use Default.
            return Execute(CanCommandIds.ResetHard, DeviceDefines.DefaultDeviceTimeout, CanCommandType.Reset);
        }

        /// <summary>
        /// Performs a soft reset of the module.
        /// </summary>
        public CommandExecutionState ResetSoft()
        {
            return Execute(CanCommandIds.ResetSoft, DeviceDefines.DefaultDeviceTimeout, CanCommandType.Reset);
        }

        /// <summary>
        /// Sends a frame of the firmware file to the module. Can only be used when in firmware update mode.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public CommandExecutionState SendFirmwareFrame(byte[] frame)
        {
            // A timeout of -1 is passed so that a frame is not bounded by the default timeout.
            // Firmware frames also use the Reset command type.
            return Execute(CanCommandIds.HandleFirmwareFrame, frame, -1, CanCommandType.Reset);
        }

        /// <summary>
        /// Sets the node identifier.
        /// </summary>
        /// <param name="serialNumber">Serial number of the module to assign the node id</param>
        /// <param name="nodeId">The node id to assign.</param>
        public CommandExecutionState SetNodeId(string serialNumber, byte nodeId)
        {
            var data = new byte[9];
            // For a null or blank serial number, the first eight bytes stay zero and only the node
            // id is set.
            if (!string.IsNullOrWhiteSpace(serialNumber))
            {
                // Exactly eight characters are encoded. A serial number shorter than eight
                // characters throws ArgumentOutOfRangeException, and characters after the eighth
                // are dropped.
                Encoding.ASCII.GetBytes(serialNumber, 0, 8, data, 0);
            }
            data[8] = nodeId;

            return Execute(CanCommandIds.SetNodeId, data);
        }

        /// <summary>
        /// Signals to the bootloader that the module is ready to accept a firmware file.
        /// </summary>
        public CommandExecutionState SignalFirmwareReadiness()
        {
            // This also uses a -1 timeout and the Reset type, like the firmware frames that follow
            // it.
            return Execute(CanCommandIds.EnableDfu, new byte[] { (byte)CanCommandIds.EnableDfuParameters.IndicateFirmwareReadiness }, -1, CanCommandType.Reset);
        }
    }
}
