/*
 * Holds the command id bytes sent to an analog module. Each name maps to one byte, and the same
 * byte can name another command on a different module type: 0x7E here reads an analog value, while
 * for an actuator it reads status.
 */
namespace ELBELIA.Devices.HM800.Commands
{
    #region Operational Commands
    #endregion

    #region Informational Commands
    #endregion

    #region Data Commands
    /// <summary>
    /// Contains the analog module command IDs
    /// </summary>
    public static class AnalogCommandIds
    {
        /// <summary>
        /// DspAnalogCommandIds repeats each of these values unchanged for the commands both modules
        /// share.
        /// </summary>
        public const byte Calibrate = 0x73;

        public const byte GetAnalogReading = 0x7E;

        public const byte GetLevelReadings = 0x7D;

        public const byte GetMoistureData = 0x7B;

        public const byte GetWeightData = 0x7A;

        public const byte PerformTare = 0x75;

        public const byte RestoreDefaults = 0x71;

        public const byte RetrieveMoistureCurve = 0x76;

        public const byte RetrieveSettings = 0x78;

        public const byte SetLevelThreshold = 0x7C;

        public const byte StoreMoistureCurve = 0x77;

        public const byte StoreSettings = 0x79;
    }
    #endregion
}
