namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="H2MiniDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class H2MiniConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="H2MiniConfigurationDeviceCreator"/> class.
        /// </summary>
        public H2MiniConfigurationDeviceCreator() : base(new H2MiniDeviceCreator(), true)
        {
            // no-op.
        }
    }
}
