/*
 * Registers the twin HiCap configuration under "TwinHcgg" with analog SM and HiCap weight
 * calibrations, as the single HiCap creator does; GetDevice returns a new TwinHiCap for the given
 * logger.
 */
using System.Collections.Generic;
using ELBELIA.Alta.Spatial;

namespace ELBELIA.Devices.HM800
{
    public class TwinHCGGDeviceCreator : HM800DeviceCreator
    {
        private IReadOnlyDictionary<string, object> _configurationData;

        public TwinHCGGDeviceCreator()
            : base("TwinHcgg", false, CalibrationConfigurations.AnalogSMCalibration,
                CalibrationConfigurations.HiCapWeightCalibration)
        {
        }

        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new TwinHiCap(logger);
        }
    }
}
