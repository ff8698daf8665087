namespace ELBELIA.Devices.HM800.Commands.Executors
{
    #region Using Directives

    using System;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.HM800.Modules;
    using ELBELIA.Devices.HM800.Modules.Actuators;
    using ELBELIA.Devices.Properties;

    #endregion

    /// <summary>
    /// Defines the class that implements the command executor for an ELBELIA-800 console module.
    /// </summary>
    public class ConsoleCommandExecutor : KernelCommandExecutor
    {
        /// <summary>
        /// Constructs an instance of the HM800.Commands.ConsoleCommandExecutor class based on the input commands.
        /// </summary>
        /// <param name="consoleCommands">Specifies an IConsoleCommands object that provides the commands for this
        /// module command executor.</param>
        /// <param name="kernelCommands">Specifies an IKernelCommands object that provides module commands for this
        /// module command executor.</param>
        /// <param name="moduleAddress">Specifies the module address for this module command executor.</param>
        /// <param name="moduleName">Specifies the module name associated with the Module address.</param>
        /// <param name="logger">Specifies the logger for this module command executor to use for diagnostic
        /// reporting.</param>
        public ConsoleCommandExecutor(
            IConsoleCommands consoleCommands,
            IKernelCommands kernelCommands,
            byte moduleAddress,
            string moduleName,
            IDeviceLogger logger)
            : base(kernelCommands, moduleAddress, moduleName, logger)
        {
            // Checked before any transform is registered, so a null argument fails construction
            // outright. Without this check the failure would only appear later, on the first
            // command.
            if (consoleCommands == null)
            {
                // The parameter name is passed as a literal string, so it must be updated by hand
                // if the parameter is renamed.
                throw new ArgumentNullException("consoleCommands");
            }

            // Every console command below goes through this reference. The constructor check above
            // guarantees it is never null.
            ConsoleCommands = consoleCommands;

            // Each key here is the one its ExecuteCommand call uses. The flush transform (0x24)
            // covers FlushClassic.
            RegisterExceptionTransform(0x24, delegate(Exception innerException)
                {
                    return new HM800CommandFailedException(Resource.ConsoleErrorFlush, innerException);
                });
            
            // Covers RetrieveSwitchStatus.
            RegisterExceptionTransform(0x27, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.ConsoleErrorGetSwitchStatus, exception);
                });

            // Covers SaveActuatorSettings. All eight actuator settings travel in a single 0x22
            // command, so one failure message covers all four actuators.
            RegisterExceptionTransform(0x22, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.ConsoleErrorManualSetup, exception);
                });

            // Covers SetStopGoLight.
            RegisterExceptionTransform(0x23, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.ConsoleErrorSetStopGo, exception);
                });

            // Covers ShutdownClassicStateMachine.
            RegisterExceptionTransform(0x25, delegate(Exception innerException)
                {
                    return new HM800CommandFailedException(
                        Resource.ConsoleErrorStopClassic, innerException);
                });

            // Key 0x26 is the start command's key. FlushClassic and ShutdownClassicStateMachine
            // both refuse to run while 0x26 is held.
            RegisterExceptionTransform(0x26, delegate(Exception exception)
                {
                    return new HM800CommandFailedException(
                        Resource.ConsoleErrorStartClassic, exception);
                });
        }

        /// <summary>
        /// Gets the console module commands.
        /// </summary>
        /// <value>The console module commands.</value>
        protected internal IConsoleCommands ConsoleCommands { get; private set; }

        /// <summary>
        /// Attempts to load the state machine with the flush classic command.
        /// </summary>
        /// <param name="shutdownAfterFlush">Specifies whether to shutdown the classic state machine after flushing
        /// finishes.</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult FlushClassic(bool shutdownAfterFlush, DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when shutting down or starting classic in order to prevent
            // command failure.
            InvalidOperationException failureException = null;
            // Set only when one of the key checks below refuses the command.
            DeviceCommandResult failureResult = null;

            // Holding Gate keeps the key checks and the ExecuteCommand call together. Without it,
            // another thread that also takes Gate could register 0x25 or 0x26 between the check
            // and the execution.
            lock (Gate)
            {
                // Query the command preconditions for this command and return before even trying to execute the
                // command if they fail.
                if (CommandProcessor.HasKey(0x26))
                {
                    // A pending start (0x26) is checked first. If start and shutdown are both
                    // held, the caller therefore gets the start-related message.
                    failureException = new InvalidOperationException(Resource.ConsoleErrorFlushNotStarted);
                    // Both failure branches return a result under 0x24, the flush key.
                    failureResult = new DeviceCommandResult(0x24);
                }
                else if (CommandProcessor.HasKey(0x25))
                {
                    // Per its message, a flush is refused while a shutdown (0x25) is outstanding.
                    failureException = new InvalidOperationException(Resource.ConsoleErrorFlushShuttingDown);
                    // Keyed 0x24 to match the flush command key.
                    failureResult = new DeviceCommandResult(0x24);
                }

                // Check to see if the precondition failed. If so, just call the executor failure callback from here
                // instead of calling the state machine.
                if (failureException != null)
                {
                    // Still inside Gate, so the failure is reported before any other command can
                    // change the held keys.
                    CommandProcessor.ProcessImmediateFailure(
                        0x24,
                        failureResult,
                        callback,
                        failureException,
                        !InDiagnosticMode,
                        !InDiagnosticMode);

                    // Return the failure result.
                    return failureResult;
                }

                // Executed inside the lock, so this command's key is registered before Gate is
                // released.
                return
                    ExecuteCommand(
                        0x24,
                        callback,
                        delegate { return ConsoleCommands.FlushClassic(shutdownAfterFlush); });
            }
        }

        /// <summary>
        /// Prints the specified data to the console.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Returns the state of the command execution.</returns>
        public CommandExecutionState Print(string data)
        {
            // Bypasses the key, callback and transform machinery. The caller receives the
            // execution state directly, and no ConsoleError message is applied on failure.
            return ConsoleCommands.Print(data);
        }

        /// <summary>
        /// Attempts to load the state machine with the get switch status command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult RetrieveSwitchStatus(DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x27, 
                    callback, 
                    delegate { return ConsoleCommands.GetConsoleSwitches(); });
        }

        /// <summary>
        /// Attempts to load the state machine with the save actuator settings command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <param name="actuator1OpenSettings">Specifies the open settings for actuator number 1.</param>
        /// <param name="actuator1CloseSettings">Specifies the close settings for actuator number 1.</param>
        /// <param name="actuator2OpenSettings">Specifies the open settings for actuator number 2.</param>
        /// <param name="actuator2CloseSettings">Specifies the close settings for actuator number 2.</param>
        /// <param name="actuator3OpenSettings">Specifies the open settings for actuator number 3.</param>
        /// <param name="actuator3CloseSettings">Specifies the close settings for actuator number 3.</param>
        /// <param name="actuator4OpenSettings">Specifies the open settings for actuator number 4.</param>
        /// <param name="actuator4CloseSettings">Specifies the close settings for actuator number 4.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult SaveActuatorSettings(
            DeviceCommandCallback callback,
            ActuationSetup actuator1OpenSettings,
            ActuationSetup actuator1CloseSettings,
            ActuationSetup actuator2OpenSettings,
            ActuationSetup actuator2CloseSettings,
            ActuationSetup actuator3OpenSettings,
            ActuationSetup actuator3CloseSettings,
            ActuationSetup actuator4OpenSettings,
            ActuationSetup actuator4CloseSettings)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x22, 
                    callback, 
                    delegate
                        {
                            // The argument order matters. The settings are passed positionally as
                            // open then close for each actuator, from 1 to 4, and swapping two of
                            // them would go unnoticed by the compiler.
                            return
                                ConsoleCommands.SetManualSetup(
                                    actuator1OpenSettings, 
                                    actuator1CloseSettings, 
                                    actuator2OpenSettings, 
                                    actuator2CloseSettings, 
                                    actuator3OpenSettings, 
                                    actuator3CloseSettings, 
                                    actuator4OpenSettings, 
                                    actuator4CloseSettings);
                        });
        }

        /// <summary>
        /// Attempts to load the state machine with the set stop go light command.
        /// </summary>
        /// <param name="color">Specifies the color to use when lighting the stop/go light.</param>
        /// <param name="state">Specifies the state to light the stop/go light to (on, off, flashing etc.).</param>
        /// <param name="brightness">Specifies the brightness level to light the stop/go light to.</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult SetStopGoLight(
            StopGoLightColor color, 
            StopGoLightState state, 
            int brightness, 
            DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return
                ExecuteCommand(
                    0x23, 
                    callback, 
                    delegate { return ConsoleCommands.SetStopGoLight(color, state, brightness); });
        }

        /// <summary>
        /// Attempts to load the state machine with the shutdown classic command.
        /// </summary>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult ShutdownClassicStateMachine(DeviceCommandCallback callback)
        {
            // Notice that block issuing of this command when shutting down or starting classic in order to prevent
            // command failure.
            InvalidOperationException failureException = null;
            // Set only when the key check below refuses the command.
            DeviceCommandResult failureResult = null;

            // Holding Gate keeps the start-key check and the execution together, as in
            // FlushClassic.
            lock (Gate)
            {
                // Query the command preconditions for this command and return before even trying to execute the
                // command if they fail.
                if (CommandProcessor.HasKey(0x26))
                {
                    // A shutdown is refused while a start (0x26) is outstanding. It reuses the
                    // flush message for this case.
                    failureException = new InvalidOperationException(Resource.ConsoleErrorFlushNotStarted);
                    // Keyed 0x25 to match the shutdown command key.
                    failureResult = new DeviceCommandResult(0x25);
                }

                // Check to see if the precondition failed. If so, just call the executor failure callback from here
                // instead of calling the state machine.
                if (failureException != null)
                {
                    // Reported under 0x25 while still holding Gate.
                    CommandProcessor.ProcessImmediateFailure(
                        0x25,
                        failureResult,
                        callback,
                        failureException,
                        !InDiagnosticMode,
                        !InDiagnosticMode);

                    // Return the failure result.
                    return failureResult;
                }

                // Runs inside the lock, so key 0x25 is already held by the time a concurrent
                // FlushClassic checks it.
                return
                    ExecuteCommand(
                        0x25,
                        callback,
                        delegate { return ConsoleCommands.ShutdownClassicStateMachine(); });
            }
        }

        /// <summary>
        /// Attempts to load the state machine with the start classic command.
        /// </summary>
        /// <param name="setup">Specifies the classic setup.</param>
        /// <param name="callback">Specifies the delegate method to call when the command has completed (whether
        /// succeeded or failed.</param>
        /// <returns>Returns a IDeviceCommandResult interface object immediately that provides information about what
        /// command is being executed and what the results are when the command completes.</returns>
        public IDeviceCommandResult StartClassicStateMachine(
            ClassicStateMachineSetup setup,
            DeviceCommandCallback callback)
        {
            // Create the command context object. Notice that none of the command preconditions apply to this command
            // so it is allowed to be executed at any time.
            return 
                ExecuteCommand(
                    0x26,
                    callback,
                    delegate { return ConsoleCommands.StartClassicStateMachine(setup); });
        }
    }
}
