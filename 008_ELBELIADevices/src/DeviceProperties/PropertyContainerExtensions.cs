/*
 * Extension that unregisters a setting only if the container has it, reporting whether any removal
 * happened.
 */
using System;

namespace ELBELIA.Devices.DeviceProperties
{
    public static class PropertyContainerExtensions
    {
        public static bool TryUnregisterSetting(this IComponentContainer componentContainer, IDeviceSetting setting)
        {
            if (!componentContainer.HasSetting(setting))
            {
                return false;
            }

            // Passes no groupings to the unregistration.
            componentContainer.UnregisterSetting(setting, Array.Empty<DevicePropertyGrouping>());
            return true;
        }
    }
}
