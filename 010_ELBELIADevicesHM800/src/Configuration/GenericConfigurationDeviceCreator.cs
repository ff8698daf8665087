namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="GenericDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class GenericConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericConfigurationDeviceCreator"/> class.
        /// </summary>
        public GenericConfigurationDeviceCreator()
            : base(new GenericDeviceCreator(), false)
        {
            // no-op.
        }
    }
}
