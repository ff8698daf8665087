namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="SingleH2DeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class SingleH2ConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Passes true so that ConfigurationData always places this device in the H2 configurator
        /// subgroup.
        /// </summary>
        public SingleH2ConfigurationDeviceCreator()
            : base(new SingleH2DeviceCreator(), true)
        {
            // no-op.
        }
    }
}
