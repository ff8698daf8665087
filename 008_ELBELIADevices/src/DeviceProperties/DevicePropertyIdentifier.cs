namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Identifies a device property (or the trait it is saved to) by its name.
    /// </summary>
    public readonly record struct DevicePropertyIdentifier(string Name)
    {
        public static implicit operator DevicePropertyIdentifier(string name) => new DevicePropertyIdentifier(name);

        public override string ToString() => Name;
    }
}
