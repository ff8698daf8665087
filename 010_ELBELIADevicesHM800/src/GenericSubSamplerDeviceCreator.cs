using System.ComponentModel.Design;
using ELBELIA.Plugins;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// This creator is for an H2 sub-sampler, but it passes false to the base constructor.
    /// </summary>
    public class GenericSubSamplerDeviceCreator : H2DeviceCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericSubSamplerDeviceCreator" /> class.
        /// </summary>
        public GenericSubSamplerDeviceCreator()
            : base("GenericSubSampler", false)
        {
        }

        /// <summary>
        /// Returns a new GenericSubSampler every time it is called.
        /// </summary>
        protected override H2LegacyDevice GetH2Device(IDeviceLogger logger)
        {
            return new GenericSubSampler(logger);
        }
    }
}
