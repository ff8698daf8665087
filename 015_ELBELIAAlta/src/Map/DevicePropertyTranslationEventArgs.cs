/*
 * Event data wrapping a device property. Its display name and name are copied into settable
 * properties that a handler may change, along with the Handled and IsRepetitive flags.
 */
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Map
{
    public class DevicePropertyTranslationEventArgs
    {
        private readonly IDeviceProperty _deviceProperty;

        public DevicePropertyTranslationEventArgs(IDeviceProperty deviceProperty)
        {
            _deviceProperty = deviceProperty;
            DisplayName = deviceProperty.DisplayName;
            Name = deviceProperty.Name;
        }

        public bool Handled { get; set; }

        public IDeviceProperty DeviceProperty
        {
            get { return _deviceProperty; }
        }

        public string DisplayName { get; set; }

        public string Name { get; set; }

        public bool IsRepetitive { get; set; }
    }
}
