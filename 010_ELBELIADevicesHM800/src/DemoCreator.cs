using System;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// This class provides the creator to support creating the demo mode with the HM800H2 device.
    /// It also adds the test calibrator menu items.
    /// </summary>
    public class DemoCreator : HM800DeviceCreator
    {
        /// <summary>
        /// Registers "SingleH2" with only the test calibrator script entry: the script file, the
        /// entry name and the menu text.
        /// </summary>
        public DemoCreator()
            : base("SingleH2", false, new Tuple<string, string, string>("CalibrationTest.py", "TestCalibrator", "Test Calibrator"))
        {
        }

        protected override IHM800Device GetDevice(IDeviceLogger logger)
        {
            return new DemoSingleDevice(logger);
        }
    }
}
