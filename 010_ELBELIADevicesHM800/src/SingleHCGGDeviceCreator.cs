/*
 * Registers the single HiCap configuration under "SingleHcgg" with analog SM and HiCap weight
 * calibrations; GetDevice returns a new SingleHiCap for the given logger.
 */
namespace ELBELIA.Devices.HM800
{
    public class SingleHCGGDeviceCreator : HM800DeviceCreator
    {
        public SingleHCGGDeviceCreator()
            : base("SingleHcgg", false, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.HiCapWeightCalibration)
        {
        }

        override protected IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new SingleHiCap(logger);
        }
    }
}
