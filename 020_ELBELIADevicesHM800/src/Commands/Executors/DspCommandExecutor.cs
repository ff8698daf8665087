namespace ELBELIA.Devices.HM800.Commands.Executors
{
    #region Using Directives

    using System;
    using ELBELIA.Devices;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.Properties;

    #endregion

    /// <summary>
    /// Defines the class that implements the command executor for an ELBELIA-800 DSP module.
    /// </summary>
    public class DspCommandExecutor : AnalogCommandExecutor
    {
        /// <summary>
        /// Constructs an instance of the HM800.Commands.DspCommandExecutor class based on the input commands.
        /// </summary>
        /// <param name="commands">Specifies an IDspCommands object that provides the commands for this module command
        /// executor.</param>
        /// <param name="kernelCommands">Specifies an IKernelCommands object that provides commands for this module
        /// command executor.</param>
        /// <param name="moduleAddress">Specifies the module address for this module command executor.</param>
        /// <param name="moduleName">Specifies the module name associated with the module address.</param>
        /// <param name="logger">Specifies the logger used for reporting internal messages for diagnostics purposes for
        /// this module command executor.</param>
        public DspCommandExecutor(
            IDspCommands commands,
            IKernelCommands kernelCommands,
            byte moduleAddress,
            string moduleName,
            IDeviceLogger logger)
            : base(commands, kernelCommands, moduleAddress, moduleName, logger)
        {
            // Keep the interface-typed reference so the DSP-specific calls below can reach members
            // the base analog executor does not expose.
            DspCommands = commands;

            // Each transform is keyed by the same command key later passed to ExecuteCommand, so a
            // device failure under that key surfaces as an HM800CommandFailedException with a
            // DSP-specific message, with the original exception kept as the inner exception.
            // Changing a key in an ExecuteCommand call without changing it here loses the specific
            // message.
            RegisterExceptionTransform(0x37, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.DspRetrieveTestWeightSettingsErrorMessage, exception);
                });

            // Key 0x38 is also the key that CheckTestWeightTare locks, and the key that blocks the
            // retrieve test weight commands.
            RegisterExceptionTransform(0x38, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.DspCheckTestWeightTareErrorMessage, exception);
                });

            // Only TareTestWeight runs under 0x3C.
            RegisterExceptionTransform(0x3C, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(Resource.DspTareErrorMessage, exception);
                });

            // Covers StoreTestWeightSettings.
            RegisterExceptionTransform(0x3B, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.DspStoreTestWeightSettingsErrorMessage, exception);
                });

            // Key 0x3A is shared by RetrieveTestWeight, RetrieveSmartTestWeight and
            // StartSmartTestWeightWeigh, so a failure in any of them gets this same request test
            // weight message.
            RegisterExceptionTransform(0x3A, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(Resource.DspRequestTestWeightErrorMessage, exception);
                });

            // Covers ResetTestWeightSettings.
            RegisterExceptionTransform(0x39, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.DspResetTestWeightSettingsErrorMessage, exception);
                });

            // Covers only the DSP firmware version read. The M2 version read runs under 0x3E,
            // which gets no transform in this constructor.
            RegisterExceptionTransform(0x2B, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.DspRetrieveFirmwareVersionErrorMessage, exception);
                });
        }

        /// <summary>
        /// Gets the dsp module commands.
        /// </summary>
        /// <value>The Dsp module commands.</value>
        protected internal IDspCommands DspCommands { get; private set; }

        /// <summary>
        /// Attempts to load the state machine with the retrieve test weight settings command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public virtual IDeviceCommandResult RetrieveTestWeightSettings(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x37, 
                    callback, 
                    delegate { return DspCommands.RetrieveTestWeightSettings(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the abort test weight calibration command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult AbortTestWeightCalibration(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return 
                ExecuteCommand(
                    0x36, 
                    callback, 
                    delegate { return DspCommands.AbortTestWeightCalibration(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the calibrate empty test weight command.
        /// </summary>
        /// <param name="calibrationWeight">Specifies the weight value to use (in grams) when calibrating the test
        /// weight.</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult CalibrateEmptyTestWeight(int calibrationWeight, DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return 
                ExecuteCommand(
                    0x35, 
                    callback, 
                    delegate { return DspCommands.BeginEmptyTestWeightCalibration(calibrationWeight); });
        }

        /// <summary>
        /// Attempts to load the state machine with the calibrate test weight command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult CalibrateTestWeight(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x35, 
                    callback, 
                    delegate { return DspCommands.BeginTestWeightCalibration(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the check test weight tare command.
        /// </summary>
        /// <param name="weighTime">Specifies the amount of time to weigh (in milliseconds).</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult CheckTestWeightTare(int weighTime, DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when retrieving test weight in order to prevent command failure.
            InvalidOperationException failureException = null;
            // Stays null on the success path. It is only set when the lock attempt fails, and it
            // is then handed both to the immediate failure handler and to the caller.
            DeviceCommandResult failureResult = null;
            // The out value from TryLockKey is not read again in this method.
            int blockDynamicKey;

            // Query the command preconditions for this command and return before even trying to execute the command if
            // they fail.
            if (!CommandProcessor.TryLockKey(0x38, out blockDynamicKey, 0x3A))
            {
            // Per its message, this failure means a retrieve test weight command (key 0x3A) is
            // outstanding. A tare check and a test weight read may not overlap.
            failureException =
                new InvalidOperationException(Resource.DspModuleRetrievingTestWeightBlockError);
            // The result returned on this path is built with key 0x3A, not 0x38, while the failure
            // below is reported under 0x38. Callers that inspect the result's key will see 0x3A.
            failureResult = new DeviceCommandResult(0x3A);
            }

            // Check to see if the precondition failed. If so, just call the executor failure callback from here
            // instead of calling the state machine.
            if (failureException != null)
            {
                // Reports the failure through the same callback path a device failure would use,
                // without touching the device. The caller therefore handles both kinds of failure
                // the same way. Both flags are true in normal mode and both are false in
                // diagnostic mode.
                CommandProcessor.ProcessImmediateFailure(
                    0x38, 
                    failureResult, 
                    callback, 
                    failureException, 
                    !InDiagnosticMode, 
                    !InDiagnosticMode);

                // Return the failure result.
                return failureResult;
            }

            // Notice that we turn off queued execution if in diagnostic mode as a workaround for the behavior in the
            // underlying device. For some reason at this time we cannot allow multiple commands outstanding at the
            // same time on the diagnostic port.
            return 
                ExecuteCommand(
                    0x38, 
                    callback, 
                    delegate { return DspCommands.CheckTestWeightTare(weighTime); }, 
                    InDiagnosticMode);
        }

        /// <summary>
        /// Attempts to configure streaming to a host system.
        /// </summary>
        /// <param name="control">Specifies the streaming control setting for the DSP module.</param>
        /// <param name="rate">Specifies the streaming rate setting for the DSP module.</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult ConfigureStreaming(byte control, byte rate, DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x3D, 
                    callback, 
                    delegate { return DspCommands.ConfigureDataStream(control, rate); });
        }

        /// <summary>
        /// Attempts to load the state machine with the reset test weight settings command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult ResetTestWeightSettings(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x39, 
                    callback, 
                    delegate { return DspCommands.ResetTestWeightSettings(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the retrieve Dsp module firmware version command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult RetrieveDspFirmwareVersion(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x2B, 
                    callback, 
                    delegate { return DspCommands.RetrieveDspFirmwareVersion(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the retrieve M2 module firmware version command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult RetrieveM2FirmwareVersion(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x3E, 
                    callback, 
                    delegate { return DspCommands.RetrieveM2FirmwareVersion(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the retrieve test weight command.
        /// </summary>
        /// <param name="weighTime">Specifies the amount of time to weigh (in milliseconds).</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult RetrieveTestWeight(int weighTime, DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when checking test weight tare in order to prevent command
            // failure.
            InvalidOperationException failureException = null;
            // Used only when the lock attempt fails. On success ExecuteCommand builds the result
            // instead.
            DeviceCommandResult failureResult = null;
            // The out value from TryLockKey is not read again in this method.
            int blockDynamicKey;

            // Query the command preconditions for this command and return before even trying to execute the command if
            // they fail.
            if (!CommandProcessor.TryLockKey(0x3A, out blockDynamicKey, 0x38))
            {
            // Key 0x3A is refused while 0x38 (check test weight tare) is held. CheckTestWeightTare
            // applies the reverse check, so only one of the two can be in flight.
            failureException =
                new InvalidOperationException(Resource.DspModuleCheckingTestWeightTareBlockMessage);
            // Built under the same key the command would have run under, so callers see a
            // consistent key on failure and on success.
            failureResult = new DeviceCommandResult(0x3A);
            }

            // Check to see if the precondition failed. If so, just call the executor failure callback from here
            // instead of calling the state machine.
            if (failureException != null)
            {
                // The device is never contacted on this path. The callback is invoked from here,
                // and the same failure result object is returned to the caller.
                CommandProcessor.ProcessImmediateFailure(
                    0x3A, 
                    failureResult, 
                    callback, 
                    failureException, 
                    !InDiagnosticMode, 
                    !InDiagnosticMode);

                // Return the failure result.
                return failureResult;
            }

            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            // Notice that we turn off queued execution if in diagnostic mode as a workaround for the behavior in the
            // underlying device. For some reason at this time we cannot allow multiple commands outstanding at the
            // same time on the diagnostic port.
            return
                ExecuteCommand(
                    0x3A, 
                    callback, 
                    delegate { return DspCommands.RequestTestWeight(weighTime); }, 
                    InDiagnosticMode);
        }

        /// <summary>
        /// Attempts to load the state machine with the save test weight calibraton settings command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult SaveTestWeightCalibrationSettings(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x35, 
                    callback, 
                    delegate { return DspCommands.FinishTestWeightCalibration(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the store test weight settings command.
        /// </summary>
        /// <param name="dspSettings">Specifies the test weight settings.</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult StoreTestWeightSettings(DspSettings dspSettings, DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x3B, 
                    callback, 
                    delegate { return DspCommands.StoreTestWeightSettings(dspSettings); });
        }

        /// <summary>
        /// Attempts to load the state machine with the test weight tare command.
        /// </summary>
        /// <param name="weighTime">Specifies the amount of time to weigh (in milliseconds).</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult TareTestWeight(int weighTime, DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            // The actual command takes some special processing since we want device state to dictate when exactly to
            // save the current settings. This is a special situation where the state machine will collaborate with
            // command executor output to determine when to save settings.
            return
                ExecuteCommand(
                    0x3C, 
                    callback, 
                    delegate { return DspCommands.TareTestWeightLoadCell(weighTime); }, 
                    true);
        }

        /// <summary>
        /// Attempts to load the state machine with the update device firmware command.
        /// </summary>
        /// <param name="frame">Specifies the firmware image to use when updating.</param>
        /// <returns>Returns the state of the command execution.</returns>
        public CommandExecutionState UpdateDspFirmware(byte[] frame)
        {
            // Not routed through ExecuteCommand, so this call takes no key, takes no callback and
            // gets no exception transform. The caller receives the execution state directly.
            return DspCommands.UpdateDspFirmware(frame);
        }

        /// <summary>
        /// Attempts to load the state machine with the update M2 module firmware command.
        /// </summary>
        /// <param name="frame">Specifies the firmware image to use when updating.</param>
        /// <returns>Returns the state of the command execution.</returns>
        public CommandExecutionState UpdateM2Firmware(byte[] frame)
        {
            // Like the DSP update, this bypasses the key and callback machinery and returns the
            // state from the commands object unchanged.
            return DspCommands.UpdateM2Firmware(frame);
        }

        /// <summary>
        /// Attempts to load the state machine with the retrieve test weight command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        internal IDeviceCommandResult RetrieveSmartTestWeight(DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when checking test weight tare in order to prevent command
            // failure.
            InvalidOperationException failureException = null;
            // Set only when the key check below refuses the command.
            DeviceCommandResult failureResult = null;
            // The out value from TryLockKey is not read again in this method.
            int blockDynamicKey;

            // Query the command preconditions for this command and return before even trying to execute the command if
            // they fail.
            if (!CommandProcessor.TryLockKey(0x3A, out blockDynamicKey, 0x38))
            {
            // Shares key 0x3A and the same blocking rule with RetrieveTestWeight. A smart test
            // weight read is therefore also refused while a tare check (0x38) is held, and the two
            // kinds of read exclude each other.
            failureException =
                new InvalidOperationException(Resource.DspModuleCheckingTestWeightTareBlockMessage);
            // Keyed 0x3A to match the key the command itself runs under.
            failureResult = new DeviceCommandResult(0x3A);
            }

            // Check to see if the precondition failed. If so, just call the executor failure callback from here
            // instead of calling the state machine.
            if (failureException != null)
            {
                // Both flags follow diagnostic mode in the same way as in the other blocked
                // commands of this class.
                CommandProcessor.ProcessImmediateFailure(
                    0x3A, 
                    failureResult, 
                    callback, 
                    failureException, 
                    !InDiagnosticMode, 
                    !InDiagnosticMode);

                // Return the failure result.
                return failureResult;
            }

            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            // Notice that we turn off queued execution if in diagnostic mode as a workaround for the behavior in the
            // underlying device. For some reason at this time we cannot allow multiple commands outstanding at the
            // same time on the diagnostic port.
            return
                ExecuteCommand(
                    0x3A, 
                    callback, 
                    delegate { return DspCommands.RetrieveSmartTestWeightData(); }, 
                    InDiagnosticMode);
        }

        /// <summary>
        /// Attempts to load the state machine with the retrieve weight command used in support of the smart weights
        /// service.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        internal IDeviceCommandResult RetrieveSmartWeight(DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when checking tare in order to prevent command failure.
            InvalidOperationException failureException = null;
            // Set only when the key check below refuses the command.
            DeviceCommandResult failureResult = null;
            // The out value from TryLockKey is not read again in this method.
            int blockDynamicKey;

            // Query the command preconditions for this command and return before even trying to execute the command if
            // they fail.
            if (!CommandProcessor.TryLockKey(0x0C, out blockDynamicKey, 0x2E))
            {
            // Here the weight key 0x0C is refused while key 0x2E is held. Going by the resource
            // name, 0x2E is the tare check of the analog executor. This is a different pair of
            // keys from the test weight pair 0x3A and 0x38.
            failureException =
                new InvalidOperationException(Resource.AnalogErrorRetrieveWeightWhileCheckingTare);
            // Built with 0x0C, the key the smart weight command runs under.
            failureResult = new DeviceCommandResult(0x0C);
            }

            // Check to see if the precondition failed. If so, just call the executor failure callback from here
            // instead of calling the state machine.
            if (failureException != null)
            {
                // Reported under 0x0C. Unlike the test weight reads, the ExecuteCommand call that
                // follows passes no queuing flag.
                CommandProcessor.ProcessImmediateFailure(
                    0x0C, 
                    failureResult, 
                    callback, 
                    failureException, 
                    !InDiagnosticMode, 
                    !InDiagnosticMode);

                // Return the failure result.
                return failureResult;
            }

            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x0C, 
                    callback, 
                    delegate { return DspCommands.RetrieveSmartWeight(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the start smart test weight weigh command.
        /// </summary>
        /// <param name="weighTime">Specifies the amount of time to weigh (in milliseconds).</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        internal IDeviceCommandResult StartSmartTestWeightWeigh(int weighTime, DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when checking test weight tare in order to prevent command
            // failure.
            InvalidOperationException failureException = null;
            // Set only when the key check below refuses the command.
            DeviceCommandResult failureResult = null;
            // The out value from TryLockKey is not read again in this method.
            int blockDynamicKey;

            // Query the command preconditions for this command and return before even trying to execute the command if
            // they fail.
            if (!CommandProcessor.TryLockKey(0x3A, out blockDynamicKey, 0x38))
            {
            // Starting a smart test weight weigh is blocked by a tare check (0x38) in the same way
            // as the test weight reads, because it shares key 0x3A with them.
            failureException =
                new InvalidOperationException(Resource.DspModuleCheckingTestWeightTareBlockMessage);
            // Keyed 0x3A to match the command key.
            failureResult = new DeviceCommandResult(0x3A);
            }

            // Check to see if the precondition failed. If so, just call the executor failure callback from here
            // instead of calling the state machine.
            if (failureException != null)
            {
                // Both flags follow diagnostic mode in the same way as in the other blocked
                // commands of this class.
                CommandProcessor.ProcessImmediateFailure(
                    0x3A, 
                    failureResult, 
                    callback, 
                    failureException, 
                    !InDiagnosticMode, 
                    !InDiagnosticMode);

                // Return the failure result.
                return failureResult;
            }

            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            // Notice that we turn off queued execution if in diagnostic mode as a workaround for the behavior in the
            // underlying device. For some reason at this time we cannot allow multiple commands outstanding at the
            // same time on the diagnostic port.
            return
                ExecuteCommand(
                    0x3A, 
                    callback, 
                    delegate { return DspCommands.StartTestWeightSmartWeigh(weighTime); }, 
                    InDiagnosticMode);
        }

        /// <summary>
        /// Attempts to load the state machine with the start smart weight weigh command.
        /// </summary>
        /// <param name="weighTime">Specifies the amount of time to weigh (in milliseconds).</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        internal IDeviceCommandResult StartSmartWeightWeigh(int weighTime, DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when checking tare in order to prevent command failure.
            InvalidOperationException failureException = null;
            // Set only when the key check below refuses the command.
            DeviceCommandResult failureResult = null;
            // The out value from TryLockKey is not read again in this method.
            int blockDynamicKey;

            // Query the command preconditions for this command and return before even trying to execute the command if
            // they fail.
            if (!CommandProcessor.TryLockKey(0x0C, out blockDynamicKey, 0x2E))
            {
            // Uses the same 0x0C and 0x2E pair as RetrieveSmartWeight. A weigh start and a smart
            // weight read therefore share one key, and both are refused during a tare check.
            failureException =
                new InvalidOperationException(Resource.AnalogErrorRetrieveWeightWhileCheckingTare);
            // Keyed 0x0C to match the command key.
            failureResult = new DeviceCommandResult(0x0C);
            }

            // Check to see if the precondition failed. If so, just call the executor failure callback from here
            // instead of calling the state machine.
            if (failureException != null)
            {
                // Both flags follow diagnostic mode in the same way as in the other blocked
                // commands of this class.
                CommandProcessor.ProcessImmediateFailure(
                    0x0C, 
                    failureResult, 
                    callback, 
                    failureException, 
                    !InDiagnosticMode, 
                    !InDiagnosticMode);

                // Return the failure result.
                return failureResult;
            }

            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x0C, 
                    callback, 
                    delegate { return DspCommands.StartSmartWeightWeigh(weighTime); });
        }

        /// <summary>
        /// Attempts to load the state machine with the retrieve raw Dsp data command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        internal IDeviceCommandResult RetrieveRawDspData(DeviceCommandCallback callback)
        {
            // Create the command context object.
            return
                ExecuteCommand(
                    0x46, 
                    callback, 
                    delegate { return DspCommands.RetrieveRawDspData(); });
        }
    }
}
