/*
 * Handles the reply to DSP command 43 for a DspModule. Parse reads the first three reply bytes as
 * major, minor and patch, stores them as the module's DspFirmwareVersion and finalizes command 43.
 * Any failure goes to HandleError, which transforms the exception, reports it as a query error on
 * "DSPFirmwareVersion" and finalizes command 43 with it.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.HM800.Modules;
    using ELBELIA.Devices.Properties;

    /// <summary>
    /// The <see cref="ModuleCommandReplyHandler{T}"/> for the DSP Firmware Version command
    /// </summary>
    public class DspFirmwareVersionCommandHandler : ModuleCommandReplyHandler<DspModule>
    {
        public DspFirmwareVersionCommandHandler(DspModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The transformed exception is used both for the property notification and for
            // finalizing, so both report the same error; true is returned every time.
            var transformed = commandFinalizer.TransformException(43, error);
            Module.NotifyPropertyQueryError(
                "DSPFirmwareVersion", transformed);
            commandFinalizer.Finalize(
                43, transformed);

            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // If the reply is shorter than three bytes, the validation helper deals with it and
            // the reply still counts as handled.
            if (!ValidateDataMinimumLength(data, 3, commandFinalizer))
            {
                return true;
            }

            try
            {
                // Unpack version parts (Most significant first)
                var major = Convert.ToInt32(data[0]);
                var minor = Convert.ToInt32(data[1]);
                var patch = Convert.ToInt32(data[2]);
                // Example: bytes 2, 5, 1 give Version 2.5.1; any bytes after the third are
                // ignored.
                Module.DspFirmwareVersion = new Version(major, minor, patch);
                commandFinalizer.Finalize(43);
            }
            catch (Exception ex)
            {
                // Any exception is logged and passed to HandleError, so command 43 is finalized
                // with an error rather than left pending.
                Module.Logger.Error(ex.Message, ex);
                HandleError(ex, commandFinalizer);
            }

            return true;
        }
    }
}
