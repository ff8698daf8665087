/*
 * Registers the twin H2 configuration under "TwinH2" with the same four calibrations as the single
 * and triple H2 creators; GetH2Device returns a new TwinH2 for the given logger.
 */
namespace ELBELIA.Devices.HM800
{
    public class TwinH2DeviceCreator : H2DeviceCreator
    {
        public TwinH2DeviceCreator()
            : base("TwinH2", true, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.H2WeightCalibration, CalibrationConfigurations.H2TestWeightLoadCellCalibration,
                CalibrationConfigurations.H2TestWeightCalibration)
        {
        }

        override protected H2LegacyDevice GetH2Device(IDeviceLogger logger)
        {
            return new TwinH2(logger);
        }
    }
}
