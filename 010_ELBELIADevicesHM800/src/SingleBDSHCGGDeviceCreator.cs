/*
 * Registers the single BDS HiCap configuration under "SingleBdsHcgg", giving the base its analog
 * SM and HiCap weight calibrations plus three BDS calibrations; GetDevice returns a new
 * SingleBdsHiCap for the given logger.
 */
namespace ELBELIA.Devices.HM800
{
    public class SingleBDSHCGGDeviceCreator : HM800DeviceCreator
    {
        public SingleBDSHCGGDeviceCreator()
            : base("SingleBdsHcgg", false, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.HiCapWeightCalibration, CalibrationConfigurations.BDSSMCalibration,
                CalibrationConfigurations.BDSWeightCalibration, CalibrationConfigurations.BDSTestWeightCalibration)
        {
        }

        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new SingleBdsHiCap(logger);
        }
    }
}
