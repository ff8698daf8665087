namespace ELBELIA.Devices.HM800
{
    /// <summary>
    ///     These are the required commands for the HM800 API.
    /// </summary>
    internal class HM800Commands
    {
        /// <summary>
        ///     The unknown command that will be put into a command error event args if no specific command id was provided.
        /// </summary>
        public const int Unknown = 0;

        /// <summary>
        ///     Commands id for performing a hardware reset on the device handler.
        /// </summary>
        public const int HardReset = 1;

        /// <summary>
        ///     Command id for performing a soft reset on the device handler.
        /// </summary>
        public const int SoftReset = 2;

        /// <summary>
        ///     Command id for getting build information from the device handler.
        /// </summary>
        public const int GetBuildInfo = 3;

        /// <summary>
        ///     Command id for getting the CAN status from the device handler.
        /// </summary>
        public const int GetCANStatus = 5;

        /// <summary>
        ///     Command id to actuate the actuator actuator. Deprecated for <see cref="ActuatorPulse" />.
        /// </summary>
        public const int ActuatorCycle = 8;

        /// <summary>
        ///     Command id to open the actuator. Deprecated for <see cref="ActuatorPulse" />.
        /// </summary>
        public const int ActuatorOpen = 9;

        /// <summary>
        ///     Command id to close the actuator. Deprecated for <see cref="ActuatorPulse" />.
        /// </summary>
        public const int ActuatorClose = 10;

        /// <summary>
        ///     Command id to get moisture reading from the analog module.
        /// </summary>
        public const int AnalogGetMoisture = 11;

        /// <summary>
        ///     Command id to get the weight readings from the analog module.
        /// </summary>
        public const int AnalogGetWeight = 12;

        /// <summary>
        ///     Sets the level threshold for a specific sensor on the analog module.
        /// </summary>
        public const int AnalogSetLevelThreshold = 13;

        /// <summary>
        ///     Stores the new moisture curve for the analog module.
        /// </summary>
        public const int AnalogStoreMoistureCurve = 14;

        /// <summary>
        ///     Resets the moisture curve to the default on the analog module.
        /// </summary>
        public const int AnalogResetMoistureCurve = 15;

        /// <summary>
        ///     Resets the analog settings to the factory defaults.
        /// </summary>
        public const int AnalogResetSettings = 16;

        /// <summary>
        ///     Gets the level sensor readings from the analog module.
        /// </summary>
        public const int AnalogGetLevelReadings = 17;

        /// <summary>
        ///     Gets the moisture curve for the analog module.
        /// </summary>
        public const int AnalogGetMoistureCurve = 18;

        /// <summary>
        ///     Gets the analog module's settings.
        /// </summary>
        public const int AnalogGetSettings = 19;

        /// <summary>
        ///     Stores the settings on the analog module.
        /// </summary>
        public const int AnalogStoreSettings = 20;

        /// <summary>
        ///     Performs a tare in the analog module.
        /// </summary>
        public const int AnalogTare = 21;

        /// <summary>
        ///     Performs a weight calibration on the analog module.
        /// </summary>
        public const int AnalogCalibrate = 22;

        /// <summary>
        ///     Aborts a weight calibration on the analog module.
        /// </summary>
        public const int AnalogCalibrateAbort = 23;

        /// <summary>
        ///     Command id to get the weight BDS readings.
        /// </summary>
        public const int BDSQuarterDataRequest = 24;

        /// <summary>
        ///     Cycles the bulk density actuator (BDS module).
        /// </summary>
        public const int BDSCycle = 25;

        /// <summary>
        ///     Reset the BDS's settings to their defaults.
        /// </summary>
        public const int BDSResetSettings = 26;

        /// <summary>
        ///     Command id for requesting weight readings from the bulk density sensor (BDS module).
        /// </summary>
        public const int BDSDataRequest = 27;

        /// <summary>
        ///     Requests the settings from the BDS module.
        /// </summary>
        public const int BDSRetrieveSettings = 28;

        /// <summary>
        ///     Stores the BDS settings in the module.
        /// </summary>
        public const int BDSStoreSettings = 29;

        /// <summary>
        ///     Tares the load cell on the BDS module.
        /// </summary>
        public const int BDSTareLoadCell = 30;

        /// <summary>
        ///     Checks the tare (status) of the BDS module.
        /// </summary>
        public const int BDSCheckTare = 31;

        /// <summary>
        ///     Calibrates the BDS module's weight.
        /// </summary>
        public const int BDSCalibrate = 32;

        /// <summary>
        ///     Aborts the BDS module's weight calibration.
        /// </summary>
        public const int BDSCalibrateAbort = 33;

        /// <summary>
        ///     Command id for initializing the console.
        /// </summary>
        public const int ConsoleManualSetup = 34;

        /// <summary>
        ///     Command id for toggling the console's stop and go lights. Only used for classic consoles.
        /// </summary>
        public const int ConsoleStopGoLight = 35;

        /// <summary>
        ///     Command id for flushing the classic state machine. Only used for classic consoles.
        /// </summary>
        public const int FlushClassic = 36;

        /// <summary>
        ///     Command id for shutting down the classic state machine. Only used for classic consoles.
        /// </summary>
        public const int ShutdownClassicStateMachine = 37;

        /// <summary>
        ///     Command id for starting the classic state machine. Only used for classic consoles.
        /// </summary>
        public const int StartClassicStateMachine = 38;

        /// <summary>
        ///     Command id for getting the console's switch settings.
        /// </summary>
        public const int GetConsoleSwitches = 39;

        /// <summary>
        ///     Command id for resetting the fifo.
        /// </summary>
        public const int ResetFifo = 40;

        /// <summary>
        ///     Command id for getting the fifo information.
        /// </summary>
        public const int GetFifoStatus = 41;

        /// <summary>
        ///     Command id for setting a node's can id.
        /// </summary>
        public const int SetNodeId = 42;

        /// <summary>
        ///     Command id for getting the firmware version from the dsp embedded processors.
        /// </summary>
        public const int RetrieveDspFirmwareVersion = 43;

        /// <summary>
        ///     Command id for cycling the actuator module's actuator.
        /// </summary>
        public const int ActuatorPulse = 44;

        /// <summary>
        ///     Command id for checking the moisture tare.
        /// </summary>
        public const int AnalogCheckMoistureTare = 45;

        /// <summary>
        ///     Command id for checking the weight tare.
        /// </summary>
        public const int AnalogCheckWeightTare = 46;

        /// <summary>
        ///     Command id for storing part one of the moisture curve.
        /// </summary>
        public const int AnalogStoreMoistureCurvePart1 = 47;

        /// <summary>
        ///     Command id for storing part two of the moisture curve.
        /// </summary>
        public const int AnalogStoreMoistureCurvePart2 = 48;

        /// <summary>
        ///     Command id for storing part three of the moisture curve.
        /// </summary>
        public const int AnalogStoreMoistureCurvePart3 = 49;

        /// <summary>
        ///     Command id for getting part one of the moisture curve.
        /// </summary>
        public const int AnalogGetMoistureCurvePart1 = 50;

        /// <summary>
        ///     Command id for getting part two of the moisture curve.
        /// </summary>
        public const int AnalogGetMoistureCurvePart2 = 51;

        /// <summary>
        ///     Command id for getting part three of the moisture curve.
        /// </summary>
        public const int AnalogGetMoistureCurvePart3 = 52;

        /// <summary>
        ///     Command id for calibrating the DSP test weight.
        /// </summary>
        public const int DspTestWeightCalibrate = 53;

        /// <summary>
        ///     Command id for aborting the DSP test weight calibration.
        /// </summary>
        public const int DspTestWeightCalibrateAbort = 54;

        /// <summary>
        ///     Command id for retrieving the test weight settings from the DSP.
        /// </summary>
        public const int DspTestWeightRetrieveSettings = 55;

        /// <summary>
        ///     Command id for checking the DSP test weight tare.
        /// </summary>
        public const int DspTestWeightCheckTare = 56;

        /// <summary>
        ///     Command id for resetting the DSP test weight settings.
        /// </summary>
        public const int DspTestWeightResetSettings = 57;

        /// <summary>
        ///     Command id for getting the DSP test weight data.
        /// </summary>
        public const int DspTestWeightDataRequest = 58;

        /// <summary>
        ///     Command id for storing the DSP test weight settings.
        /// </summary>
        public const int DspTestWeightStoreSettings = 59;

        /// <summary>
        ///     Command id for taring the DSP test weight.
        /// </summary>
        public const int DspTestWeightTareLoadCell = 60;

        /// <summary>
        ///     Command id for setting up the streaming weight for the DSP.
        /// </summary>
        public const int DspStreamingSetup = 61;

        /// <summary>
        ///     Gets the EM 2.X sensor information for the EM 2.x meter heads.
        /// </summary>
        public const int GetEm2SensorInfo = 62;

        /// <summary>
        ///     Sets the actuator mode.
        /// </summary>
        public const int SetActuatorMode = 63;

        /// <summary>
        ///     Gets the actuator mode.
        /// </summary>
        public const int GetActuatorMode = 64;

        /// <summary>
        ///     Command id for getting the actuator module's settings.
        /// </summary>
        public const int ActuatorRetrieveSettings = 65;

        /// <summary>
        ///     Command id for storing the actuator module's settings.
        /// </summary>
        public const int ActuatorStoreSettings = 66;

        /// <summary>
        ///     Gets the major version of the HM800 executable.
        /// </summary>
        public const int GetMajorVersion = 67;

        /// <summary>
        ///     Gets the minor version of the HM800 executable.
        /// </summary>
        public const int GetMinorVersion = 68;

        /// <summary>
        ///     Gets the patch version of the HM800 executable.
        /// </summary>
        public const int GetPatchVersion = 69;

        /// <summary>
        ///     Gets the raw data from the DSP.
        /// </summary>
        public const int DspGetRawData = 70;

        /// <summary>
        ///     Gets the hardware id from the HM800 embedded processor.
        /// </summary>
        public const int GetHardwareId = 6;

        /// <summary>
        ///     Gets the serial number from the HM800 embedded processor.
        /// </summary>
        public const int GetSerialNumber = 7;

        /// <summary>
        ///     Gets the build time from the HM800 embedded processor.
        /// </summary>
        public const int GetBuildTime = 4;

        #region Constructors

        /// <summary>
        /// Private constructor; the class is only a holder for command id constants.
        /// </summary>
        private HM800Commands()
        {
        }

        #endregion
    }
}
