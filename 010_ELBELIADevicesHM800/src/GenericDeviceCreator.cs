using ELBELIA.Devices.HM800;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     Provides the ELBELIA-800 plugin.
    /// </summary>
    public class GenericDeviceCreator : HM800DeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericDeviceCreator" /> class.
        /// </summary>
        public GenericDeviceCreator()
            : base("Generic", false)
        {
        }

        /// <summary>
        /// Returns a new Generic device every time it is called.
        /// </summary>
        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new Generic(logger);
        }
    }
}
