namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="GenericSubSamplerDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class GenericSubSamplerConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSubSamplerConfigurationDeviceCreator"/> class.
        /// </summary>
        public GenericSubSamplerConfigurationDeviceCreator()
            : base(new GenericSubSamplerDeviceCreator(), false)
        {
            // no-op.
        }
    }
}
