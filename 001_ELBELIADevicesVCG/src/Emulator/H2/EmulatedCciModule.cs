/*
 * Emulated CCI module at bus address 0x33 that only keeps the gateway module it is given and
 * defines no handlers of its own.
 */
namespace ELBELIA.Devices.VCG.Emulator.H2
{
	public class EmulatedCciModule : EmulatorModule<H2GrainGageEmulator>
	{
		private readonly EmulatedGatewayModule _gatewayModule;

		public EmulatedCciModule(H2GrainGageEmulator parent, IDeviceLogger logger, EmulatedGatewayModule gatewayModule)
			: base("CCI", 0x33, parent, logger)
		{
			_gatewayModule = gatewayModule;
		}
	}
}
