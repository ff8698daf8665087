/*
 * Command id bytes for the DSP analog module. It keeps every id of AnalogCommandIds at the same
 * value and adds test-weight, firmware and streaming commands. Most test-weight ids are the
 * matching BDSCommandIds value minus 0x20; for example, BDS Tare 0x7A becomes Tare 0x5A here.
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
    public static class DspAnalogCommandIds
    {
        public const byte Calibrate = 0x73;

        /// <summary>
        /// Byte | mode | bits| weigh test weight.
        /// </summary>
        public const byte CalibrateTestWeight = 0x53;

        public const byte CheckTestWeightTare = 0x5D;

        public const byte GetAnalogReading = 0x7E;

        public const byte GetLevelReadings = 0x7D;

        public const byte GetMoistureData = 0x7B;

        /// <summary>
        /// GetTestWeightData 0x5E is BDSCommandIds.DataRequest 0x7E less 0x20.
        /// </summary>
        public const byte GetTestWeightData = 0x5E;

        public const byte GetTestWeightSetup = 0x58;

        public const byte GetWeightData = 0x7A;

        public const byte PerformTare = 0x75;

        public const byte PutTestWeightSetup = 0x56;

        public const byte ResetTestWeightSetup = 0x4A;

        public const byte RestoreDefaults = 0x71;

        public const byte RetrieveMoistureCurve = 0x76;

        public const byte RetrieveSettings = 0x78;

        public const byte SetLevelThreshold = 0x7C;

        public const byte StoreMoistureCurve = 0x77;

        public const byte StoreSettings = 0x79;

        public const byte Tare = 0x5A;

        public const byte TareTestWeightLoadCell = 0x4E;

        /// <summary>
        /// The two firmware-update ids sit next to each other: 0x64 for the DSP and 0x65 for M2.
        /// The DSP version query is 0x6F.
        /// </summary>
        public const byte UpdateDspFirmware = 0x64;

        public const byte RetrieveDspFirmwareVersion = 0x6F;

        /// <summary>
        /// StreamSetup 0x6E equals BDSCommandIds.TareLoadCell; the two are sent to different
        /// modules.
        /// </summary>
        public const byte StreamSetup = 0x6E;

        public const byte SmartTestWeight = 0x5C;

        public const byte UpdateM2Firmware = 0x65;
    }
    #endregion
}
