/*
 * Handles the one-byte reply to DSP command 61. A nonzero byte sets the module's
 * IsWeightStreamingEnabled, zero clears it, and command 61 is then finalized. Errors finalize
 * command 61 with the transformed exception.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.HM800.Modules;
    public class DspStreamingSetupCommanHandler : ModuleCommandReplyHandler<DspModule>
    {
        public DspStreamingSetupCommanHandler(DspModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize(
                61, commandFinalizer.TransformException(61, error));
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A reply of the wrong length returns false, so it is not counted as handled.
            if (!ValidateDataExactLength(data, 1, commandFinalizer))
            {
                return false;
            }

            Module.IsWeightStreamingEnabled = data[0] > 0;
            commandFinalizer.Finalize(61);
            return true;
        }
    }
}
