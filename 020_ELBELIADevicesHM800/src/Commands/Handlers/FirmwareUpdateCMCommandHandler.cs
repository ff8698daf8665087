/*
 * Handles firmware update replies for an HM800 firmware module. Any reply marks the module as in
 * bootloader and resets its build version to an empty Version. It then finalizes commands 1 and 2
 * if they are pending and hands the raw data, unchecked, to the module. Errors are ignored.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class FirmwareUpdateCMCommandHandler : ModuleCommandReplyHandler<HM800FirmwareModule>
	{
		public FirmwareUpdateCMCommandHandler(HM800FirmwareModule module) : base(module)
		{
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			return true;
		}

		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			if (!Module.InBootloader)
			{
				Module.Logger.WarnFormatted("The {0} module is in bootloader mode.", Module.ModuleName);
			}

			Module.BuildVersion = new Version();
			Module.InBootloader = true; //Update done in boot mode. Won't be able ot complete w/o it.
            if (commandFinalizer.HasCommand(1))
			{
                commandFinalizer.Finalize(1);
			}
            if (commandFinalizer.HasCommand(2))
			{
                commandFinalizer.Finalize(2);
			}
			Module.HandleFirmwareUpdateReply(data);

			return true;
		}
	}
}
