/*
 * Carries one calibration weight reading together with the number of the load cell it came from;
 * both values are fixed once constructed.
 */
using System;

namespace ELBELIA.Devices.HM800.Modules
{
    public class CalibrationWeightReceivedEventArgs : EventArgs
    {
        #region Public Constructors

        public CalibrationWeightReceivedEventArgs(int loadCell, double weight)
        {
            LoadCell = loadCell;
            Weight = weight;
        }

        #endregion Public Constructors

        #region Public Properties

        public int LoadCell { get; private set; }

        public double Weight { get; private set; }

        #endregion Public Properties
    }
}
