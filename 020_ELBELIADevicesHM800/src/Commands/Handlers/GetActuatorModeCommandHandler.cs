namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.HM800.Modules;
    using ELBELIA.Devices.HM800.Modules.Actuators;
    using JetBrains.Annotations;
    public class GetActuatorModeCommandHandler : ModuleCommandReplyHandler<ActuatorModule>
    {
        public GetActuatorModeCommandHandler(ActuatorModule module) : base(module)
        {
        }

        /// <summary>
        /// Completes command 64 with the error, and returns false so the error is still reported
        /// as unhandled.
        /// </summary>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            commandFinalizer.Finalize(Diagnostic.GetMode, error);
            return false;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Replies shorter than two bytes are not consumed, so other handlers can take them.
            if (data == null || data.Length < 2)
            {
                // Ignore packets sent by the A2D (DSP5).
                return false;
            }

            // Byte 0 must be 8 to match this reply. Any other value is left for other handlers.
            if (data[0] != 8)
            {
                return false;
            }

            var mode = (ActuatorModuleMode)data[1];
            Module.Mode = mode;
            // The same byte sets both the current mode and the last mode the device reported.
            Module.ReceivedMode = mode;
            commandFinalizer.Finalize(Diagnostic.GetMode);
            return true;
        }
    }
}
