using System;
using System.Globalization;
using System.Linq;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Command set for the BDS (test-weight cup) module. Its command numbers overlap with the
    /// analog set but mean different things, so an instance must only be used at a BDS address.
    /// </summary>
    public class CANBDSCommands : CanCommunicationCommands, IBDSCommands
    {
        public CANBDSCommands(byte canAddress, Devices.HM800.CAN.IO.ICanCommunication can, IDeviceLogger logger) : base(canAddress, can, logger)
        {
            // Replies to SettingsCommand from address 80 are keyed by their first data byte, which
            // matches the control value that was sent.
            AddControlTranslator(new CanCommandKey(Modules.HM800ModuleAddresses.BDSHybrid, SettingsCommand), new DelegateControlTranslator(data => data[0], data => data[0]));
        }

        #region Constants

        private const byte AbortCalibrationControl = 8;
        private const byte BeginFirstSideCalibrationControl = 2;
        private const byte BeginSmCalibrationControl = 6;
        private const byte BeginWeightCalibrationControl = 1;
        private const byte FinishSmCalibrationControl = 7;
        private const byte FinishWeightCalibrationControl = 4;

        private const byte RetractWiperCommand = 102;
        private const byte ExtendWiperCommand = 104;
        private const byte ResetSettingsCommand = 106;
        private const byte TareLoadCellCommand = 110;
        private const byte OpenCupCommand = 112;
        private const byte CloseCupCommand = 113;
        private const byte SettingsCommand = 115;
        private const byte StoreSettingsCommand = 118;
        private const byte RetrieveSettingsCommand = 120;
        private const byte CycleCommand = 122;
        private const byte QuarterDataRequestCommand = 124;
        private const byte CheckTareCommand = 125;
        private const byte RequestDataCommand = 126;

        #endregion Constants

        #region Implementation of IBDSCommands

        #region Calibration Commands

        /// <summary>
        /// Aborts an active analog calibration.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState AbortCalibration()
        {
            var controls = new[] { AbortCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Begins the accelerometer analog calibration.
        /// </summary>
        /// <returns>
        /// returns response from device
        /// </returns>
        public CommandExecutionState BeginAccelerometerCalibration()
        {
            var control = new[] { BeginSmCalibrationControl };
            return Execute(SettingsCommand, control, -1, CanCommandType.Control);
        }


        /// <summary>
        /// Begins the calibration for an empty cup of the analog BDS system.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState BeginEmptyCupCalibration(int calibrationWeight)
        {
            var controls = new[] {BeginWeightCalibrationControl};
            // The calibration weight follows the control byte as a little-endian ushort, the
            // opposite byte order from the analog and console encodings. Values wrap above 65535.
            controls = controls.Concat(EndianAwareBitConverter.GetBytes((ushort)calibrationWeight, Endianness.Little)).ToArray(); 
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Begins the calibration for the weighted cup portion of the analog BDS system.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState BeginWeightedCupCalibration()
        {
            // BeginFirstSideCalibrationControl is reused here to start the weighted-cup step.
            var controls = new[] { BeginFirstSideCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Finishes an analog slope and motion calibration.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState FinishAccelerometerCalibration()
        {
            var control = new[] { FinishSmCalibrationControl };
            return Execute(SettingsCommand, control, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Finishes an analog weight calibration.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState FinishWeightCalibration()
        {
            var controls = new[] { FinishWeightCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        #endregion Calibration Commands

        /// <summary>
        /// Checks the taring / zeroing operation result of the BDS kernel.
        /// </summary>
        /// <returns>
        /// This command is used to check the result of the ZeroingOperation, as well as
        /// start communication with the device after a power cycle.
        /// </returns>
        public CommandExecutionState CheckTare(int weighTime)
        {
            // This check also opens communication after a power cycle, so its wait covers a full
            // weigh of weighTime plus 1250.
            var timeout = weighTime + 1250;
            return Execute(CheckTareCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState CloseCup()
        {
            const ushort timeout = 1250;
            return Execute(CloseCupCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState Cycle(int weighTime)
        {
            var timeout = weighTime + 1250;
            return Execute(CycleCommand, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to extend the wiper, giving access to the cup for cleaning.
        /// </summary>
        public CommandExecutionState ExtendWiper()
        {
            const ushort timeout = 1250;
            return Execute(ExtendWiperCommand, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Opens the cup.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState OpenCup()
        {
            const ushort timeout = 1250;
            return Execute(OpenCupCommand, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Get the quarter weigh data from the module. This command does not update the weight.csv and the output logs.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState QuarterDataRequest(int weighTime)
        {
            // Quarter data waits out one weigh time just like RequestData does.
            var timeout = weighTime + 1250;
            return Execute(QuarterDataRequestCommand, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Get the latest weigh data from the module.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState RequestData(int weighTime)
        {
            var timeout = weighTime + 1250;
            return Execute(RequestDataCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState ResetSettings()
        {
            // command should fail if int write fails or if table crc is not correct.
            const ushort timeout = 1250;
            return Execute(ResetSettingsCommand, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to retract the wiper into the closed position.
        /// </summary>
        public CommandExecutionState RetractWiper()
        {
            const ushort timeout = 1250;
            return Execute(RetractWiperCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState RetrieveSettings()
        {
            // command should fail if int write fails or if chksum is not correct.
            const ushort timeout = 1250;
            return Execute(RetrieveSettingsCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState StoreSettings(BDSSettings bdsSettings)
        {
            // The floats are truncated to the struct's float and ushort fields. Millisecond values
            // above 65535 wrap, and the compensation flag is sent as 1.0 or 0.0.
            var setup = new BDS_SETUP_STRUCT
            {
                fAcc_1GmV = (float)bdsSettings.SlopeAndMotionTareVoltage,
                fCalMultiplier = (float)bdsSettings.ConversionMultiplier,
                fAccelFactor = bdsSettings.SlopeAndMotionCompensationEnabled ? 1 : 0,
                fCupSampleVol = (float)bdsSettings.CupSampleVolume,
                fLoadCellTareMV = (float)bdsSettings.LoadCellTareVoltage,
                iDumpReturnDelayMS = (ushort)bdsSettings.DumpReturnDelay,
                iSettleTimeMS = (ushort)bdsSettings.SettleTime,
                iVibratePeriodMS = (ushort)bdsSettings.CupVibrationCyclePeriod,
                iVibrateTimeMS = (ushort)bdsSettings.CupVibrationDuration,
                iWeighTimeMS = (ushort)bdsSettings.WeighTime,
                iWiperReturnDelayMS = (ushort)bdsSettings.WiperReturnDelay,
                iWiperStartDelayMS = (ushort)bdsSettings.WiperStartDelay,
                iTareWarn = (ushort)bdsSettings.TestWeightTareWarning
            };
            Logger.InfoFormatted(CultureInfo.InvariantCulture,
                "Storing the following bds settings:{0}{1}", Environment.NewLine, setup);

            const ushort timeout = 1250;
            // Unlike the analog store, this sends the struct bytes with no leading control byte.
            return Execute(StoreSettingsCommand, setup.ToByteArray(), timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This function is used to send the weighing command to the BDS load cell and get back the data.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState TareLoadCell(int weighTime)
        {
            const int timeout = 1250;
            // The timeout is 1250 plus weighTime, because taring includes a weigh.
            return Execute(TareLoadCellCommand, timeout + weighTime, CanCommandType.Standard);
        }

        #endregion Implementation of IBDSCommands
    }
}
