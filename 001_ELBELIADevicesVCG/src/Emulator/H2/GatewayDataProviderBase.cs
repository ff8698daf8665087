/*
 * Derives the emulated gateway's sensor readings from three abstract values, Weight, ChamberWeight
 * and Moisture, combined with calibration settings read from the owning EmulatedGatewayModule on
 * each access. Subclasses supply those three values and may override any derived reading; the
 * remaining readings are fixed constants.
 */
namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public abstract class GatewayDataProviderBase : IGatewayDataProvider
    {
        protected GatewayDataProviderBase(EmulatedGatewayModule gateway)
        {
            Gateway = gateway;
        }

        protected EmulatedGatewayModule Gateway { get; }

        public virtual bool IsRightActive => Gateway.IsRightActive;

        /// <summary>
        /// With slope and motion enabled, the raw weight is divided by PlotWeightQ; the default Q
        /// of 1.0 leaves it unchanged.
        /// </summary>
        public virtual float UncompensatedWeight => Gateway.SlopeAndMotionEnabled ? Weight / PlotWeightQ : Weight;
        public abstract float Weight { get; }
        public virtual float PlotWeightQ => 1.0f;
        /// <summary>
        /// Load cells 1 and 2 share the uncompensated weight in proportion to their coefficients.
        /// For weight 8 with coefficients 1 and 3, they read 2 and 6; float division gives infinity
        /// or NaN if both coefficients are zero.
        /// </summary>
        public virtual float LoadCell1Voltage => UncompensatedWeight * Gateway.LoadCell1Coefficient / (Gateway.LoadCell1Coefficient + Gateway.LoadCell2Coefficient);
        public virtual float LoadCell2Voltage => UncompensatedWeight * Gateway.LoadCell2Coefficient / (Gateway.LoadCell1Coefficient + Gateway.LoadCell2Coefficient);
        public virtual float LoadCell4Voltage => UncompensatedWeight * Gateway.LoadCell4Coefficient / (Gateway.LoadCell4Coefficient + Gateway.LoadCell4Coefficient);
        public virtual float UPWEOP => 0.0f;
        public virtual float CPWEOP => 0.0f;
        public virtual float AccelerometerEOP => 0.0f;
        public virtual float AccelerometerTemperature => 25.0f;
        /// <summary>
        /// Scales the configured 1 G value by PlotWeightQ, so with the default Q it reports exactly
        /// that value.
        /// </summary>
        public virtual float AccelerometerVoltage => PlotWeightQ * Gateway.SlopeAndMotion1GValue;

        /// <summary>
        /// Example: chamber weight 2.0 with compensated volume 400 gives 2.0 / 400 * 100000 = 500.
        /// </summary>
        public virtual float TestWeight => ChamberWeight / Gateway.CompensatedChamberVolume * 100000.0f;
        public virtual float UncompensatedChamberWeight => Gateway.SlopeAndMotionEnabled ? ChamberWeight / TestWeightQ : ChamberWeight;
        public abstract float ChamberWeight { get; }
        /// <summary>
        /// Uses GetChamberVolume rather than the compensated volume; for example, 2.0 over a volume
        /// of 4 gives 50.
        /// </summary>
        public virtual float BulkDensity => ChamberWeight / Gateway.GetChamberVolume() * 100.0f;
        public virtual float CTWEOP => 0.0f;
        public virtual float UTWEOP => 0.0f;
        public virtual float LoadCell3Voltage => UncompensatedChamberWeight / Gateway.LoadCell3Coefficient;
        public virtual float TestWeightQ => 1.0f;

        public virtual float AbsoluteMoistureVoltage => 1.0f;
        public abstract float Moisture { get; }
        public virtual float MoistureTemperature => 25.0f;

        public virtual float OscillatorFrequency => 0.0f;
        public virtual float OscillatorVoltage => 0.0f;

        /// <summary>
        /// Level sensors A and B read 900 on Twin and Triple gages, and C reads 900 only on Triple.
        /// Every other type, Classic included, reads 2000.
        /// </summary>
        public virtual int LevelAReading => Gateway.GrainGageType == GrainGageType.Twin || Gateway.GrainGageType == GrainGageType.Triple ? 900 : 2000;
        public virtual int LevelBReading => Gateway.GrainGageType == GrainGageType.Twin || Gateway.GrainGageType == GrainGageType.Triple ? 900 : 2000;
        public virtual int LevelCReading => Gateway.GrainGageType == GrainGageType.Triple ? 900 : 2000;

        public virtual float MoistureSupplyVoltage => 5.0f;
    }
}
