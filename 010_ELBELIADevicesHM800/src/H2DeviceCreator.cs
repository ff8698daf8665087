/*
 * Wraps device creation so the HM800 creator only receives a device built by the subclass's
 * GetH2Device and already set up as an H2 device.
 */
using ELBELIA.Devices;
using ELBELIA.Plugins;
using System;

namespace ELBELIA.Devices.HM800
{
    public abstract class H2DeviceCreator : HM800DeviceCreator
    {
        protected abstract H2LegacyDevice GetH2Device(IDeviceLogger logger);

        public H2DeviceCreator(string imageFileName, bool isH2Device, params Tuple<string, string, string>[] calibratorConfigs)
            : base(imageFileName, isH2Device, calibratorConfigs)
        {
        }

        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            var device = GetH2Device(logger);

            // If SetupH2Device throws, nothing is returned, so callers only ever get a device that
            // has been set up.
            device.SetupH2Device();
            return device;
        }
    }
}
