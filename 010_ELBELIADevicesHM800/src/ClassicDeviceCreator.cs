/*
 * Creates the Classic HM800 device, passing its analog moisture, classic weight and test weight
 * calibration configurations to the base creator.
 */
namespace ELBELIA.Devices.HM800
{
    public class ClassicDeviceCreator : HM800DeviceCreator
    {
        public ClassicDeviceCreator() : base("Classic", false, 
            CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.ClassicWeightCalibration, CalibrationConfigurations.GHMTestWeightCalibration)
        {
        }

        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new Classic(logger);
        }
    }
}
