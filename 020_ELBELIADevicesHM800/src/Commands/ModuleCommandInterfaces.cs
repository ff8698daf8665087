/*
 * Declares the command sets of each HM800 module kind: analog, DSP analog (the analog set plus
 * test weight, streaming and firmware), DSP tilt calibration, BDS, operator console and USB/CAN
 * converter. Every method returns a CommandExecutionState. IDspCommands is the only interface that
 * extends another, so a DSP module implements the analog set as well.
 */
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>Command set of an analog module.</summary>
    public interface IAnalogCommands
    {
        CommandExecutionState AbortCalibration();
        CommandExecutionState BeginAccelerometerCalibration();
        CommandExecutionState BeginFirstWeightCalibration();
        CommandExecutionState BeginSecondWeightCalibration();
        CommandExecutionState BeginThirdWeightCalibration();
        CommandExecutionState BeginWeightCalibration();
        CommandExecutionState CancelLevelDetect();
        CommandExecutionState CheckMoistureTare();
        /// <summary>
        /// weighTime is passed through as an int; no range is set at this level.
        /// </summary>
        CommandExecutionState CheckWeightTare(int weighTime);
        CommandExecutionState FinishSlopeAndMotionCalibration();
        CommandExecutionState FinishWeightCalibration();
        /// <summary>
        /// Moisture curve and settings resets are scoped by a GrainGageSystem argument.
        /// </summary>
        CommandExecutionState ResetMoistureCurve(GrainGageSystem grainGageSystem);
        CommandExecutionState ResetSettings(GrainGageSystem grainGageSystem);
        CommandExecutionState RetrieveLevelReadings();
        /// <summary>
        /// The curve is read by part number, the same part argument that StoreMoistureCurve takes.
        /// </summary>
        CommandExecutionState RetrieveMoistureCurve(int part);
        CommandExecutionState RetrieveMoistureData();
        CommandExecutionState RetrieveSettings();
        CommandExecutionState RetrieveWeightData(int weighTime);
        /// <summary>
        /// Two overloads: one sets three thresholds (A, B, C), the other only A and B, each with a
        /// trip trigger.
        /// </summary>
        CommandExecutionState SetLevelDetectThreshold(int thresholdA, int thresholdB, int thresholdC, TripTrigger tripTrigger);
        CommandExecutionState SetLevelDetectThreshold(int thresholdA, int thresholdB, TripTrigger tripTrigger);
        /// <summary>
        /// Stores one part of the curve together with the EM tare frequency, tare voltage and
        /// moisture tare.
        /// </summary>
        CommandExecutionState StoreMoistureCurve(MoistureCurve moistureCurve, double emTareFrequency, double emTareVoltage, double moistureTare, int part);
        CommandExecutionState StoreSettings(AnalogSettings analogSettings);
        CommandExecutionState Tare(int weighTime, TareOption tareOption);
    }

    /// <summary>Command set of a DSP analog module: the analog commands plus test weight, streaming and firmware.</summary>
    public interface IDspCommands : IAnalogCommands
    {
        CommandExecutionState AbortTestWeightCalibration();
        /// <summary>
        /// The empty test weight calibration step takes the calibration weight, while
        /// BeginTestWeightCalibration takes none.
        /// </summary>
        CommandExecutionState BeginEmptyTestWeightCalibration(int calibrationWeight);
        CommandExecutionState BeginTestWeightCalibration();
        CommandExecutionState CheckTestWeightTare(int weighTime);
        /// <summary>
        /// control and rate are passed as raw bytes; their meaning is not defined here.
        /// </summary>
        CommandExecutionState ConfigureDataStream(byte control, byte rate);
        CommandExecutionState FinishTestWeightCalibration();
        CommandExecutionState RequestTestWeight(int weighTime);
        CommandExecutionState ResetTestWeightSettings();
        CommandExecutionState RetrieveDspFirmwareVersion();
        CommandExecutionState RetrieveM2FirmwareVersion();
        CommandExecutionState RetrieveRawDspData();
        CommandExecutionState RetrieveSmartTestWeightData();
        CommandExecutionState RetrieveSmartWeight();
        CommandExecutionState RetrieveTestWeightSettings();
        CommandExecutionState StartSmartWeightWeigh(int weighTime);
        CommandExecutionState StartTestWeightSmartWeigh(int weighTime);
        CommandExecutionState StoreTestWeightSettings(DspSettings dspSettings);
        CommandExecutionState TareTestWeightLoadCell(int weighTime);
        /// <summary>
        /// Firmware is sent one chunk per call, DSP and M2 sensor through separate methods,
        /// matching the separate DspFirmwareUpdate and M2SensorFirmwareUpdate ids.
        /// </summary>
        CommandExecutionState UpdateDspFirmware(byte[] chunk);
        CommandExecutionState UpdateM2Firmware(byte[] chunk);
    }

    /// <summary>Tilt sensor calibration commands of a DSP module.</summary>
    public interface IDspTiltCommands
    {
        /// <summary>
        /// Resets take the GrainGageSystem. Stores take typed coefficient objects for the chassis
        /// or the module.
        /// </summary>
        CommandExecutionState ResetChassisCalibration(GrainGageSystem grainGageSystem);
        CommandExecutionState ResetModuleCalibration(GrainGageSystem grainGageSystem);
        CommandExecutionState RetrieveChassisCalibration();
        CommandExecutionState RetrieveModuleCalibration();
        CommandExecutionState StoreChassisCalibration(ChassisCalibrationCoefficients coefficients);
        CommandExecutionState StoreModuleCalibration(ModuleCalibrationCoefficients coefficients);
    }

    /// <summary>Command set of a BDS module.</summary>
    public interface IBDSCommands
    {
        /// <summary>
        /// Not derived from IAnalogCommands, though several names match. A class implementing both
        /// interfaces satisfies each same-signature pair with one method unless it implements them
        /// explicitly.
        /// </summary>
        CommandExecutionState AbortCalibration();
        CommandExecutionState BeginAccelerometerCalibration();
        CommandExecutionState BeginEmptyCupCalibration(int calibrationWeight);
        CommandExecutionState BeginWeightedCupCalibration();
        CommandExecutionState CheckTare(int weighTime);
        CommandExecutionState CloseCup();
        CommandExecutionState Cycle(int weighTime);
        CommandExecutionState ExtendWiper();
        CommandExecutionState FinishAccelerometerCalibration();
        CommandExecutionState FinishWeightCalibration();
        CommandExecutionState OpenCup();
        CommandExecutionState QuarterDataRequest(int weighTime);
        CommandExecutionState RequestData(int weighTime);
        /// <summary>
        /// Unlike the analog ResetSettings, this overload takes no GrainGageSystem.
        /// </summary>
        CommandExecutionState ResetSettings();
        CommandExecutionState RetractWiper();
        CommandExecutionState RetrieveSettings();
        CommandExecutionState StoreSettings(BDSSettings bdsSettings);
        CommandExecutionState TareLoadCell(int weighTime);
    }

    /// <summary>Command set of the operator console.</summary>
    public interface IConsoleCommands
    {
        /// <summary>
        /// shutdownAfterFlush chooses whether the classic state machine shuts down once the flush
        /// is done.
        /// </summary>
        CommandExecutionState FlushClassic(bool shutdownAfterFlush);
        CommandExecutionState GetConsoleSwitches();
        CommandExecutionState GetManualSetup();
        CommandExecutionState Print(string data);
        /// <summary>
        /// Takes eight setups: an open and a close setup for each of actuators 1 to 4.
        /// </summary>
        CommandExecutionState SetManualSetup(ActuationSetup actuator1OpenSetup, ActuationSetup actuator1CloseSetup, ActuationSetup actuator2OpenSetup, ActuationSetup actuator2CloseSetup, ActuationSetup actuator3OpenSetup, ActuationSetup actuator3CloseSetup, ActuationSetup actuator4OpenSetup, ActuationSetup actuator4CloseSetup);
        /// <summary>
        /// brightness is an int with no range set here.
        /// </summary>
        CommandExecutionState SetStopGoLight(StopGoLightColor color, StopGoLightState state, int brightness);
        CommandExecutionState ShutdownClassicStateMachine();
        CommandExecutionState StartClassicStateMachine(ClassicStateMachineSetup setup);
    }

    /// <summary>Command set of the USB/CAN converter.</summary>
    public interface ICANConverterCommands
    {
        /// <summary>
        /// The converter only exposes FIFO status and a FIFO reset.
        /// </summary>
        CommandExecutionState GetFifoStatus();
        CommandExecutionState ResetFifo();
    }
}
