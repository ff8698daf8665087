using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	/// <summary>
	/// Parses the 3-byte hardware id reply to command 6.
	/// </summary>
	public class HardwareIdCommandHandler : ModuleCommandReplyHandler<HM800Module>
	{
		public HardwareIdCommandHandler(HM800Module module) : base(module)
		{
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			// Let's not log any hardware id query errors because we try multiple times
			// Instead we need to throw the error up so that the module addresser can disconnect the port

			Module.NotifyPropertyQueryError(HM800Module.ModuleIdPropertyName, error);
			// All four id properties are failed together, since a single reply carries all of
			// them.
			Module.NotifyPropertyQueryError(HM800Module.NodeIdPropertyName, error);
			Module.NotifyPropertyQueryError(HM800Module.PCBRevisionPropertyName, error);
			Module.NotifyPropertyQueryError(HM800Module.BOMRevisionPropertyName, error);
			
			// Here the exception is transformed only when finalizing; the property errors receive
			// the raw error.
			commandFinalizer.Finalize(CommandKey.RetrieveHardwareId, commandFinalizer.TransformException(CommandKey.RetrieveHardwareId, error));
			return true;
		}

		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			if (!ValidateDataExactLength(data, 3, commandFinalizer))
			{
				return false;
			}

			// High nibble is Module Id
			Module.ModuleId = data[0].GetHighNibble();
			// Low nibble is node
			Module.NodeId = data[0].GetLowNibble();
			// Second byte is PCB Revision
			Module.PCBRevision = data[1];
			// Third byte is BOM Revision
			Module.BOMRevision = data[2];

			commandFinalizer.Finalize(CommandKey.RetrieveHardwareId);
			return true;
		}
	}
}
