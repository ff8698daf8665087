namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Kernel CAN command ids (request and reply) that every HM800 module answers. A module's
    /// boot-up report (8) is passed on to the executors as ResetHard (1).
    /// </summary>
    public static class CanKernelCommandIds
    {
        public const byte ResetHard = 1;
        public const byte ResetSoft = 2;
        public const byte EnableDfu = 3;
        public const byte HandleFirmwareFrame = 4;
        public const byte SetNodeId = 5;
        public const byte GetCanStatus = 6;
        public const byte GetHardwareId = 7;
        public const byte StatusReport = 8;
        public const byte GetFirmwareBuildNumber = 9;
        public const byte GetFirmwareBuildTime = 10;
        public const byte GetSerialNumber = 11;
    }

    /// <summary>
    /// Command keys of the native device handler API (numbered as in HM800Commands). The keys of
    /// the executors and the reply handlers are the same numbers, so a reply finalizes the
    /// command its executor started.
    /// </summary>
    public enum DeviceCommands
    {
        RESET = 1,
        ENTER_BOOTLOADER = 4,
        SERIAL_NUMBER = 7,
        DISPLAY_SWITCHES_STATUS = 0x27,
        GET_STATIC = 45,
        STORE_CURVE_PART1 = 47,
        STORE_CURVE_PART2 = 48,
        STORE_CURVE_PART3 = 49,
        GET_CURVE_PART1 = 50,
        GET_CURVE_PART2 = 51,
        GET_CURVE_PART3 = 52,
        BUSHEL_DATA = 62,
        DIAGNOSTIC_MODE = 71,
    }

    /// <summary>Keys of the kernel commands run by KernelCommandExecutor.</summary>
    public static class CommandKey
    {
        public const int ResetHard = (int)DeviceCommands.RESET;
        public const int ResetSoft = 2;
        public const int RetrieveBuildInfo = 3;
        public const int RetrieveCanStatus = 5;
        public const int RetrieveHardwareId = 6;
        public const int RequestNodeAssignment = 42;
        public const int RetrieveSerialNumber = (int)DeviceCommands.SERIAL_NUMBER;
        public const int RetrieveBuildInfoMajor = 67;
        public const int RetrieveBuildInfoMinor = 68;
        public const int RetrieveBuildInfoPatch = 69;
    }

    /// <summary>Keys of the analog module's commands.</summary>
    public enum AnalogCommandKey
    {
        RetrieveMoisture = DeviceCommands.DIAGNOSTIC_MODE,
        RetrieveWeight = 12,
        SetLevelDetectThreshold = 13,
        LoadMoistureCurve = 14,
        ResetMoistureCurve = 15,
        ResetSettings = 16,
        RetrieveLevelReadings = 17,
        RetrieveMoistureCurve = 18,
        RetrieveSettings = 19,
        StoreSettings = 20,
        Tare = 21,
        CalibrationStatus = 22,
        AbortCalibration = 23,
        CheckMoistureTare = DeviceCommands.GET_STATIC,
        CheckWeightTare = 46,
        StoreMoistureCurve1 = DeviceCommands.STORE_CURVE_PART1,
        StoreMoistureCurve2 = DeviceCommands.STORE_CURVE_PART2,
        StoreMoistureCurve3 = DeviceCommands.STORE_CURVE_PART3,
        RetrieveMoistureCurve1 = DeviceCommands.GET_CURVE_PART1,
        RetrieveMoistureCurve2 = DeviceCommands.GET_CURVE_PART2,
        RetrieveMoistureCurve3 = DeviceCommands.GET_CURVE_PART3,
        SilentCheckMoistureTare = DeviceCommands.DIAGNOSTIC_MODE,
    }

    /// <summary>Keys of the BDS module's commands.</summary>
    public enum BDSCommandKey
    {
        ResetSettings = 26,
        RetrieveData = 27,
        RetrieveSettings = 28,
        StoreSettings = 29,
        Tare = 30,
        CheckTare = 31,
        CalibrationStatus = 32,
        AbortCalibration = 33,
    }

    /// <summary>Keys of the CAN converter's commands.</summary>
    public enum CANConverterCommandKey
    {
        ResetFifo = 40,
        GetFifoStatus = 41,
    }

    /// <summary>Keys of the actuator commands.</summary>
    public enum ActuatorCommandKey
    {
        Pulse = 44,
    }

    /// <summary>
    /// Reply ids the kernel handlers are registered under, and command keys the analog and BDS
    /// reply handlers finalize.
    /// </summary>
    public static class Command
    {
        public const byte ResetModule = CanKernelCommandIds.ResetHard;
        public const byte GetSerialNumber = CanKernelCommandIds.GetSerialNumber;
        public const byte GetHardwareIDs = CanKernelCommandIds.GetHardwareId;
        public const byte GetCANStatus = CanKernelCommandIds.GetCanStatus;
        public const byte GetBuildInfo = CanKernelCommandIds.GetFirmwareBuildNumber;
        public const byte FirmwareUpdate = CanKernelCommandIds.EnableDfu;

        public const int AnalogRetrieveSettings = (int)AnalogCommandKey.RetrieveSettings;
        public const int AnalogStoreSettings = (int)AnalogCommandKey.StoreSettings;
        public const int AnalogResetModuleDefaults = (int)AnalogCommandKey.ResetSettings;
        public const int AnalogResetFull = (int)AnalogCommandKey.ResetMoistureCurve;
        public const int AnalogTare = (int)AnalogCommandKey.Tare;

        public const int BDSCheckTareStatus = (int)BDSCommandKey.CheckTare;
        public const int BDSCalibrationAbortZero = (int)BDSCommandKey.CalibrationStatus;
        public const int BDSSetTestWeightDurationAndTolerance = (int)BDSCommandKey.AbortCalibration;
    }

    /// <summary>Keys shared by the analog and DSP data replies.</summary>
    public static class CommandKeys
    {
        public const int AnalogWeightRequest = (int)AnalogCommandKey.RetrieveWeight;
        public const int DspWeightRequest = 0x0C;
        public const int AnalogRawDataRequest = 0x46;
        public const int DspRetrieveChassisCalibrations = Commands.Executors.DspTiltSettingsCommands.RetrieveChassisCalibration;
    }

    public static class AnalogPackets
    {
        public static class Commands
        {
            public const int AnalogSettingsGet = (int)AnalogCommandKey.CalibrationStatus;
            public const int AnalogAccelerometerRecalStep = (int)AnalogCommandKey.AbortCalibration;
        }
    }

    public static class BDSPackets
    {
        public static class Commands
        {
            public const int SettingsApply = (int)BDSCommandKey.ResetSettings;
            public const int DataQuery = (int)BDSCommandKey.RetrieveData;
            public const int SettingsGet = (int)BDSCommandKey.RetrieveSettings;
            public const int SettingsStore = (int)BDSCommandKey.StoreSettings;
            public const int Tare = (int)BDSCommandKey.Tare;
        }
    }

    public static class DspPackets
    {
        /// <summary>Length of a test weight data reply; its last byte holds the flags.</summary>
        public const int DataReplyLength = 40;

        public static class Commands
        {
            public const int CheckTare = 0x38;
            public const int DataQuery = 0x3A;
        }
    }

    /// <summary>Reply ids of the DSP module.</summary>
    public static class DspCommands
    {
        public const byte DataRequest = 0x5E;
        public const byte CheckTare = 0x5D;
        public const byte TareLoadCell = 0x4E;
        public const byte RetrieveFirmwareVersion = 0x6F;
        public const byte UpdateFirmware = 0x64;
        public const byte StartTestWeightCalibration = 0x53;
        public const byte StreamingSetup = 0x6E;
        public const byte WeightData = 0x7A;
        public const byte SmartTestWeight = 0x5C;
        public const byte MotionControl = 0x7F;
        public const byte LimitSwitch = 0x7C;
    }

    public static class M2Commands
    {
        public const byte SendFirmwareUpdateBlock = 0x65;
    }

    /// <summary>Ids of the replies a module sends unasked, and actuator setting keys.</summary>
    public static class ModuleCommands
    {
        public const byte ReportStatusCommandId = CanKernelCommandIds.StatusReport;
        public const byte ErrorCommandId = 0x0E;
        public const byte ReportAdcCommandId = 0x7E;
        public const byte ReportMotorAdcCommandId = 0x10;
        public const byte ReportDigitalInputCommandId = 0x11;
        public const byte ReportToteSitingCommandId = 0x12;
        public const byte ReportConveyorReworkCommandId = 0x13;
        public const byte ReportErrorStatusCommandId = 0x14;
        public const byte ReportDiagnosticCommandId = 0x16;

        public const int Actuator_StoreSettings = 66;
        public const int Actuator_RetrieveSettings = 65;
    }

    /// <summary>Error codes a module sends in its error report.</summary>
    public static class ModuleErrorCodes
    {
        public const byte InvalidCommand = 1;
        public const byte Overflow = 2;
        public const byte ErrorCounter = 3;
        public const byte BusOff = 4;
        public const byte ErrorState = 5;
    }

    /// <summary>First byte of a data reply from a module that cannot answer yet.</summary>
    public enum ModuleResponseCode : byte
    {
        Busy = 0xFF,
    }

    /// <summary>Keys of the BDS calibration steps.</summary>
    public static class DeviceCommandId
    {
        public const int CalInit = (int)BDSCommandKey.CalibrationStatus;
        public const int CalEmptyWeight = (int)BDSCommandKey.CalibrationStatus;
        public const int CalWeightedCup = (int)BDSCommandKey.CalibrationStatus;
    }

    public static class CommandIdentifier
    {
        public const int BuildInfo = CommandKey.RetrieveBuildInfo;
    }

    /// <summary>Property names of the DSP chassis calibration.</summary>
    public static class ModuleKeys
    {
        public const string PlotWeightA = "PlotWeightA";
        public const string PlotWeightB = "PlotWeightB";
        public const string PlotWeightC = "PlotWeightC";
        public const string PlotWeightD = "PlotWeightD";
        public const string TestWeightA = "TestWeightA";
        public const string TestWeightB = "TestWeightB";
        public const string TestWeightC = "TestWeightC";
        public const string TestWeightD = "TestWeightD";
    }

    /// <summary>Module number of the DSP's own gates (the high nibble of the DSP's address).</summary>
    public static class DeviceIds
    {
        public const int DspActuatorDevice = Modules.HM800ModuleAddresses.DspAnalog >> 4;
    }

    public static class DspActuatorIds
    {
        public const int DspActuator1 = 1;
        public const int DspActuator2 = 2;
        public const int DspActuator3 = 3;
        public const int DspActuator4 = 4;
        public const int DspActuator5 = 5;
    }
}

namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>Keys of the weight data replies and of the actuator commands.</summary>
    public static class Common
    {
        public const int GetWeight = (int)AnalogCommandKey.RetrieveWeight;
        public const int CycleActuator = 8;
        public const int OpenActuator = 9;
        public const int CloseActuator = 10;
        public const int RetrieveActuatorSettings = ModuleCommands.Actuator_RetrieveSettings;
        public const int StoreActuatorSettings = ModuleCommands.Actuator_StoreSettings;
    }

    /// <summary>Keys of the DSP test weight calibration and settings commands.</summary>
    public enum DspCommand
    {
        CalibrateTestWeight = 0x35,
        CalibrateTestWeightEmpty = 0x35,
        WriteTestWeightSettings = 0x3B,
    }

    public static class Diagnostic
    {
        public const int DiagnosticLoadCellData = (int)AnalogCommandKey.CheckWeightTare;
        public const int SetMode = 63;
        public const int GetMode = 64;
    }
}
