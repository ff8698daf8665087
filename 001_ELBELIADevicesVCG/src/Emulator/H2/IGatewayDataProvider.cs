/*
 * Declares the read-only readings an emulated gateway reports to its host: weights, load-cell,
 * accelerometer and moisture voltages, temperatures, oscillator values and three level readings,
 * each exposed only through a getter.
 */
namespace ELBELIA.Devices.VCG.Emulator.H2
{
    /// <summary>The readings the emulated gateway reports (see <see cref="GatewayDataProviderBase"/>).</summary>
    public interface IGatewayDataProvider
    {
        /// <summary>
        /// The only boolean reading; every other member is numeric.
        /// </summary>
        bool IsRightActive { get; }
        float UncompensatedWeight { get; }
        float Weight { get; }
        float PlotWeightQ { get; }
        float LoadCell1Voltage { get; }
        float LoadCell2Voltage { get; }
        float LoadCell4Voltage { get; }
        float UPWEOP { get; }
        float CPWEOP { get; }
        float AccelerometerEOP { get; }
        float AccelerometerTemperature { get; }
        float AccelerometerVoltage { get; }
        float TestWeight { get; }
        float UncompensatedChamberWeight { get; }
        float ChamberWeight { get; }
        float BulkDensity { get; }
        float CTWEOP { get; }
        float UTWEOP { get; }
        float LoadCell3Voltage { get; }
        float TestWeightQ { get; }
        float AbsoluteMoistureVoltage { get; }
        float Moisture { get; }
        float MoistureTemperature { get; }
        float OscillatorFrequency { get; }
        float OscillatorVoltage { get; }
        /// <summary>
        /// The three level readings are the only integer values in the interface; all others are
        /// floats.
        /// </summary>
        int LevelAReading { get; }
        int LevelBReading { get; }
        int LevelCReading { get; }
        float MoistureSupplyVoltage { get; }
    }
}
