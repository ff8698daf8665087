/*
 * Handles replies to command 60, which carry the 40-byte test weight block decoded by
 * DspDataCommandHandler. Validation failures and decoding exceptions both go through HandleError,
 * which reports the test weight properties as failed and finalizes 60 with the transformed error.
 * Whether values are stored as diagnostic depends on whether command 60 ran in diagnostic mode.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class DspTareLoadCellCommandHandler : DspDataCommandHandler
	{
		public DspTareLoadCellCommandHandler(DspModule module) : base(module)
		{
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			var transformedException = commandFinalizer.TransformException(60, error);
			NotifyDataQueryError(transformedException);
			commandFinalizer.Finalize(60, transformedException);
			return true;
		}

		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			var exp = ValidateData(data);
			if (exp != null)
			{
				HandleError(exp, commandFinalizer);
				return true;
			}
			try
			{
				var isCommandDiagnostic = commandFinalizer.WasCommandExecutedInDiagnosticMode(60);
				ParseDataReply(data, isCommandDiagnostic);
				commandFinalizer.Finalize(60);
			}
			catch (Exception ex)
			{
				Module.Logger.Error(ex.Message, ex);
				HandleError(ex, commandFinalizer);
			}
			return true;
		}
	}
}
