/*
 * Passes every reply and error for the M2 firmware update command on to the DspModule, which does
 * the work. Parse checks that the packet is non-null and passes the length check, then hands it to
 * HandleM2FirmwareUpdateReply; any check failure goes to HandleM2FirmwareUpdateError instead.
 * Neither method finalizes a command itself, and both always return true.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.HM800.Modules;

    /// <summary>
    /// The <see cref="ModuleCommandReplyHandler{T}" /> for the M2 firmware update command
    /// </summary>
    public class M2FirmwareUpdateCommandHandler : ModuleCommandReplyHandler<DspModule>
    {
        public M2FirmwareUpdateCommandHandler(DspModule module)
            : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            Module.HandleM2FirmwareUpdateError(error);
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // The length check runs only when the null check returned no exception, because of the
            // ?? operator.
            var exception = ValidatePacketNotNull(data) ?? ValidatePacketLength(data, 1, false);

            if (exception != null)
            {
                Module.HandleM2FirmwareUpdateError(exception);
            }
            else
            {
                Module.HandleM2FirmwareUpdateReply(data);
            }

            return true;
        }
    }
}
