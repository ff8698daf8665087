/*
 * Implements the abstract firmware module on top of a KernelCommandExecutor: every command method
 * delegates to it, and each reply handler registered in the constructor is built with this
 * instance. Module information and CAN health values live in registered device properties that are
 * read and written by name, and each has a retrieve command that refreshes it. Subclasses add save
 * and refresh commands, which SaveSettings and RefreshSettings run one at a time, waiting on each.
 * A firmware update runs through a single HM800FirmwareUpdater. Start, stop and dispose hold the
 * executor's Gate and take _firmwareUpdateGate only inside it, while replies and resets take
 * _firmwareUpdateGate alone.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    public abstract class HM800Module : HM800FirmwareModule
    {
        /// <summary>
        /// Backing value for ConnectionAvailable. The setter also copies it into IsEnabled and
        /// clears bootloader state.
        /// </summary>
        private bool _connectionAvailable;
        /// <summary>
        /// Updater for the running update, or null. StartFirmwareUpdate assigns it while holding
        /// the executor's Gate, and it is only ever cleared under _firmwareUpdateGate.
        /// </summary>
        private HM800FirmwareUpdater _firmwareUpdater;
        /// <summary>
        /// Typed reference used for every kernel command call and every Gate lock here.
        /// CommandExecutor holds the same object as an IModuleCommandExecutor.
        /// </summary>
        private readonly KernelCommandExecutor _kernelCommands;
        /// <summary>
        /// Guards _firmwareUpdater while a firmware reply or a reset is being handled. Start, stop
        /// and dispose lock the executor's Gate and also take this lock when they clear the updater.
        /// </summary>
        private readonly object _firmwareUpdateGate = new object();
        /// <summary>
        /// Set when the updater reports JumpingToApplication. A later Idle status then triggers the
        /// build-info check before Completed is raised.
        /// </summary>
        private bool _waitingForReset;
        /// <summary>
        /// Save commands added by RegisterStoreSettingCommand. SaveSettings runs them in insertion
        /// order, and duplicates are kept.
        /// </summary>
        private readonly List<Func<DeviceCommandCallback, IDeviceCommandResult>> _settingsCommmands;
        /// <summary>
        /// Refresh commands added by RegisterRefreshSettingCommand, which skips a delegate that is
        /// already present.
        /// </summary>
        private readonly List<Func<IDeviceCommandResult>> _settingRefreshCommands;
        /// <summary>
        /// Property keys. Each name registers one property in the constructor and is the key that
        /// the matching getter and setter read and write.
        /// </summary>
        public static readonly string BOMRevisionPropertyName = "BOMRevision";
        public static readonly string BuildDatePropertyName = "BuildDate";
        public static readonly string BuildTypePropertyName = "BuildType";
        public static readonly string BuildVersionPropertyName = "BuildVersion";
        public static readonly string CanErrorWarningLimitPropertyName = "CanErrorWarningLimit";
        public static readonly string CanReceiveErrorsCountPropertyName = "CanReceiveErrorsCount";
        public static readonly string CanTransmitErrorsCountPropertyName = "CanTransmitErrorsCount";
        public static readonly string ModuleIdPropertyName = "ModuleId";
        public static readonly string NodeIdPropertyName = "NodeId";
        public static readonly string PCBRevisionPropertyName = "PCBRevision";
        public static readonly string SerialNumberPropertyName = "SerialNumber";
        /// <summary>
        /// Assigned as PollThrottle on each of the three CAN diagnostic properties.
        /// </summary>
        private const int CanStatusPollThrottle = 1000;
        /// <summary>
        /// Category key of the info grouping built in the constructor.
        /// </summary>
        public static readonly string InfoKey = "Info";

        /// <summary>
        /// Throws ArgumentNullException for a null executor. The order of steps below matters.
        /// Properties are registered before BuildVersion is written through SetPropertyValue.
        /// CommandExecutor is assigned before any reply handler is registered on it.
        /// </summary>
        protected HM800Module(KernelCommandExecutor kernelCommands, IDeviceLogger logger)
            : base(logger)
        {
            if (kernelCommands == null)
            {
                throw new ArgumentNullException("kernelCommands");
            }

            _kernelCommands = kernelCommands;
            // Grouping that holds the three CAN diagnostic properties.
            var healthGroup = new DevicePropertyGrouping(ReservedPropertyGroupings.HealthCategoryName, kernelCommands.ModuleName, 5)
            {
                CategoryDisplayName = Resource.HM800Module_HM800Module_Health
            };

            // The info grouping takes its order from GetModuleSortOrder, so the five named modules
            // appear in a fixed order and every other module gets 0.
            var infoGroup = new DevicePropertyGrouping(InfoKey, kernelCommands.ModuleName, 0, GetModuleSortOrder(kernelCommands.ModuleName))
            {
                CategoryDisplayName = Resource.Info
            };

            // BuildDate, BuildType and BuildVersion all refresh through RetrieveBuildInfo. Only
            // BuildDate is displayed through a DateValueFormatter.
            RegisterProperty<DateTime>(BuildDatePropertyName, new DevicePropertyMetadata(Resource.BuildDate), new DevicePropertyValueMetadata(new DateValueFormatter(), () => RetrieveBuildInfo(null))).AsInfo(infoGroup);
            RegisterProperty<BuildType>(BuildTypePropertyName, new DevicePropertyMetadata(Resource.BuildType), new DevicePropertyValueMetadata(() => RetrieveBuildInfo(null))).AsInfo(infoGroup);
            RegisterProperty<Version>(BuildVersionPropertyName, new DevicePropertyMetadata(Resource.BuildVersion), new DevicePropertyValueMetadata(() => RetrieveBuildInfo(null))).AsInfo(infoGroup);
            RegisterProperty<string>(SerialNumberPropertyName, new DevicePropertyMetadata(Resource.SerialNumber), new DevicePropertyValueMetadata(() => RetrieveSerialNumber(null))).AsInfo(infoGroup);

            // One poller is shared by all three CAN properties, and each property also uses
            // RetrieveCanStatus as its own refresh command.
            var canStatusPoller = new CommandDevicePropertyPoller(() => RetrieveCanStatus(null), "CAN Status");

            {
                // Each CAN property is registered with false in its metadata, marked diagnostic on
                // the shared poller and health group, and throttled to CanStatusPollThrottle.
                var canErrorWarningLimit = RegisterProperty<int>(CanErrorWarningLimitPropertyName, new DevicePropertyMetadata(Resource.CANErrorWarningLimit, false), new DevicePropertyValueMetadata(() => RetrieveCanStatus(null)));
                canErrorWarningLimit.AsDiagnostic(canStatusPoller, healthGroup);
                canErrorWarningLimit.PollThrottle = CanStatusPollThrottle;
                var rxErrors = RegisterProperty<int>(CanReceiveErrorsCountPropertyName, new DevicePropertyMetadata(Resource.CANReceiveErrorsCount, false), new DevicePropertyValueMetadata(() => RetrieveCanStatus(null)));
                rxErrors.AsDiagnostic(canStatusPoller, healthGroup);
                rxErrors.PollThrottle = CanStatusPollThrottle;
                var txErrors = RegisterProperty<int>(CanTransmitErrorsCountPropertyName, new DevicePropertyMetadata(Resource.CANTransmitErrorsCount, false), new DevicePropertyValueMetadata(() => RetrieveCanStatus(null)));
                txErrors.AsDiagnostic(canStatusPoller, healthGroup);
                txErrors.PollThrottle = CanStatusPollThrottle;
            }

            // ModuleId, NodeId, PCBRevision and BOMRevision share RetrieveHardwareId as their
            // refresh command.
            RegisterProperty<int>(ModuleIdPropertyName, new DevicePropertyMetadata(Resource.ModuleID), new DevicePropertyValueMetadata(() => RetrieveHardwareId(null))).AsInfo(infoGroup);
            RegisterProperty<int>(NodeIdPropertyName, new DevicePropertyMetadata(Resource.NodeID), new DevicePropertyValueMetadata(() => RetrieveHardwareId(null))).AsInfo(infoGroup);
            RegisterProperty<int>(PCBRevisionPropertyName, new DevicePropertyMetadata(Resource.PCBRevision), new DevicePropertyValueMetadata(() => RetrieveHardwareId(null))).AsInfo(infoGroup);
            RegisterProperty<int>(BOMRevisionPropertyName, new DevicePropertyMetadata(Resource.BOMRevision), new DevicePropertyValueMetadata(() => RetrieveHardwareId(null))).AsInfo(infoGroup);


            _settingsCommmands = new List<Func<DeviceCommandCallback, IDeviceCommandResult>>();

            //to refresh settings, only needs to be done for module that do not have a respone for setting data
            //or if a setting can be modified from another source (input)
            _settingRefreshCommands = new List<Func<IDeviceCommandResult>>();

            // Executor failures are re-raised through OnCommandFailed as this module's
            // CommandFailed, with this module as the sender.
            _kernelCommands.CommandFailed += OnCommandFailed;
            // Must come before the RegisterReplyHandler calls below, which go through this
            // property.
            CommandExecutor = _kernelCommands;

            // Writes a 0.0 Version into the already registered BuildVersion property, so it holds
            // a value before any build info arrives.
            BuildVersion = new Version();
            // Default reset wait of 6000 ms, that is 6 seconds.
            ModuleResetTimeout = 6000;

            // Each reply handler is built with this module, which ties replies for its command to
            // this instance.
            CommandExecutor.RegisterReplyHandler(Command.ResetModule, new ResetModuleCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Command.GetSerialNumber, new SerialNumberCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Command.GetHardwareIDs, new HardwareIdCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Command.GetCANStatus, new CANStatusCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Command.GetBuildInfo, new BuildInfoCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(Command.FirmwareUpdate, new FirmwareUpdateCMCommandHandler(this));
        }
        public override string ModuleName { get { return CommandExecutor.ModuleName; } }
        public override event EventHandler<ErrorEventArgs> CommandFailed;
        public override event EventHandler ResetToBootloader;
        public override event EventHandler ResetUnexpectedly;
        public override event EventHandler<FirmwareUpdateStatusChangedEventArgs> FirmwareUpdateStatusChanged;
        public override IDescriptionProvider DescriptionProvider { get { return null; } }
        public override string DisplayName { get { return ModuleName; } }
        public override string ImagePath { get { return null; } }
        /// <summary>
        /// Address comes from the executor and is the only key used by Equals and GetHashCode.
        /// </summary>
        public override byte Address { get { return CommandExecutor.ModuleAddress; } }
        /// <summary>
        /// Property-backed members like this one go through the property store under their name
        /// constant, which relies on the registration done in the constructor.
        /// </summary>
        public override int BOMRevision { get { return GetPropertyValue<int>(BOMRevisionPropertyName); } set { SetPropertyValue(BOMRevisionPropertyName, value); } }
        public override BootloaderMode BootloaderMode { get; protected set; }
        public override DateTime BuildDate { get { return GetPropertyValue<DateTime>(BuildDatePropertyName); } set { SetPropertyValue(BuildDatePropertyName, value); } }
        public override BuildType BuildType { get { return GetPropertyValue<BuildType>(BuildTypePropertyName); } set { SetPropertyValue(BuildTypePropertyName, value); } }
        public override Version BuildVersion { get { return GetPropertyValue<Version>(BuildVersionPropertyName); } set { SetPropertyValue(BuildVersionPropertyName, value); } }
        public override int CanErrorWarningLimit { get { return GetPropertyValue<int>(CanErrorWarningLimitPropertyName); } set { SetPropertyValue(CanErrorWarningLimitPropertyName, value); } }
        public override int CanReceiveErrorsCount { get { return GetPropertyValue<int>(CanReceiveErrorsCountPropertyName); } set { SetPropertyValue(CanReceiveErrorsCountPropertyName, value); } }
        public override int CanTransmitErrorsCount { get { return GetPropertyValue<int>(CanTransmitErrorsCountPropertyName); } set { SetPropertyValue(CanTransmitErrorsCountPropertyName, value); } }

        /// <summary>
        /// Represents if the device is plugged in the computer
        /// </summary>
        public override bool ConnectionAvailable
        {
            get
            {
                return _connectionAvailable;
            }
            // Any assignment, true or false, clears InBootloader and BootloaderMode and copies the
            // value into IsEnabled.
            set
            {
                _connectionAvailable = value;
                //Note: Restoring a module back to a normal state only occurs after the firmware update process has completed or if the module has been reset.
                InBootloader = false;
                BootloaderMode = BootloaderMode.NotInBootloader;
                IsEnabled = value;
            }
        }

        /// <summary>
        /// StartFirmwareUpdate sets this to true. Stop, cleanup, and an Idle or Completed status
        /// clear it. HandleFirmwareUpdateReply forwards replies only while it is true.
        /// </summary>
        public override bool FirmwareUpdateInProgress { get; protected set; }
        public override bool InBootloader { get; set; }
        public override int ModuleId { get { return GetPropertyValue<int>(ModuleIdPropertyName); } set { SetPropertyValue(ModuleIdPropertyName, value); } }
        public override int ModuleResetTimeout { get; set; }
        public override int NodeId { get { return GetPropertyValue<int>(NodeIdPropertyName); } set { SetPropertyValue(NodeIdPropertyName, value); } }
        public override int PCBRevision { get { return GetPropertyValue<int>(PCBRevisionPropertyName); } set { SetPropertyValue(PCBRevisionPropertyName, value); } }
        public override string SerialNumber { get { return GetPropertyValue<string>(SerialNumberPropertyName); } set { SetPropertyValue(SerialNumberPropertyName, value); } }
        public sealed override IModuleCommandExecutor CommandExecutor { get; protected set; }

        /// <summary>
        /// Returns a sort order value for the specified module name.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <returns>System.Int32.</returns>
        public static int GetModuleSortOrder(string moduleName)
        {
            // Names are matched ordinally ignoring case. For example, a name that differs from
            // Resource.AnalogModuleName only in letter case still returns 2.
            if (System.String.Compare(moduleName, Resource.ConsoleModuleName, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return 1;
            }

            if (System.String.Compare(moduleName, Resource.AnalogModuleName, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return 2;
            }

            if (System.String.Compare(moduleName, Resource.BDSModuleName, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return 3;
            }

            if (System.String.Compare(moduleName, Resource.ActuatorModule1Name, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return 4;
            }

            if (System.String.Compare(moduleName, Resource.ActuatorModule2Name, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return 5;
            }

            //the rest get sorted by name
            return 0;
        }

        /// <summary>
        /// Both operators defer to Object.Equals. It returns true for two nulls and false when only
        /// one side is null; otherwise it calls Equals(object).
        /// </summary>
        public static bool operator ==(HM800Module left, HM800Module right)
        {
            return System.Object.Equals(left, right);
        }

        public static bool operator !=(HM800Module left, HM800Module right)
        {
            return !System.Object.Equals(left, right);
        }

        public override void ResetCommands()
        {
            _kernelCommands.ResetCommands();
        }

        public override void EnableDiagnostics()
        {
            base.EnableDiagnostics();
            // The executor's diagnostic flag is set under its Gate, after the base state has been
            // enabled.
            lock (CommandExecutor.Gate)
            {
                CommandExecutor.InDiagnosticMode = true;
            }
        }

        public override void DisableDiagnostics()
        {
            // Read before base.DisableDiagnostics, which may change IsDiagnosticsEnabled. Pending
            // commands are reset only if diagnostics had been on.
            var wasEnabled = IsDiagnosticsEnabled;
            base.DisableDiagnostics();
            lock (CommandExecutor.Gate)
            {
                if (wasEnabled)
                {
                    // Runs while Gate is held and before the diagnostic flag is cleared.
                    ResetCommands();
                }
                CommandExecutor.InDiagnosticMode = false;
            }
        }

        protected override void HandleDiagnosticDisableTimeout()
        {
            base.HandleDiagnosticDisableTimeout();
            // Unlike DisableDiagnostics, a timeout resets pending commands unconditionally and
            // leaves InDiagnosticMode unchanged.
            CommandExecutor.ResetCommands();
        }

        protected internal override void EnablePollers()
        {
            // The executor enters diagnostic mode before the pollers start and leaves it before
            // they stop. Neither method takes Gate.
            CommandExecutor.InDiagnosticMode = true;
            base.EnablePollers();
        }

        protected internal override void DisablePollers()
        {
            CommandExecutor.InDiagnosticMode = false;
            base.DisablePollers();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same runtime type, so two different subclasses at one address are
            // unequal here.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            // Passes on to the address comparison.
            return Equals((HM800Module)obj);
        }

        public override int GetHashCode()
        {
            // Hashes Address only, matching Equals, so any two equal modules hash alike.
            return Address.GetHashCode();
        }

        public override void SaveSettings()
        {
            // Nothing is sent while the module is disconnected.
            if (!ConnectionAvailable)
            {
                return;
            }

            foreach (var setting in _settingsCommmands)
            {
                // Each save waits with a limit of 2500. A NoSignal result is logged as a warning
                // and the loop moves on, so one silent setting does not stop the rest.
                var result = SaveSetting(setting);
                if (result == CommandHandlerWaitResult.NoSignal)
                {
                    Logger.WarnFormatted("No signal received while waiting for settings to save on {0}", DisplayName);
                    continue;
                }

                Logger.DebugFormatted("Received signal {0} after waiting for settings to save on {1}", result, DisplayName);
            }
        }

        protected internal static CommandHandlerWaitResult SaveSetting(Func<DeviceCommandCallback, IDeviceCommandResult> settingCommand)
        {
            // Invokes the command with no callback and blocks on its result.
            return CommandHandler.WaitOnResult(settingCommand.Invoke(null), true, 2500);
        }

        public bool Equals(HM800Module other)
        {
            // Uses the overloaded ==, which reaches Object.Equals. For a non-null other it returns
            // false without calling back into this method.
            if (other == null)
            {
                return false;
            }

            // No runtime type check here, unlike Equals(object), so any two modules with the same
            // Address compare equal.
            return ReferenceEquals(this, other) || other.Address == Address;
        }

        public override void ResetCommand(int command)
        {
            _kernelCommands.ResetCommand(command);
        }

        public override IDeviceCommandResult ResetHard(DeviceCommandCallback callback = null)
        {
            return _kernelCommands.ResetHard(callback);
        }

        public override IDeviceCommandResult ResetSoft(DeviceCommandCallback callback = null)
        {
            return _kernelCommands.ResetSoft(callback);
        }

        public override IDeviceCommandResult RetrieveBuildInfo(DeviceCommandCallback callback = null)
        {
            return _kernelCommands.RetrieveBuildInfo(callback);
        }

        public override IDeviceCommandResult RetrieveCanStatus(DeviceCommandCallback callback = null)
        {
            return _kernelCommands.RetrieveCANStatus(callback);
        }

        public override IDeviceCommandResult RetrieveHardwareId(DeviceCommandCallback callback = null)
        {
            return _kernelCommands.RetrieveHardwareId(callback);
        }

        public override IDeviceCommandResult RetrieveSerialNumber(DeviceCommandCallback callback = null)
        {
            return _kernelCommands.RetrieveSerialNumber(callback);
        }

        public override IDeviceCommandResult SetNodeId(byte nodeId, DeviceCommandCallback callback = null)
        {
            //We need the serial number before we can set the node address.
            if (string.IsNullOrEmpty(SerialNumber))
            {
                // Waits with a limit of 5000 and then continues whatever the outcome, so
                // SerialNumber may still be null or empty when it is passed on.
                CommandHandler.WaitOnResult(RetrieveSerialNumber(null), false, 5000);
            }
            return _kernelCommands.SetNodeId(SerialNumber, nodeId, callback);
        }

        public override void StartFirmwareUpdate(HM800Firmware firmware)
        {
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }

            // Gate makes this exclusive with StopFirmwareUpdate, Dispose and the diagnostic
            // toggles, which also lock it.
            lock (_kernelCommands.Gate)
            {
                // Disposes any earlier updater and detaches its handler before a new updater is
                // created.
                CleanUpFirmwareUpdater();

                _waitingForReset = false;
                _firmwareUpdater = _kernelCommands.GetFirmwareUpdater(firmware);
                // The handler is attached and FirmwareUpdateInProgress is set before StartUpdate.
                // Otherwise early status events would be missed and early replies dropped by the
                // check in HandleFirmwareUpdateReply.
                _firmwareUpdater.UpdateStatusChanged += WhenFirmwareUpdateStatusChanges;
                FirmwareUpdateInProgress = true;
                _firmwareUpdater.StartUpdate();
            }
        }

        public override void StopFirmwareUpdate()
        {
            lock (_kernelCommands.Gate)
            {
                // The early return makes a second stop a no-op.
                if (!FirmwareUpdateInProgress)
                {
                    //no device update is currently in progress
                    return;
                }

                lock (_firmwareUpdateGate)
                {
                    if (_firmwareUpdater != null)
                    {
                        _firmwareUpdater.Dispose();
                        _firmwareUpdater = null;
                    }
                }

                _waitingForReset = false;
                // Once this is false, HandleFirmwareUpdateReply ignores further replies.
                FirmwareUpdateInProgress = false;
            }
        }

        protected internal void RegisterRefreshSettingCommand(Func<IDeviceCommandResult> command)
        {
            //dont't add the same command twice
            if (_settingRefreshCommands.Contains(command))
            {
                return;
            }

            _settingRefreshCommands.Add(command);
        }

        public override void RefreshSettings()
        {
            foreach (Func<IDeviceCommandResult> command in _settingRefreshCommands)
            {
                // Each refresh waits up to SettingsRefreshTimeout, and any result other than
                // success is logged and skipped. Unlike SaveSettings, there is no connection check
                // first.
                var result = CommandHandler.WaitOnResult(command.Invoke(), true, SettingsRefreshTimeout);
                if (result != CommandHandlerWaitResult.Succeeded)
                {
                    Logger.WarnFormatted("Failed to receive reply on refresh settings for {0}.  Result: {1}", DisplayName, result);
                    continue;
                }
            }
        }

        internal override void HandleFirmwareUpdateReply(byte[] data)
        {
            lock (_firmwareUpdateGate)
            {
                // data[1] is the mode byte, so data must hold at least two bytes. Enum.ToObject
                // accepts values outside the defined members without an error.
                var mode = data[1];
                // The mode is recorded even when no update is running.
                BootloaderMode = (BootloaderMode)Enum.ToObject(typeof(BootloaderMode), mode);
                if (_firmwareUpdater == null || !FirmwareUpdateInProgress)
                {
                    //Firmware updater can be null if you don't recycle hardware and you reopen the interface while module was in bootloader.
                    return;
                }

                // Forwarded while _firmwareUpdateGate is held, so neither cleanup nor stop can
                // dispose the updater during the call.
                _firmwareUpdater.HandleFirmwareReply(data);
            }
        }

        internal virtual void HandleModuleReset(bool expected)
        {
            //Note: Restoring a module back to a normal state only occurs after the firmware update process has completed or if the module has been reset.
            InBootloader = false;
            BootloaderMode = BootloaderMode.NotInBootloader;
            // Setting ConnectionAvailable also sets IsEnabled to true and clears bootloader state
            // a second time.
            ConnectionAvailable = true;

            if (!expected)
            {
                // An unexpected reset raises ResetUnexpectedly and never reaches the updater.
                RaiseUnexpectedModuleReset();
                return;
            }

            lock (_firmwareUpdateGate)
            {
                // Read under the lock, so a concurrent stop cannot null it between the check and
                // HandleReset.
                var updater = _firmwareUpdater;
                if (updater == null)
                {
                    return;
                }
                updater.HandleReset();
            }
        }

        protected virtual void OnCommandFailed(object sender, ErrorEventArgs e)
        {
            // The delegate is copied first, so an unsubscribe between the check and the call
            // cannot cause a null invocation. The other Raise methods follow the same pattern.
            var handler = CommandFailed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void RaiseFirmwareUpdateStatusChanged(FirmwareUpdateStatusChangedEventArgs args)
        {
            var handler = FirmwareUpdateStatusChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void RaiseResetToBootloader()
        {
            var handler = ResetToBootloader;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected virtual void RaiseUnexpectedModuleReset()
        {
            var handler = ResetUnexpectedly;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first. The updater is then cleaned up under Gate so that it
            // cannot overlap a start or stop.
            base.Dispose(disposing);
            if (disposing)
            {
                lock (_kernelCommands.Gate)
                {
                    CleanUpFirmwareUpdater();
                }
            }
        }

        protected void RegisterStoreSettingCommand(Func<DeviceCommandCallback, IDeviceCommandResult> commandFunc)
        {
            if (commandFunc == null)
            {
                throw new ArgumentNullException("commandFunc");
            }

            // Duplicates are kept, so a command registered twice runs twice in SaveSettings.
            _settingsCommmands.Add(commandFunc);
        }

        private void CleanUpFirmwareUpdater()
        {
            lock (_firmwareUpdateGate)
            {
                if (_firmwareUpdater != null)
                {
                    // The handler is removed before Dispose, so the discarded updater no longer
                    // reaches WhenFirmwareUpdateStatusChanges.
                    _firmwareUpdater.UpdateStatusChanged -= WhenFirmwareUpdateStatusChanges;
                    _firmwareUpdater.Dispose();
                    _firmwareUpdater = null;
                }
            }
            // Cleared even when no updater existed, and outside _firmwareUpdateGate.
            FirmwareUpdateInProgress = false;
        }

        /// <summary>
        /// Trace of how statuses are handled. JumpingToApplication sets _waitingForReset and is
        /// forwarded. A later Idle then runs the build-info check. Completed, or Idle without that
        /// flag, ends the update and is forwarded unchanged. Any other status is only forwarded.
        /// </summary>
        private void WhenFirmwareUpdateStatusChanges(object sender, FirmwareUpdateStatusChangedEventArgs e)
        {
            if (e.Status == FirmwareUpdateStatus.JumpingToApplication)
            {
                //expecting a jump to application firmware update command/reset on JTAPP
                _waitingForReset = true;
            }

            if (e.Status == FirmwareUpdateStatus.Idle
             || e.Status == FirmwareUpdateStatus.Completed)
            {
                //update is finished
                if ((e.Status == FirmwareUpdateStatus.Idle && _waitingForReset))
                {
                    //normal status for finished firmware update, 
                    //query for a device info refresh to make sure the jump to app worked
                    using (var result = RetrieveBuildInfo(null))
                    {
                        // Blocks the thread raising the status event for up to 3000 ms. On success
                        // it clears bootloader state and reports Completed at 100 instead of Idle.
                        // On failure or timeout it forwards the original Idle.
                        result.CommandWaitHandle.WaitOne(3000);
                        if (result.CompletedSuccessfully)
                        {
                            InBootloader = false;
                            BootloaderMode = BootloaderMode.NotInBootloader;
                            RaiseFirmwareUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(100, FirmwareUpdateStatus.Completed));
                        }
                        else
                        {
                            RaiseFirmwareUpdateStatusChanged(e);
                        }
                    }

                    // Both flags are cleared whichever way the check went.
                    _waitingForReset = false;
                    FirmwareUpdateInProgress = false;
                    return;
                }

                FirmwareUpdateInProgress = false;
                RaiseFirmwareUpdateStatusChanged(e);
                return;
            }

            RaiseFirmwareUpdateStatusChanged(e);
        }
    }
}
