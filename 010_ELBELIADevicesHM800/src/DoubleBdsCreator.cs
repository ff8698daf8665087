/*
 * Configures DoubleHM800Creator under the name "DoubleBds" with the flag false and five
 * calibration configurations: analog, HiCap weight and three BDS ones. SingleBdsRightBuilder and
 * SingleBdsLeftBuilder build the two sides.
 */
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins;
using System;

namespace ELBELIA.Devices.HM800
{
    public class DoubleBdsCreator : DoubleHM800Creator
    {
        public DoubleBdsCreator()
            : base("DoubleBds", false, new Tuple<string, string, string>[] { CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.HiCapWeightCalibration, CalibrationConfigurations.BDSSMCalibration, CalibrationConfigurations.BDSWeightCalibration, CalibrationConfigurations.BDSTestWeightCalibration })
        {
        }

        protected override IHM800Builder GetRightBuilder()
        {
            return new SingleBdsRightBuilder();
        }

        protected override IHM800Builder GetLeftBuilder()
        {
            return new SingleBdsLeftBuilder();
        }
    }
}
