namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="SingleBDSHCGGDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class SingleBDSHCGGConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SingleBDSHCGGConfigurationDeviceCreator"/> class.
        /// </summary>
        public SingleBDSHCGGConfigurationDeviceCreator()
            : base(new SingleBDSHCGGDeviceCreator(), false)
        {
            // no-op.
        }
    }
}
