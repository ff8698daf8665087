/*
 * Registers the triple H2 configuration under "TripleH2" with the same four calibrations as the
 * single and twin H2 creators; GetH2Device returns a new TripleH2 for the given logger.
 */
namespace ELBELIA.Devices.HM800
{
    public class TripleH2DeviceCreator : H2DeviceCreator
    {
        public TripleH2DeviceCreator()
            : base("TripleH2", true, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.H2WeightCalibration, CalibrationConfigurations.H2TestWeightLoadCellCalibration,
                CalibrationConfigurations.H2TestWeightCalibration)
        {
        }

        override protected H2LegacyDevice GetH2Device(IDeviceLogger logger)
        {
            return new TripleH2(logger);
        }
    }
}
