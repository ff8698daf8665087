using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for handling replies to the analog restore defaults command
    /// </summary>
    public class AnalogResetCommandHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogResetCommandHandler"/> class.
        /// </summary>
        /// <param name="module">
        /// The analog module the command has been handled from.
        /// </param>
        public AnalogResetCommandHandler(AnalogModule module)
            : base(module)
        {
        }

        /// <summary>
        /// This reply handler handles the module command and vendor specific reset command
        /// </summary>
        /// <param name="error">
        /// The exception thrown when the reply was unable to be handled.
        /// </param>
        /// <param name="commandFinalizer">
        /// The commandFinalizer that received the error.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // two possible commands: module reset (defaults) and vendor specific (full reset)
            if (!commandFinalizer.HasCommand(Command.AnalogResetModuleDefaults) &&
                !commandFinalizer.HasCommand(Command.AnalogResetFull))
                return false;

            // update both commands (even if only one was outstanding)
            commandFinalizer.Finalize(Command.AnalogResetModuleDefaults, commandFinalizer.TransformException(Command.AnalogResetModuleDefaults, error));
            // Both commands are finalized with the same transformed error, so whichever one was
            // outstanding completes.
            commandFinalizer.Finalize(Command.AnalogResetFull, commandFinalizer.TransformException(Command.AnalogResetFull, error));
            return true;
        }

        /// <summary>
        /// Parses the specified data.
        /// </summary>
        /// <param name="unsolicited">
        /// A value indicating whether this is reply data from an unsolicited command.
        /// </param>
        /// <param name="data">
        /// The data that needs to be parsed. The first byte of <paramref name="data"/> will contain
        /// the command status byte.
        /// </param>
        /// <param name="commandFinalizer">
        /// The command finalizer used to finalize the command and get replies to the resets
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", 
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Unless a reset command is pending, the reply is not ours. Returning false lets
            // another handler take it.
            if (!commandFinalizer.HasCommand(Command.AnalogResetModuleDefaults) &&
                !commandFinalizer.HasCommand(Command.AnalogResetFull))
                return false;

            // if parsing result, error, or full reset
            if (!ValidateDataExactLength(data, 1, commandFinalizer))
                return false;

            // Status 0 and 1 are accepted. A higher status finalizes both commands with an error
            // through HandleError only.
            if (data[0] > 0x01)
            {
                var error = new DeviceCommandException(global::ELBELIA.Devices.Properties.Resource.AnalogErrorRestoreDefaultsUnknown);
                HandleError(error, commandFinalizer);
                return true;
            }
            // update both commands (only one may have been outstanding
            commandFinalizer.Finalize(Command.AnalogResetModuleDefaults);
            // Both are finalized because the reply does not say which reset was sent.
            commandFinalizer.Finalize(Command.AnalogResetFull);
            return true;
        }
    }
}
