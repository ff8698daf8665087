/*
 * Defines the command id bytes for the BDS module, used where a raw command id is sent. Every
 * value here lies between 0x66 and 0x7E.
 */
namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>
    /// DspAnalogCommandIds places its test-weight commands 0x20 below the matching ids here; for
    /// example, GetSetup 0x78 becomes GetTestWeightSetup 0x58.
    /// </summary>
    public static class BDSCommandIds
    {
        #region Operational Commands
        #endregion

        #region Informational Commands
        #endregion

        #region Data Commands
        public const byte Calibrate = 0x73;

        public const byte CheckTare = 0x7D;

        public const byte Cycle = 0x7A;

        public const byte DataRequest = 0x7E;

        public const byte DumpClose = 0x71;

        public const byte DumpCycle = 0x72;

        public const byte DumpOpen = 0x70;

        public const byte GetSetup = 0x78;

        public const byte LevelCycle = 0x74;

        public const byte LevelExtend = 0x68;

        public const byte LevelRetract = 0x66;

        public const byte PutSetup = 0x76;

        public const byte QuarterDataRequest = 0x7C;

        public const byte ResetSetup = 0x6A;

        public const byte Tare = 0x7A;

        public const byte TareLoadCell = 0x6E;
        #endregion
    }
}
