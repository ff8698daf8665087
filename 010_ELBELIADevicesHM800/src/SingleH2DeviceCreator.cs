/*
 * Registers the single H2 configuration under "SingleH2" with analog SM, H2 weight and two H2
 * test-weight calibrations; GetH2Device returns a new SingleH2 for the given logger.
 */
namespace ELBELIA.Devices.HM800
{
    public class SingleH2DeviceCreator : H2DeviceCreator
    {
        public SingleH2DeviceCreator()
            : base("SingleH2", true, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.H2WeightCalibration, CalibrationConfigurations.H2TestWeightLoadCellCalibration,
                CalibrationConfigurations.H2TestWeightCalibration)
        {
        }

        override protected H2LegacyDevice GetH2Device(IDeviceLogger logger)
        {
            return new SingleH2(logger);
        }
    }
}
