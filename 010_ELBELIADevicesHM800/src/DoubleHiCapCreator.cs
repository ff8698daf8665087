using ELBELIA.Alta;
using ELBELIA.Devices.HM800;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     Provides the ELBELIA-800 plugin.
    /// </summary>
    public class DoubleHiCapCreator : DoubleHM800Creator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleHiCapCreator" /> class.
        /// </summary>
        public DoubleHiCapCreator()
            : base("DoubleHiCap", false, CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.HiCapWeightCalibration)
        {
        }

        /// <summary>
        /// Each side uses its own builder, which creates that side's gauge modules.
        /// </summary>
        protected override IHM800Builder GetRightBuilder()
        {
            return new SingleHiCapRightBuilder();
        }
        protected override IHM800Builder GetLeftBuilder()
        {
            return new SingleHiCapLeftBuilder();
        }
    }
}
