/*
 * Integer command keys for the DSP tilt calibration commands, 0xC8 through 0xCD, used for locking,
 * execution and results.
 */
namespace ELBELIA.Devices.HM800.Commands.Executors
{
	public class DspTiltSettingsCommands
	{
		public const int ResetChassisCalibration = 0xCB;
		public const int ResetModuleCalibration = 0xCA;
		public const int RetrieveChassisCalibration = 0xC9;
		public const int RetrieveModuleCalibration = 0xC8;
		public const int StoreChassisCalibration = 0xCC;
		public const int StoreModuleCalibration = 0xCD;
	}
}
