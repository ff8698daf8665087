using System;
using System.Diagnostics.CodeAnalysis;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for the analog tare command
    /// </summary>
    public class AnalogTareCommandHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogTareCommandHandler"/> class.
        /// </summary>
        /// <param name="module">Analog module which the tare command will be sent</param>
        public AnalogTareCommandHandler(AnalogModule module)
            : base(module)
        {
        }

        /// <summary>
        /// Handles the error returned from the specified command handler.
        /// </summary>
        /// <param name="error">The error that was thrown.</param>
        /// <param name="commandFinalizer">The commandFinalizer the error was thrown for.</param>
        /// <returns>
        ///  Returns <c>true</c> if the error was handled; otherwise <c>false</c> if not.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // No pending-command check is made here. The tare command is always finalized with the
            // error, and true is always returned.
            commandFinalizer.Finalize(Command.AnalogTare, commandFinalizer.TransformException(Command.AnalogTare, error));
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
        /// The command finalizer used to finalize the command and get replies to the tare
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A tare reply is exactly one status byte.
            if (!ValidateDataExactLength(data, 1, commandFinalizer))
                return false;

            // A status above 1 finalizes with an error only.
            if (data[0] > 0x01)
            {
                var error = new DeviceCommandException(Resource.AnalogErrorTareUnknown);
                HandleError(error, commandFinalizer);
                return true;
            }
            // Completes the tare command when no error has been reported.
            commandFinalizer.Finalize(Command.AnalogTare);
            return true;
        }
    }
}
