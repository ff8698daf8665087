/*
 * Holds eight chassis calibration values, a plot weight and a test weight for each of A to D, as
 * doubles, and copies them field by field into the device-side CHASSIS_CALIBRATION_COEFFICIENTS
 * form.
 */
namespace ELBELIA.Devices.HM800
{
    public class ChassisCalibrationCoefficients
    {
        public double PlotWeightD { get; set; }

        public double PlotWeightA { get; set; }

        public double PlotWeightB { get; set; }

        public double PlotWeightC { get; set; }

        public double TestWeightD { get; set; }

        public double TestWeightA { get; set; }

        public double TestWeightB { get; set; }

        public double TestWeightC { get; set; }

        /// <summary>
        /// Each double is narrowed to float, so precision beyond about seven significant digits is
        /// lost, and magnitudes above the float range become infinity rather than throwing.
        /// </summary>
        internal CHASSIS_CALIBRATION_COEFFICIENTS ToDeviceHandler()
        {
            return new CHASSIS_CALIBRATION_COEFFICIENTS
            {
                plotWeightA = (float)PlotWeightA,
                plotWeightB = (float)PlotWeightB,
                plotWeightC = (float)PlotWeightC,
                plotWeightD = (float)PlotWeightD,
                testWeightA = (float)TestWeightA,
                testWeightB = (float)TestWeightB,
                testWeightC = (float)TestWeightC,
                testWeightD = (float)TestWeightD
            };
        }
    }
}
