/*
 * Emulated actuator module whose name and bus address come from its number: module 2 becomes
 * Actuator2 at 0x42. Loading its configuration does nothing.
 */
using ELBELIA.Devices.VCG.Emulator;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
	public class EmulatedActuatorModule : BaseActuatorModule
	{
		public EmulatedActuatorModule(int actuatorModuleNumber, H2GrainGageEmulator parent, IDeviceLogger logger)
			: base($"Actuator{actuatorModuleNumber}", (byte)(0x40 + actuatorModuleNumber), parent, 8, logger)
		{
		}

		protected override void LoadActuatorConfiguration()
		{
		}
	}
}
