using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	/// <summary>
	/// Calibration replies finish two commands: 53 for the calibration status and 54 for the
	/// primary weight.
	/// </summary>
	public class DspCalibrationCommandHandler : CalibrationReplyCommandHandler
	{
		public DspCalibrationCommandHandler(WeightCalibrator calibrator)
			: base(calibrator)
		{
		}

		protected override bool HandleErrorInternal(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			// An error fails both commands, so neither is left pending.
			commandFinalizer.Finalize(53, error);
			commandFinalizer.Finalize(54, error);

			return true;
		}

		protected override bool ParseDataInternal(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			// A null packet is ignored. Lengths other than 1, 2 or 5 are also ignored without any
			// error.
			if (data == null) return true;
			// Parse Calibration Status Report
			if (data.Length == 1 || data.Length == 2)
				ParseCalibrationStatus(data, commandFinalizer);

			// Parse Primary Weight
			if (data.Length == 5)
				ParseDataReply(data);

			return true;
		}

		private void ParseCalibrationStatus(byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			// Status codes 1, 2, 4, 6 and 7 complete command 53; code 8 is a failure, and any
			// other code leaves it pending.
			switch (data[0])
			{
				case 1:
				case 2:
				case 4:
				case 6:
				case 7:
					commandFinalizer.Finalize(53);
					break;
				case 8:
					if (data.Length == 2)
					{
						// The optional second byte carries the failure code; without it, code 0 is
						// used.
						var errorCode = data[1];
						commandFinalizer.Finalize(53, GetExceptionForErrorCode(errorCode));
					}
					else
					{
						commandFinalizer.Finalize(53, GetExceptionForErrorCode(0));
					}
					// When calibration fails we will still receive a calibration primary weight event.
					// We stop the command on the calibration fail so that the calibration module allows 
					// subsequent requests to start calibration
					commandFinalizer.Finalize(54);
					break;
			}
		}
	}
}
