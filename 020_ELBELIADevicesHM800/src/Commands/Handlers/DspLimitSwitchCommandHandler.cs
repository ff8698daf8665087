using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Updates the gate actuators' limit switch states from a 1-byte bitmask; errors and malformed
    /// replies are always swallowed.
    /// </summary>
    public class DspLimitSwitchCommandHandler : ModuleCommandReplyHandler<DspModule>
    {
        public DspLimitSwitchCommandHandler(DspModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A0 01 00 02
            //   (bit 0 0- no limit switch detected, 1-limit switch detected or not supported) Gate 1 Open Limit Switch 
            //   (bit 1 0- no limit switch detected, 1-limit switch detected or not supported) Gate 1 Closed Limit Switch 
            //   (bit 2 0- no limit switch detected, 1-limit switch detected or not supported) Gate 2 Open Limit Switch 
            //   (bit 3 0- no limit switch detected, 1-limit switch detected or not supported) Gate 2 Closed Limit Switch 
            //   (bit 4 0- no limit switch detected, 1-limit switch detected or not supported) Gate 3 Open Limit Switch 
            //   (bit 5 0- no limit switch detected, 1-limit switch detected or not supported) Gate 3 Closed Limit Switch 
            //   (bit 6 0- no limit switch detected, 1-limit switch detected or not supported) Gate 4 Open Limit Switch 
            //   (bit 7 0- no limit switch detected, 1-limit switch detected or not supported) Gate 4 Closed Limit Switch 

            if (data == null) return true;
            // Any length other than exactly 1 byte is ignored without reporting an error.
            if (data.Length != 1) return true;

            // Actuators 1 and 2 must be present, otherwise the reply is dropped with a warning.
            if (Module.DspActuator1 == null || Module.DspActuator2 == null)
            {
                // This is a bug, but the field test of 800-039 skipped the step to have the DSP return this status
                // until AFTER firmware is updated and therefore we are getting this event
                // just before an orderly shutdown of VCG due to the firmware not supporting
                // the head control commands yet and gate status querying not being done.
                Module.Logger.Warn("Received DSP limit switch command when no dsp actuators setup. seen this after firmware update on VCG.");
                return true;
            }
            
            // Each gate takes two bits: the even bit is the open switch and the odd bit is the
            // closed switch. Example: 0x06 sets gate 1 closed and gate 2 open.
            Module.DspActuator1.SetLimitSwitchStates(data[0].IsBitSet(0), data[0].IsBitSet(1));
            Module.DspActuator2.SetLimitSwitchStates(data[0].IsBitSet(2), data[0].IsBitSet(3));

            if (Module.DspActuator3 != null)
            {
                Module.DspActuator3.SetLimitSwitchStates(data[0].IsBitSet(4), data[0].IsBitSet(5));
            }

            if (Module.DspActuator4 != null)
            {
                Module.DspActuator4.SetLimitSwitchStates(data[0].IsBitSet(6), data[0].IsBitSet(7));
            }

            return true;
        }
    }
}
