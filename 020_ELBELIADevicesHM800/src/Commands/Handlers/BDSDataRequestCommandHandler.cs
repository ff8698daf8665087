/*
 * Completes the DataQuery command from data replies and also parses data packets that arrive
 * unsolicited. Validation, parsing and the error notification come from the BDSDataCommandHandler
 * base. This class decides when DataQuery counts as pending and which mode flag to pass to the
 * parse. It also routes every failure through HandleError to fail the command, including an
 * exception thrown by the parse.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handler for the Data Request command.
    /// </summary>
    public class BDSDataRequestCommandHandler : BDSDataCommandHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BDSDataRequestCommandHandler" /> class.
        /// </summary>
        /// <param name="module">A reference to the owning <see cref="BDSModule"/> object.</param>
        public BDSDataRequestCommandHandler(BDSModule module)
            : base(module)
        {
            // do nothing
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // With no DataQuery pending there is nothing to fail, so the error is dropped without
            // any notification. This also covers errors raised while handling unsolicited packets.
            if (!commandFinalizer.HasCommand(BDSPackets.Commands.DataQuery))
            {
                return true;
            }

            // The transformed exception is used for both the notification and the finalize, so
            // listeners and the caller see the same error.
            var exception = commandFinalizer.TransformException(BDSPackets.Commands.DataQuery, error);
            NotifyDataQueryError(exception);
            commandFinalizer.Finalize(BDSPackets.Commands.DataQuery, exception);
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A solicited packet with no pending DataQuery is ignored, whereas unsolicited packets
            // always go on to validation and parsing.
            if (!unsolicited && !commandFinalizer.HasCommand(BDSPackets.Commands.DataQuery))
            {
                return true;
            }

            var receivedError = ValidateData(data);

            if (receivedError != null)
            {
                HandleError(receivedError, commandFinalizer);
                return true;
            }

            try
            {
                // The second argument is true for every unsolicited packet, and for a solicited
                // one only if its DataQuery ran in diagnostic mode.
                ParseDataReply(data, unsolicited || commandFinalizer.WasCommandExecutedInDiagnosticMode(BDSPackets.Commands.DataQuery));
                commandFinalizer.Finalize(BDSPackets.Commands.DataQuery);
            }
            catch (Exception dataReplyParseException)
            {
                // A parse failure is logged and then passed to HandleError, which fails DataQuery
                // only if it is still pending.
                Module.Logger.Error(dataReplyParseException.Message, dataReplyParseException);
                HandleError(dataReplyParseException, commandFinalizer);
            }

            return true;
        }
    }
}
