/*
 * Registers the twin BDS HiCap configuration under "TwinBdsHcgg" with the same five calibrations
 * as the single BDS creator; GetDevice returns a new TwinBdsHiCap for the given logger.
 */
namespace ELBELIA.Devices.HM800
{
    public class TwinBDSHCGGDeviceCreator : HM800DeviceCreator
    {
        public TwinBDSHCGGDeviceCreator()
            : base("TwinBdsHcgg", false, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.HiCapWeightCalibration, CalibrationConfigurations.BDSSMCalibration,
                CalibrationConfigurations.BDSWeightCalibration, CalibrationConfigurations.BDSTestWeightCalibration)
        {
        }

        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new TwinBdsHiCap(logger);
        }
    }
}
