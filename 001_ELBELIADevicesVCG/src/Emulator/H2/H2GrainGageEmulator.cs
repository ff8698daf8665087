/*
 * Builds the H2 emulator from three modules. The DSP module is created first because the gateway
 * takes it, the CCI module takes the gateway, and then all three are registered. Open calls the
 * base first; then, if a gateway exists and its gage type is still Undetected, it sets the type to
 * Classic.
 */
using System.Linq;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public class H2GrainGageEmulator : Emulator
    {
        public H2GrainGageEmulator(string storagePath, IDeviceLogger logger) : base(storagePath, logger)
        {
            EmulatedDspModule dspModule = new EmulatedDspModule(this, logger);
            EmulatedGatewayModule gateway = new EmulatedGatewayModule(this, dspModule, logger);
            EmulatedCciModule cci = new EmulatedCciModule(this, logger, gateway);

            RegisterModule(dspModule);
            RegisterModule(gateway);
            RegisterModule(cci);
        }

        public H2EmulatorHint Hint { get; set; }

        #region Overrides of Emulator

        public override void Open()
        {
            base.Open();
            EmulatedGatewayModule gateway = Modules.OfType<EmulatedGatewayModule>().FirstOrDefault();
            if (gateway != null && gateway.GrainGageType == GrainGageType.Undetected)
            {
                gateway.GrainGageType = GrainGageType.Classic;
            }
        }

        #endregion
    }
}
