/*
 * Configuration creator that wraps a new ClassicDeviceCreator and passes false to its base.
 */
namespace ELBELIA.Devices.HM800.Configuration
{
    public class ClassicConfigurationDeviceCreator : ConfigurationDeviceCreator
    {
        public ClassicConfigurationDeviceCreator() : base(new ClassicDeviceCreator(), false)
        {
        }
    }
}
