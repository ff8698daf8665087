/*
 * Creates a MiniH2 device under the name "H2Classic", passing the base H2 creator its moisture,
 * weight, load cell test weight and test weight calibration configurations.
 */
namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// This device creator supports the h2mini
    /// </summary>
    public class H2MiniDeviceCreator : H2DeviceCreator
    {
        public H2MiniDeviceCreator()
            : base("H2Classic", true, CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.H2WeightCalibration,
            CalibrationConfigurations.H2TestWeightLoadCellCalibration, CalibrationConfigurations.H2TestWeightCalibration)
        {
        }

        protected override H2LegacyDevice GetH2Device(IDeviceLogger logger)
        {
            return new MiniH2(logger);
        }
    }
}
