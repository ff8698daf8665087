namespace ELBELIA.Devices.DeviceProperties
{
    public static class DevicePropertyIdentifierExtensions
    {
        /// <summary>The identifier of a device property.</summary>
        public static DevicePropertyIdentifier GetId(this IDeviceProperty property) => new DevicePropertyIdentifier(property.Name);
    }
}
