/*
 * Declares the kernel commands of a module: build, CAN status, hardware id and serial number
 * queries, hard and soft resets, node id assignment, and the firmware update steps. Each call
 * returns a CommandExecutionState rather than the reply data.
 */
using ELBELIA.Devices.Commands;
using JS.Common;

namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>
    ///     Interface for kernel commands
    /// </summary>
    public interface IKernelCommands
    {
        /// <summary>
        /// The same three firmware update calls appear on IHM800FirmwareKernelCommandExecutor, with
        /// matching signatures.
        /// </summary>
        ELBELIA.Devices.Commands.CommandExecutionState EnableFirmwareUpdateMode();
        ELBELIA.Devices.Commands.CommandExecutionState GetBuildNumber();
        ELBELIA.Devices.Commands.CommandExecutionState GetBuildTime();
        ELBELIA.Devices.Commands.CommandExecutionState GetCanStatus();
        ELBELIA.Devices.Commands.CommandExecutionState GetHardwareId();
        ELBELIA.Devices.Commands.CommandExecutionState GetSerialNumber();
        ELBELIA.Devices.Commands.CommandExecutionState ResetHard();
        ELBELIA.Devices.Commands.CommandExecutionState ResetSoft();
        ELBELIA.Devices.Commands.CommandExecutionState SendFirmwareFrame(byte[] frame);
        /// <summary>
        /// The node id is given together with a serial number string, not on its own.
        /// </summary>
        ELBELIA.Devices.Commands.CommandExecutionState SetNodeId(string serialNumber, byte nodeId);
        ELBELIA.Devices.Commands.CommandExecutionState SignalFirmwareReadiness();
    }
}
