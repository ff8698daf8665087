using ELBELIA.Devices.Firmware;
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.Executors;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Represents a device module that can communicate over hmCAN and supports firmware updates
    /// </summary>
    public abstract class HM800FirmwareModule
        : DeviceModule,
          IHM800Module
    {
        /// <summary>
        /// Represents a device module that can communicate over hmCAN and supports firmware
        /// updates.
        /// </summary>
        protected HM800FirmwareModule(IDeviceLogger logger) : base(logger) { }

        /// <summary>
        /// Gets the CAN address for this module.
        /// </summary>
        /// <value>The address.</value>
        public abstract byte Address { get; }

        /// <summary>
        /// Returns <c>true</c> if the module is attached to the computer and the app has a valid IPC connection to that module.
        /// </summary>
        /// <value><c>true</c> if connection is available; otherwise <c>false</c>.</value>
        public abstract bool ConnectionAvailable { get; set; }

        /// <summary>
        /// Gets an object that can be used to send commands to a specific HM800 module.
        /// </summary>
        /// <value>The command executor.</value>
        public abstract IModuleCommandExecutor CommandExecutor { get; protected set; }

        /// <summary>
        /// Occurs when a command to this module fails due to the device returning an error response.
        /// </summary>
        public abstract event EventHandler<ErrorEventArgs> CommandFailed;

        /// <summary>
        /// Occurs when the firmware update status has changed.
        /// </summary>
        /// <value>The firmware update status changed.</value>
        public abstract event EventHandler<FirmwareUpdateStatusChangedEventArgs> FirmwareUpdateStatusChanged;

        /// <summary>
        /// Occurs when this module is reset into the firmware bootloader.
        /// </summary>
        public abstract event EventHandler ResetToBootloader;

        /// <summary>
        /// Occurs when this module resets unexpectedly.
        /// </summary>
        public abstract event EventHandler ResetUnexpectedly;

        /// <summary>
        /// Gets or sets the BOM revision for this module.
        /// </summary>
        /// <value>The BOM revision.</value>
        public abstract int BOMRevision { get; set; }

        /// <summary>
        /// Gets the bootloader mode of this module.
        /// </summary>
        /// <value>The bootloader mode.</value>
        public abstract BootloaderMode BootloaderMode { get; protected set; }

        /// <summary> 
        /// This is the embedded firmware build date, which corresponds to BuildVersion and BuildType.
        /// </summary>
        /// <value>The build date.</value>
        public abstract DateTime BuildDate { get; set; }

        /// <summary>
        /// This is the embedded firmware BuildType, which corresponds to BuildVersion and BuildDate.
        /// </summary>
        /// <value>The build type.</value>
        public abstract BuildType BuildType { get; set; }

        /// <summary>
        /// This is the embedded firmware BuildVersion, which corresponds to BuildDate and BuildType.
        /// </summary>
        /// <value>The build version.</value>
        public abstract Version BuildVersion { get; set; }


        /// <summary>
        /// This is the number of CAN error frames received from the network that was above the error warning limit.
        /// </summary>
        /// <value>The can error warning limit.</value>
        public abstract int CanErrorWarningLimit { get; set; }

        /// <summary>
        /// Gets or sets the total number of CAN receive errors detected.
        /// </summary>
        /// <value>The total number of CAN receive errors detected.</value>
        public abstract int CanReceiveErrorsCount { get; set; }

        /// <summary>
        /// Gets or sets the total number of CAN transmit errors detected.
        /// </summary>
        /// <value>The total number of CAN transmit errors detected.</value>
        public abstract int CanTransmitErrorsCount { get; set; }

        /// <summary>
        /// Returns <c>true</c> if a device update is in progress.
        /// </summary>
        /// <value><c>true</c> if [device update in progress]; otherwise, <c>false</c>.</value>
        public abstract bool FirmwareUpdateInProgress { get; protected set; }

        /// <summary>
        /// Receives the raw firmware update reply bytes for this module.
        /// </summary>
        internal abstract void HandleFirmwareUpdateReply(byte[] data);

        /// <summary>
        /// If in bootloader mode the value is <c>true</c>, otherwise <c>false</c>.
        /// </summary>
        /// <value><c>true</c> if [in bootloader]; otherwise, <c>false</c>.</value>
        public abstract bool InBootloader { get; set; }

        /// <summary>
        /// This is the module ID.  It is an enumeration of the module type.
        /// </summary>
        /// <value>The module identifier.</value>
        public abstract int ModuleId { get; set; }

        /// <summary>
        /// Gets or sets the time interval in milliseconds to wait for a module to reset when issuing a hard or soft reset command.
        /// </summary>
        /// <value>The system reset timeout.</value>
        public abstract int ModuleResetTimeout { get; set; }

        /// <summary>
        /// This is the module's node address.
        /// </summary>
        /// <value>The node identifier.</value>
        public abstract int NodeId { get; set; }

        /// <summary>
        /// Gets or sets the PCB hardware revision for this module.
        /// </summary>
        /// <value>The PCB revision.</value>
        public abstract int PCBRevision { get; set; }

        /// <summary>
        /// Returns the serial number of the module.
        /// </summary>
        /// <value>The serial number.</value>
        public abstract string SerialNumber { get; set; }

        /// <summary>
        /// Resets all communication with this module.
        /// </summary>
        public abstract void ResetCommands();

        /// <summary>
        /// Resets any pending commands on the specified command.
        /// </summary>
        /// <param name="command">The command to cancel.</param>
        public abstract void ResetCommand(int command);

        /// <summary>
        /// Performs a hard reset on this module.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult ResetHard(DeviceCommandCallback callback = null);

        /// <summary>
        /// Performs a soft reset on this module.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult ResetSoft(DeviceCommandCallback callback = null);

        /// <summary>
        /// Retrieves the build information for this module.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult RetrieveBuildInfo(DeviceCommandCallback callback = null);

        /// <summary>
        /// Retrieves the CAN status for the specified module.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult RetrieveCanStatus(DeviceCommandCallback callback = null);

        /// <summary>
        /// Retrieves the hardware ids for this module.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult RetrieveHardwareId(DeviceCommandCallback callback = null);

        /// <summary>
        /// Retrieves the serial number for this module.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult RetrieveSerialNumber(DeviceCommandCallback callback = null);

        /// <summary>
        /// Sets a module ID node address along with the module serial number.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        /// <param name="callback">The callback.</param>
        /// <returns>A command handler for monitoring the results of this command.</returns>
        public abstract IDeviceCommandResult SetNodeId(byte nodeId, DeviceCommandCallback callback = null);

        /// <summary>
        /// Starts a device firmware update with the specified firmware build.
        /// </summary>
        /// <param name="firmware">The firmware.</param>
        public abstract void StartFirmwareUpdate(HM800Firmware firmware);

        /// <summary>
        /// Cancels any device firmware update in progress.
        /// </summary>
        public abstract void StopFirmwareUpdate();
    }
}
