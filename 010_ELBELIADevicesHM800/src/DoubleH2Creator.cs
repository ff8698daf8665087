/*
 * Configures DoubleHM800Creator under the name "DoubleH2" with the flag true and only the analog
 * and HiCap weight calibrations. SingleH2RightBuilder and SingleH2LeftBuilder build the right and
 * left sides.
 */
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins;
using System;

namespace ELBELIA.Devices.HM800
{
    public class DoubleH2Creator : DoubleHM800Creator
    {
        public DoubleH2Creator()
            : base("DoubleH2", true, new Tuple<string, string, string>[] { CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.HiCapWeightCalibration })
        {
        }

        protected override IHM800Builder GetRightBuilder()
        {
            return new SingleH2RightBuilder();
        }

        protected override IHM800Builder GetLeftBuilder()
        {
            return new SingleH2LeftBuilder();
        }
    }
}
