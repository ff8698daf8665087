namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.HM800.Modules;
    using JetBrains.Annotations;
    public class SetActuatorModeCommandHandler : ModuleCommandReplyHandler<ActuatorModule>
    {
        public SetActuatorModeCommandHandler(ActuatorModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // Completes command 63 with the error and returns false. Same pattern as the get-mode
            // handler.
            commandFinalizer.Finalize(Diagnostic.SetMode, error);
            return false;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (data == null || data.Length < 2)
            {
                // Ignore packets sent by the A2D (DSP5).
                return false;
            }

            // Byte 0 must be 7 to acknowledge set-mode. Nothing else in the reply is read.
            if (data[0] != 7)
            {
                return false;
            }

            commandFinalizer.Finalize(Diagnostic.SetMode);
            return true;
        }
    }
}
