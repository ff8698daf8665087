namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="TwinHCGGDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class TwinHCGGConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TwinHCGGConfigurationDeviceCreator"/> class.
        /// </summary>
        public TwinHCGGConfigurationDeviceCreator()
            : base(new TwinHCGGDeviceCreator(), false)
        {
            // no-op.
        }
    }
}
