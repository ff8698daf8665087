using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handler for the Tare Load Cell command.
    /// </summary>
    public class BDSTareLoadCellCommandHandler : BDSDataCommandHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSTareLoadCellCommandHandler" /> class.
        /// </summary>
        /// <param name="module">A reference to the owning <see cref="BDSModule"/> object.</param>
        public BDSTareLoadCellCommandHandler(BDSModule module)
            : base(module)
        {
            // do nothing
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // An exception was received during tare
            var exception = commandFinalizer.TransformException(BDSPackets.Commands.Tare, error);
            // Unlike the data request handler, this path does not check for a pending tare command
            // before notifying and finalizing.
            NotifyDataQueryError(exception);
            commandFinalizer.Finalize(BDSPackets.Commands.Tare, exception);
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // No pending-command or unsolicited check is made here, so every reply is treated as
            // the tare reply.
            var receivedError = ValidateData(data);

            if (receivedError != null)
            {
                HandleError(receivedError, commandFinalizer);
                return true;
            }

            try
            {
                // Diagnostic mode comes only from how the tare command was executed; the
                // unsolicited flag is ignored.
                ParseDataReply(data, commandFinalizer.WasCommandExecutedInDiagnosticMode(BDSPackets.Commands.Tare));
                commandFinalizer.Finalize(BDSPackets.Commands.Tare);
            }
            catch (Exception dataReplyParseException)
            {
                Module.Logger.Error(dataReplyParseException.Message, dataReplyParseException);
                HandleError(dataReplyParseException, commandFinalizer);
            }

            return true;
        }
    }
}
