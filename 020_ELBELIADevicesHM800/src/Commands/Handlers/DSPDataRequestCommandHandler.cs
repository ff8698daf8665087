using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handler for the Data Request command.
    /// </summary>
    public class DspDataRequestCommandHandler : DspDataCommandHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DspDataRequestCommandHandler" /> class.
        /// </summary>
        /// <param name="module">A reference to the owning <see cref="DspModule"/> object.</param>
        public DspDataRequestCommandHandler(DspModule module)
            : base(module)
        {
            // do nothing
        }

        /// <inheritdoc />
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            if (!commandFinalizer.HasCommand(DspPackets.Commands.DataQuery))
            {
                return true;
            }

            var exception = commandFinalizer.TransformException(DspPackets.Commands.DataQuery, error);
            NotifyDataQueryError(exception);
            commandFinalizer.Finalize(DspPackets.Commands.DataQuery, exception);
            return true;
        }

        /// <inheritdoc />
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A solicited reply with no pending data query is dropped. Unsolicited replies are
            // still parsed.
            if (!unsolicited && !commandFinalizer.HasCommand(DspPackets.Commands.DataQuery))
            {
                return true;
            }

            var receivedError = ValidatePacketNotNull(data);
            if (receivedError != null)
            {
                // If we didn't receive the expected number or type of bytes from the device 
                // than the packet is not valid and we don't know what time the weight was taken.
                HandleError(receivedError, commandFinalizer);
                return true;
            }

            var flags = 0;
            switch (data.Length)
            {
                case 1:
                    flags = data[0];
                    break;
                // A full reply keeps its flags in the last byte. A 1-byte reply carries only the
                // flags.
                case DspPackets.DataReplyLength:
                    flags = data[DspPackets.DataReplyLength - 1];
                    break;
                default:
                    HandleError(GetInvalidPacketLengthError(DspPackets.DataReplyLength, data, GetType().Name), commandFinalizer);
                    return true;
            }

            // if the test aborted return
            if (flags == 3)
            {
                // Flag 3 ends the query as successful, and no data is parsed.
                commandFinalizer.Finalize(DspPackets.Commands.DataQuery);
                return true;
            }

            try
            {
                ParseDataReply(data, unsolicited || commandFinalizer.WasCommandExecutedInDiagnosticMode(DspPackets.Commands.DataQuery));

                // Only finish the command if we solicited this packet (if solicited the data request was the only request done while handling this command for the DSP).
                if (!unsolicited)
                {
                    commandFinalizer.Finalize(DspPackets.Commands.DataQuery);
                }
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
