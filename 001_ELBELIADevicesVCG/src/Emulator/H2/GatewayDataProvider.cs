/*
 * Supplies jittered readings, drawing a fresh random number on every read. Weight falls in [8.0,
 * 8.1), chamber weight in [2.0, 2.05) and moisture in [10.0, 10.1); all other readings come from
 * the base class.
 */
using System;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public class GatewayDataProvider : GatewayDataProviderBase
    {
        private readonly Random _random;

        public GatewayDataProvider(EmulatedGatewayModule gateway)
            : base(gateway)
        {
            _random = new Random();
        }

        #region Overrides of GatewayDataProviderBase

        public override float Weight => 8.0f + ((float) _random.NextDouble() * 0.10f);

        public override float ChamberWeight => 2.0f + ((float) _random.NextDouble() * 0.05f);

        public override float Moisture => 10.0f + ((float) _random.NextDouble() * 0.10f);

        #endregion
    }
}
