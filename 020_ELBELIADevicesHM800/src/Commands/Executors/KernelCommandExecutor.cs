using System;
using System.Globalization;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Executors
{
    /// <summary>Defines a type representing a concrete ELBELIA-800 kernel command executor.</summary>
	public class KernelCommandExecutor : ModuleCommandExecutor, IHM800FirmwareKernelCommandExecutor
    {
        /// <summary>Gets the kernel commands associated with the receiver.</summary>
        /// <value>The kernel commands associated with the receiver.</value>
        protected internal IKernelCommands KernelCommands { get; private set; }

        /// <summary>
        /// Each registered transform swaps the raw failure of that command for an
        /// HM800CommandFailedException whose message names this module, so callers see which module
        /// failed and which value could not be read.
        /// </summary>
        public KernelCommandExecutor(IKernelCommands kernelCommands, byte moduleAddress, string moduleName, IDeviceLogger logger) : base(moduleAddress, moduleName, logger)
        {
            KernelCommands = kernelCommands;
            RegisterExceptionTransform(CommandKey.RetrieveSerialNumber, 
                exception => new HM800CommandFailedException(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_HM800Module_The_serial_number_could_not_be_retrieved_from_the__0__module_, moduleName)));

            RegisterExceptionTransform(CommandKey.RetrieveHardwareId,
                exception => new HM800CommandFailedException(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_HM800Module_The_hardware_id_could_not_be_retrieved_from_the__0__module_, moduleName)));

            RegisterExceptionTransform(CommandKey.RetrieveCanStatus,
                exception => new HM800CommandFailedException(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_HM800Module_The_CAN_status_could_not_be_retrieved_from_the__0__module_, moduleName)));
            // Failures of the three version sub-commands are also routed through this transform in
            // WhenCommandFails, so they all surface with the build info message.
            RegisterExceptionTransform(CommandKey.RetrieveBuildInfo, exception => new HM800CommandFailedException(string.Format(CultureInfo.CurrentCulture, Resource.HM800Module_HM800Module_The_build_info_could_not_be_retrieved_from_the__0__module_, moduleName)));
        }


        /// <summary>Attempts to enable the firmware update mode for the module.</summary>
        /// <returns>The command execution state indicating whether the firmware update mode was enabled.</returns>
        public CommandExecutionState EnableFirmwareUpdateMode()
        {
            return KernelCommands.EnableFirmwareUpdateMode();
        }

        /// <summary>Gets the firmware updater for the ELBELIA-800 module.</summary>
        /// <param name="firmware">An HM800Firmware representing the new firmware to be applied.</param>
        /// <returns>A new HM800FirmwareUpdater for the receiver.</returns>
        public HM800FirmwareUpdater GetFirmwareUpdater(HM800Firmware firmware)
        {
            return new HM800FirmwareUpdater(this, firmware, Logger);
        }

        /// <summary>Asynchronously requests the hard reset of the ELBELIA-800 module.</summary>
        /// <param name="callback">A method to call when the reset hard command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was safely queued for processing.</returns>
        public IDeviceCommandResult ResetHard(DeviceCommandCallback callback)
        {
            // The lambda defers the CAN call, so the kernel command is only sent once the command
            // processor runs the queued RetrieveBuildInfo, ResetHard or similar key.
            return ExecuteCommand(CommandKey.ResetHard, callback, () => KernelCommands.ResetHard());
        }

        /// <summary>Asynchronously requests the soft reset of the ELBELIA-800 module.</summary>
        /// <param name="callback">A method to call when the reset soft command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was safely queued for processing.</returns>
        public IDeviceCommandResult ResetSoft(DeviceCommandCallback callback)
        {
            return ExecuteCommand(CommandKey.ResetSoft, callback, () => KernelCommands.ResetSoft());
        }

        /// <summary>Asynchronously requests the build information for the ELBELIA-800 module.</summary>
        /// <param name="callback">A method to call when the build info command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was safely queued for processing.</returns>
        public IDeviceCommandResult RetrieveBuildInfo(DeviceCommandCallback callback)
        {
            // GetBuildNumber is answered as three separate replies (major, minor and patch). The
            // RetrieveBuildInfo command is completed only when WhenCommandCompletes has seen all
            // three.
            return ExecuteCommand(CommandKey.RetrieveBuildInfo, callback, () => KernelCommands.GetBuildNumber());
        }
        /// <summary>
        /// These flags track which build version parts have arrived for the pending
        /// RetrieveBuildInfo. They are cleared again after each complete set, so every request
        /// needs all three parts afresh.
        /// </summary>
        private bool _receivedPatch;
        private bool _receivedMinor;
        private bool _receivedMajor;
        /// <summary>
        /// Any failed command also completes the pending RetrieveBuildInfo with a failure, even
        /// when the failed key is not one of the version parts. Clearing all three flags stops a
        /// stale part from counting toward a later request.
        /// </summary>
        protected override void WhenCommandFails(object sender, CommandFailedEventArgs<int> e)
        {
            base.WhenCommandFails(sender, e);

            if (e.CommandKey == CommandKey.RetrieveBuildInfoMajor)
            {
                Logger.WarnFormatted("{0} Failed to retrieve major version: {1}", ModuleName, e.Message);
                _receivedMajor = false;
            }
            else if (e.CommandKey == CommandKey.RetrieveBuildInfoMinor)
            {
                Logger.WarnFormatted("{0} Failed to retrieve minor version: {1}", ModuleName, e.Message);
                _receivedMinor = false;
            }
            else if (e.CommandKey == CommandKey.RetrieveBuildInfoPatch)
            {
                Logger.WarnFormatted("{0} Failed to retrieve patch version: {1}", ModuleName, e.Message);
                _receivedPatch = false;
            }

            _receivedMajor = false;
            _receivedMinor = false;
            _receivedPatch = false;

            // This runs after the flag update. The failure is passed through the RetrieveBuildInfo
            // transform, so the caller gets the build info message instead of the raw exception.
            CommandProcessor.CompleteCommand(CommandKey.RetrieveBuildInfo, TransformException(CommandKey.RetrieveBuildInfo, e.Exception));
        }

        /// <summary>
        /// Parts may arrive in any order. Completion waits for the last of the three, so a lost
        /// part leaves RetrieveBuildInfo pending until a failure or a timeout ends it.
        /// </summary>
        protected override void WhenCommandCompletes(object sender, CompletedCommandEventArgs<int> e)
        {
            base.WhenCommandCompletes(sender, e);

            if (e.CommandKey == CommandKey.RetrieveBuildInfoMajor)
            {
                _receivedMajor = true;
            }
            else if (e.CommandKey == CommandKey.RetrieveBuildInfoMinor)
            {
                _receivedMinor = true;
            }
            else if (e.CommandKey == CommandKey.RetrieveBuildInfoPatch)
            {
                _receivedPatch = true;
            }

            // The flags are reset only after CompleteCommand. A duplicate reply for a part that
            // already arrived just sets its flag again and cannot complete the command twice.
            if (_receivedMajor && _receivedMinor && _receivedPatch)
            {
                CommandProcessor.CompleteCommand(CommandKey.RetrieveBuildInfo);
                _receivedMajor = false;
                _receivedMinor = false;
                _receivedPatch = false;
            }
        }

        /// <summary>Asynchronously requests the CAN status for the ELBELIA-800 module.</summary>
        /// <param name="callback">A method to call when the can status command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was safely queued for processing.</returns>
        public IDeviceCommandResult RetrieveCANStatus(DeviceCommandCallback callback)
        {
            return ExecuteCommand(CommandKey.RetrieveCanStatus, callback, () => KernelCommands.GetCanStatus());
        }

        /// <summary>Asynchronously requests the hardware identifier for the ELBELIA-800 module.</summary>
        /// <param name="callback">A method to call when the hardware id command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was safely queued for processing.</returns>
        public IDeviceCommandResult RetrieveHardwareId(DeviceCommandCallback callback)
        {
            return ExecuteCommand(CommandKey.RetrieveHardwareId, callback, () => KernelCommands.GetHardwareId());
        }

        /// <summary>Asynchronously requests the serial number for the ELBELIA-800 module.</summary>
        /// <param name="callback">A method to call when the serial number command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was safely queued for processing.</returns>
        public IDeviceCommandResult RetrieveSerialNumber(DeviceCommandCallback callback)
        {
            return ExecuteCommand(CommandKey.RetrieveSerialNumber, callback, () => KernelCommands.GetSerialNumber());
        }

        /// <summary>Signals the module that a firmware frame is being sent to the module.</summary>
        /// <param name="frame">A byte[] representing the firmware frame that will be sent to the module.</param>
        /// <returns>A CommandExecutionState indicating whether the firmware frame was successfully sent.</returns>
        public CommandExecutionState SendFirmwareFrame(byte[] frame)
        {
            return KernelCommands.SendFirmwareFrame(frame);
        }

        /// <summary>Sets the node id of a module.</summary>
        /// <param name="serialNumber">The serial number of the module to set the node id on.</param>
        /// <param name="nodeId">The new node id of the module.</param>
        /// <param name="callback">The delegate to call when the set node id command has completed.</param>
        /// <returns>An IDeviceCommandResult indicating whether the command was successfully queued for processing.</returns>
        public IDeviceCommandResult SetNodeId(string serialNumber, byte nodeId, DeviceCommandCallback callback)
        {
            // The node assignment is completed as a success right after it is queued, without
            // waiting for a reply. The callback reports the send, not a confirmation from the
            // module.
            var result = ExecuteCommand(CommandKey.RequestNodeAssignment, callback, () => KernelCommands.SetNodeId(serialNumber, nodeId));
            CommandProcessor.CompleteCommand(CommandKey.RequestNodeAssignment, true);
            return result;
        }

        /// <summary>Signals the module that it is ready to wait for a firmware update.</summary>
        /// <returns>A CommandExecutionState indicating whether the module was successfully signaled.</returns>
        public CommandExecutionState SignalFirmwareReadiness()
        {
            return KernelCommands.SignalFirmwareReadiness();
        }

        /// <summary>
        /// The legacy interface member is spelled RetreiveBuildInfoLegacy and must keep that
        /// spelling to match the interface. It simply uses the three-part build info flow.
        /// </summary>
        IDeviceCommandResult IHM800FirmwareKernelCommandExecutor.RetreiveBuildInfoLegacy(DeviceCommandCallback callback)
        {
            return RetrieveBuildInfo(callback);
        }
    }
}
