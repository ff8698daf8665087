namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="SingleHCGGDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class SingleHCGGConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleHCGGConfigurationDeviceCreator"/> class.
        /// </summary>
        public SingleHCGGConfigurationDeviceCreator()
            : base(new SingleHCGGDeviceCreator(), false)
        {
            // no-op.
        }
    }
}
