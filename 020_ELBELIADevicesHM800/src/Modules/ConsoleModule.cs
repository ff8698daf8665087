/*
 * Drives the operator console through a ConsoleCommandExecutor. The constructor registers a reply
 * handler for each of five command ids, and the public methods forward straight to the executor.
 * The internal methods are the way back in, through which the handlers log and raise the module's
 * events. AutoManualMode has a public setter and nothing in this class changes it, so it holds
 * whatever was last assigned.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// The operator console (front panel): display and printer, stop/go light, auto/manual switch,
    /// manual actuator setup and the classic state machine.
    /// </summary>
    public class ConsoleModule : HM800Module
    {
        /// <summary>
        /// Replies carrying one of these ids go to the handler registered for that id in the
        /// constructor, so changing an id changes which replies reach that handler.
        /// </summary>
        private const byte ClassicStateMachineCommandId = 118;
        private const byte PrintCommandId = 119;
        private const byte ManualSetupCommandId = 120;
        private const byte GetStatusCommandId = 122;
        private const byte SetStopGoLightCommandId = 124;

        /// <summary>Keys of the classic state machine commands (see ConsoleCommandExecutor).</summary>
        public static class Command
        {
            /// <summary>Key of FlushClassic.</summary>
            public const int ClassicFlushStart = 0x24;

            /// <summary>Key of ShutdownClassicStateMachine.</summary>
            public const int ClassicGrainGageStop = 0x25;

            /// <summary>Key of StartClassicStateMachine.</summary>
            public const int ClassicFlushStop = 0x26;
        }

        public ConsoleModule(ConsoleCommandExecutor commandExecutor, IDeviceLogger logger)
            : base(commandExecutor, logger)
        {
            // The base class receives the executor too. This property hides the base one with new
            // and keeps the console-specific type, so the forwarding methods can reach the console
            // commands. Code that holds the module as its base type sees the base property
            // instead.
            CommandExecutor = commandExecutor;

            commandExecutor.RegisterReplyHandler(ClassicStateMachineCommandId, new ClassicControlCommandHandler(this));
            commandExecutor.RegisterReplyHandler(PrintCommandId, new PrintCommandHandler(this));
            // Manual setup replies and stop/go light replies share SimpleCommandHandler and differ
            // only in its first argument.
            commandExecutor.RegisterReplyHandler(ManualSetupCommandId, new SimpleCommandHandler(0x22, this));
            commandExecutor.RegisterReplyHandler(GetStatusCommandId, new SwitchStatusCommandHandler(this));
            commandExecutor.RegisterReplyHandler(SetStopGoLightCommandId, new SimpleCommandHandler(0x23, this));
        }

        public event EventHandler AutoManualModeChanged;

        public event EventHandler ClassicCycleCompleted;

        public event EventHandler ClassicCycleStarted;

        public event EventHandler ClassicFlushCompleted;

        public event EventHandler ClassicFlushStarted;

        public event EventHandler<PrintErrorEventArgs> PrintError;

        /// <summary>The position of the front panel's auto/manual switch, as last retrieved.</summary>
        public AutoManualMode AutoManualMode { get; set; }

        public new ConsoleCommandExecutor CommandExecutor { get; private set; }

        public IDeviceCommandResult FlushClassic(bool shutdownAfterFlush, DeviceCommandCallback callback = null)
        {
            return CommandExecutor.FlushClassic(shutdownAfterFlush, callback);
        }

        /// <summary>Prints a line on the console's printer; a failed print raises PrintError.</summary>
        public CommandExecutionState Print(string data)
        {
            // Unlike the other forwards, this one takes no callback and returns only the execution
            // state.
            return CommandExecutor.Print(data);
        }

        public IDeviceCommandResult RetrieveSwitchStatus(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveSwitchStatus(callback);
        }

        /// <summary>Sends the open and close setup of the module's four actuators to the console.</summary>
        public IDeviceCommandResult SaveActuatorSettings(ActuatorModule actuatorModule, DeviceCommandCallback callback = null)
        {
            // A null module throws before anything is sent. Each of its four actuators must also
            // be set, since their properties are read without a check.
            if (actuatorModule == null)
                throw new ArgumentNullException(nameof(actuatorModule));

            var actuators = new[] { actuatorModule.Actuator1, actuatorModule.Actuator2, actuatorModule.Actuator3, actuatorModule.Actuator4 };
            var setups = new ActuationSetup[8];
            // Each actuator fills two slots, open at 2i and close at 2i+1, and is numbered i+1
            // within the module. Actuator3 (i = 2), for example, goes to slots 4 and 5 as actuator
            // 3, with its own open and close transition times and limit switch flags.
            for (var i = 0; i < actuators.Length; i++)
            {
                var actuator = actuators[i];
                setups[2 * i] = new ActuationSetup(actuator.ModuleNumber, i + 1, actuator.ActuatorType, actuator.OpenTransitionTime, actuator.LimitSwitchOnOpen);
                setups[2 * i + 1] = new ActuationSetup(actuator.ModuleNumber, i + 1, actuator.ActuatorType, actuator.CloseTransitionTime, actuator.LimitSwitchOnClose);
            }

            // The eight setups are passed in slot order, which is the same open/close order as
            // MANUAL_SETUP's fields.
            return CommandExecutor.SaveActuatorSettings(callback, setups[0], setups[1], setups[2], setups[3], setups[4], setups[5], setups[6], setups[7]);
        }

        public IDeviceCommandResult SetStopGoLight(StopGoLightColor color, StopGoLightState state, int brightness, DeviceCommandCallback callback = null)
        {
            return CommandExecutor.SetStopGoLight(color, state, brightness, callback);
        }

        public IDeviceCommandResult ShutdownClassicStateMachine(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.ShutdownClassicStateMachine(callback);
        }

        public IDeviceCommandResult StartClassicStateMachine(ClassicStateMachineSetup setup, DeviceCommandCallback callback = null)
        {
            return CommandExecutor.StartClassicStateMachine(setup, callback);
        }

        /// <summary>
        /// Logs the whole exception but hands subscribers only its message, so error must not be
        /// null.
        /// </summary>
        internal void HandlePrintError(Exception error)
        {
            Logger.Warn(error.Message, error);
            PrintError?.Invoke(this, new PrintErrorEventArgs(error.Message));
        }

        internal void HandleSuccessfulPrint()
        {
            Logger.Debug("The console printed a line.");
        }

        /// <summary>
        /// Each Raise method sends an empty EventArgs with this module as sender and does nothing
        /// when no one has subscribed. Subscribers run on the calling thread.
        /// </summary>
        internal void RaiseAutoManualModeChanged() => AutoManualModeChanged?.Invoke(this, EventArgs.Empty);

        internal void RaiseClassicCycleCompleted() => ClassicCycleCompleted?.Invoke(this, EventArgs.Empty);

        internal void RaiseClassicCycleStarted() => ClassicCycleStarted?.Invoke(this, EventArgs.Empty);

        internal void RaiseClassicFlushCompleted() => ClassicFlushCompleted?.Invoke(this, EventArgs.Empty);

        internal void RaiseClassicFlushStarted() => ClassicFlushStarted?.Invoke(this, EventArgs.Empty);
    }
}
