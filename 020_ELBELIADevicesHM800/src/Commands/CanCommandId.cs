/*
 * Gives short alias names to the CAN command ids of the DSP analog module, each taken from a
 * constant in DspAnalogCommandIds except one literal. Because these are const fields, referencing
 * code gets the values compiled in.
 */
namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>CAN command ids of the DSP analog module (see DspAnalogCommandIds).</summary>
    public static class CanCommandId
    {
        /// <summary>
        /// The alias name and the DspAnalogCommandIds name do not always match (TestWeightSetup is
        /// CalibrateTestWeight), so the value comes from the right-hand constant.
        /// </summary>
        public const byte ResetTestWeightSettings = DspAnalogCommandIds.ResetTestWeightSetup;
        public const byte TestWeightTare = DspAnalogCommandIds.TareTestWeightLoadCell;
        public const byte TestWeightSetup = DspAnalogCommandIds.CalibrateTestWeight;
        public const byte TestWeightSetCal = DspAnalogCommandIds.PutTestWeightSetup;
        public const byte TestWeightGetCal = DspAnalogCommandIds.GetTestWeightSetup;
        public const byte TestWeightPerformSm = DspAnalogCommandIds.SmartTestWeight;
        public const byte TestWeightEmptyCheck = DspAnalogCommandIds.CheckTestWeightTare;
        public const byte TestWeightRequest = DspAnalogCommandIds.GetTestWeightData;
        public const byte DspFirmwareUpdate = DspAnalogCommandIds.UpdateDspFirmware;
        public const byte M2SensorFirmwareUpdate = DspAnalogCommandIds.UpdateM2Firmware;
        /// <summary>
        /// This is the only id written as a literal rather than taken from DspAnalogCommandIds.
        /// </summary>
        public const byte EM2CommandControl = 0x67;
        public const byte DataStreamSetup = DspAnalogCommandIds.StreamSetup;
        public const byte SoftwareVersion = DspAnalogCommandIds.RetrieveDspFirmwareVersion;
        public const byte SmartWeight = DspAnalogCommandIds.GetWeightData;
        public const byte EM2Debug = DspAnalogCommandIds.GetAnalogReading;
        public const byte TiltSettingsClear = DspAnalogCommandIds.RestoreDefaults;
        public const byte TiltSettingsGet = DspAnalogCommandIds.RetrieveSettings;
        public const byte TiltSettingsSet = DspAnalogCommandIds.StoreSettings;
    }
}
