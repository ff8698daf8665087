/*
 * Holds string keys for calibration log fields; all but the first four carry their unit in
 * parentheses, such as %, kg/hL, MHz, mV, C, kg, V and cm^3.
 */
namespace ELBELIA.Devices.Plugin.H2
{
    public static class CalibrationLog
    {
        /// <summary>
        /// The first four values equal their constant names, while the rest differ from them, so
        /// any text comparison must use the full string, unit included.
        /// </summary>
        public const string CurveName = "CurveName";
        public const string GrainType = "GrainType";
        public const string Timestamp = "Timestamp";
        public const string Sample = "Sample";
        public const string RefMoisture = "RefMoisture (%)";
        public const string RefTestWeight = "RefTestWeight (kg/hL)";
        public const string OscF = "OscF (MHz)";
        public const string OscV = "OscV (mV)";
        public const string ProbeTemp = "ProbeTemp (C)";
        public const string ChamberWeight = "ChamberWeight (kg)";
        public const string TestWeight = "TestWeight (kg/hL)";
        public const string M2Moisture = "M2Moisture (%)";
        public const string MoistVolts = "MoistVolts (V)";
        public const string ChamberVolume = "ChamberVolume (cm^3)";
        public const string Offset = "Offset (%)";
    }
}
