namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// A value read from a device property, kept together with the property it came from.
    /// </summary>
    public sealed record DevicePropertyValueCapture(IDeviceProperty Property, object Value);
}
