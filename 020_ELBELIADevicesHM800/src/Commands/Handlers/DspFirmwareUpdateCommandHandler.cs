/*
 * Passes DSP firmware update replies and errors to the DspModule, which holds the update progress.
 * A reply must be exactly one byte; a null or wrong-length packet goes to the module's error
 * handler instead, and this class finalizes nothing.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class DspFirmwareUpdateCommandHandler : ModuleCommandReplyHandler<DspModule>
	{
		public DspFirmwareUpdateCommandHandler(DspModule module) : base(module)
		{
		}
		
		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			Module.HandleDspFirmwareUpdateError(error);
			
			return true;
		}
		
		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			var exp = ValidatePacketNotNull(data) ?? ValidatePacketLength(data, 1);

			if (exp != null)
			{
				Module.HandleDspFirmwareUpdateError(exp);
				return true;
			}

			Module.HandleDspFirmwareUpdateReply(data);
			
			return true;
		}
	}
}
