namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="TwinBDSHCGGDeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class TwinBDSHCGGConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TwinBDSHCGGConfigurationDeviceCreator"/> class.
        /// </summary>
        public TwinBDSHCGGConfigurationDeviceCreator()
            : base(new TwinBDSHCGGDeviceCreator(), false)
        {
            // no-op.
        }
    }
}
