/*
 * Computes calibration values for the HM800 from measured inputs. CalculateCupVolume scales a
 * chamber volume by the ratio of measured to actual test weight. The obsolete
 * GenerateMoistureCurve fits a logarithmic curve through a wet and a dry calibration point, using
 * GetA and then GetB, and samples that curve into a MoistureCurve.
 */
using System;
using System.Runtime.CompilerServices;
using ELBELIA.Devices.HM800.Properties;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800
{
    public static class Calibrator
    {
        #region Methods

        /// <summary>
        /// Returns normalChamberVolume scaled by measured/actual weight; for example actual 60,
        /// measured 63 and volume 100 give 105.
        /// </summary>
        public static double CalculateCupVolume(double sampleActualTestWeight, double sampleMeasuredTestWeight, double normalChamberVolume)
        {
            return (sampleMeasuredTestWeight / sampleActualTestWeight) * normalChamberVolume;

        }
        #endregion Methods
        
        /// <summary>
        /// This method is obsolete. Use <see cref="MoistureCurve.CreateNewCurve"/> instead.
        /// </summary>
        /// <param name="curveName">The display name.</param>
        /// <param name="probeTemperature">The probe temperature.</param>
        /// <param name="wetVoltage">The wet voltage.</param>
        /// <param name="dryVoltage">The dry voltage.</param>
        /// <param name="wetMoisture">The wet moisture.</param>
        /// <param name="dryMoisture">The dry moisture.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">curveName</exception>
        [Obsolete("This method is obsolete. Use MoistureCurve.CreateNewCurve instead.")]
        public static MoistureCurve GenerateMoistureCurve(string curveName, double probeTemperature, double wetVoltage,
            double dryVoltage, double wetMoisture, double dryMoisture)
        {
            // An empty name is rejected the same way as a null one.
            if (string.IsNullOrEmpty(curveName))
            {
                throw new ArgumentNullException(nameof(curveName));
            }

            MoistureCurve curve = new MoistureCurve(curveName, probeTemperature);
            // GetA and GetB fit value = a·ln(moisture) + b so that the curve passes through
            // (dryMoisture, dryVoltage) and (wetMoisture, wetVoltage); GetB needs a, so the order
            // matters.
            double a = GetA(wetVoltage, dryVoltage, wetMoisture, dryMoisture);
            double b = GetB(a, dryVoltage, dryMoisture);
            // The origin is always the first point, even when the loops below add none.
            curve.MoisturePoints.Add(new MoisturePoint(0, 0));
            // Finds the first whole number from 9 to 39 whose curve value is positive; if there is
            // none, count ends at 40 and no sampled points follow.
            int count = 9;
            for (; count <= 39; count++)
            {
                if ((a * Math.Log(count) + b) > 0)
                {
                    break;
                }
            }

            // Samples every third value from that start up to 39; starting at 9 this adds 9, 12,
            // …, 39, which is 11 points after the origin.
            for (int count1 = count; count1 <= 39; count1 += 3)
            {
                MoisturePoint mp = new MoisturePoint(count1, (a * Math.Log(count1) + b));
                curve.MoisturePoints.Add(mp);
            }

            return curve;
        }

        /// <summary>
        /// Slope of the value against ln(moisture) between the wet and dry points.
        /// </summary>
        private static double GetA(double wetVoltage, double dryVoltage,
            double wetMoisture, double dryMoisture)
        {
            return (wetVoltage - dryVoltage) / (Math.Log(wetMoisture) - Math.Log(dryMoisture));
        }

        /// <summary>
        /// Intercept chosen so that the line passes through the dry point.
        /// </summary>
        private static double GetB(double a, double dryVoltage, double dryMoisture)
        {
            return (dryVoltage - a * Math.Log(dryMoisture));
        }
    }
}
