/*
 * Decodes a one-byte limit switch report into four actuators, two bits each: bits 0 and 1 go to
 * Actuator1, bits 2 and 3 to Actuator2, and so on. For example, 0x05 sets the first state of both
 * Actuator1 and Actuator2. Invalid packets and errors are ignored, and nothing is finalized.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class LimitSwitchCommandHandler : ModuleCommandReplyHandler<ActuatorModule>
	{
		public LimitSwitchCommandHandler(ActuatorModule actuatorModule) : base(actuatorModule)
		{
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			return true;
		}

		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			if (data == null)
			{
				return true;
			}

			if (data.Length != 1)
			{
				return true;
			}

			Module.Actuator1.SetLimitSwitchStates(data[0].IsBitSet(0), data[0].IsBitSet(1));
			Module.Actuator2.SetLimitSwitchStates(data[0].IsBitSet(2), data[0].IsBitSet(3));
			Module.Actuator3.SetLimitSwitchStates(data[0].IsBitSet(4), data[0].IsBitSet(5));
			Module.Actuator4.SetLimitSwitchStates(data[0].IsBitSet(6), data[0].IsBitSet(7));

			return true;
		}
	}
}
