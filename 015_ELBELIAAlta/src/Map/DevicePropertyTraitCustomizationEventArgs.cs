using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Raised before a trait is made for a device property: a listener may set its name, display
    /// name and repetition, and marks the property handled.
    /// </summary>
    public class DevicePropertyTraitCustomizationEventArgs : EventArgs
    {
        public DevicePropertyTraitCustomizationEventArgs(IDeviceProperty deviceProperty)
        {
            DeviceProperty = deviceProperty;
            Name = deviceProperty.Name;
            DisplayName = deviceProperty.DisplayName;
        }

        public IDeviceProperty DeviceProperty { get; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsRepetitive { get; set; }

        public bool Handled { get; set; }
    }
}
