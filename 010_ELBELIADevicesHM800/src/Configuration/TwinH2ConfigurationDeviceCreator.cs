namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="TwinH2DeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class TwinH2ConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        /// <summary>
        /// Passes true so that ConfigurationData always places this device in the H2 configurator
        /// subgroup.
        /// </summary>
        public TwinH2ConfigurationDeviceCreator()
            : base(new TwinH2DeviceCreator(), true)
        {
            // no-op.
        }
    }
}
