using System;
using System.Globalization;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Command set for the analog module (weighing, moisture, level detects). Every call goes out
    /// to the module address given to the constructor; control-type requests all share
    /// SettingsCommand and are told apart by their first control byte.
    /// </summary>
    public class CANAnalogCommands : CanCommunicationCommands, IAnalogCommands
    {
        public CANAnalogCommands(byte canAddress, Devices.HM800.CAN.IO.ICanCommunication can, IDeviceLogger logger)
            : base(canAddress, can, logger)
        {
            // Replies to SettingsCommand from address 48 are keyed by their first data byte in
            // both directions, so each calibration control value maps to its own reply.
            this.AddControlTranslator(new CanCommandKey(HM800ModuleAddresses.Analog, SettingsCommand), new DelegateControlTranslator(data => data[0], data => data[0]));
        }

        #region Constants

        /// <summary>
        /// Control values are per command, so the same number means different things under
        /// different commands: 1 begins a weight calibration under SettingsCommand but fetches
        /// weight under WeighCommand.
        /// </summary>
        private const byte AbortCalibrationControl = 8;
        private const byte BeginFirstSideCalibrationControl = 2;
        private const byte BeginSmCalibrationControl = 6;
        private const byte BeginSecondSideCalibrationControl = 3;
        private const byte BeginThirdSideCalibrationControl = 5;
        private const byte BeginWeightCalibrationControl = 1;
        /// <summary>
        /// Both tare checks use control 2, but they go out under different commands (DataCommand
        /// and WeighCommand), so the pair never collides.
        /// </summary>
        private const byte CheckMoistureTareControl = 2;
        private const byte CheckWeightTareControl = 2;
        private const byte FinishSmCalibrationControl = 7;
        private const byte FinishWeightCalibrationControl = 4;
        private const byte GetMoistureControl = 1;
        private const byte GetWeightControl = 1;
        private const byte RestoreDefaultAnalogSettingsControl = 1;
        private const byte RestoreDefaultMoitureCurveControl = 2;
        private const byte RetrieveSettingsControl = 1;
        private const byte StoreWeightSettingsControl = 1;

        private const byte RestoreDefaultsCommand = 113;
        private const byte SettingsCommand = 115;
        private const byte TareCommand = 117;
        private const byte RetrieveMoistureCurveCommand = 118;
        private const byte StoreMoistureCurveCommand = 119;
        private const byte RetrieveSettingsCommand = 120;
        private const byte StoreSettingsCommand = 121;
        private const byte WeighCommand = 122;
        private const byte DataCommand = 123;
        private const byte LevelDetectThresholdCommand = 124;
        private const byte RetrieveLevelDetectsCommand = 125;

        #endregion Constants

        #region Implementation of IAnalogCommands

        #region Calibration Commands

        /// <summary>
        /// Aborts an active analog calibration.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState AbortCalibration()
        {
            var controls = new[] { AbortCalibrationControl };
            // A timeout of -1 is passed for every SettingsCommand control request, unlike the
            // fixed 1250 used by the standard requests.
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
        /// Begins the calibration for the first (lowest) weight of the analog system.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState BeginFirstWeightCalibration()
        {
            var controls = new[] { BeginFirstSideCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Begins the calibration for the second (heavy side) weight of the analog system.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState BeginSecondWeightCalibration()
        {
            var controls = new[] { BeginSecondSideCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Begins the calibration for the third (heaviest) weight of the analog system.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState BeginThirdWeightCalibration()
        {
            var controls = new[] { BeginThirdSideCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// This command performs the weight calibration. This command will calibrate both sides as part of one transaction.
        /// </summary>
        /// <returns>
        /// </returns>
        public CommandExecutionState BeginWeightCalibration()
        {
            var controls = new[] { BeginWeightCalibrationControl };
            return Execute(SettingsCommand, controls, -1, CanCommandType.Control);
        }

        /// <summary>
        /// Cancels any active Level Detect thresholds.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState CancelLevelDetect()
        {
            // Sending all thresholds as zero with the Disabled trigger leaves all six control
            // bytes zero, which is the cancel request.
            return SetLevelDetectThreshold(0, 0, 0, TripTrigger.Disabled);
        }

        public CommandExecutionState CheckMoistureTare()
        {
            var controls = new[] { CheckMoistureTareControl };
            const ushort timeout = 1250;
            return Execute(DataCommand, controls, timeout, CanCommandType.Standard);
        }
        /// <summary>
        /// This command is used to show the user a list of the tare results after taring all the weigh cups and the moisture cup.
        /// </summary>
        /// <returns>
        /// The tare results
        /// </returns>
        public CommandExecutionState CheckWeightTare(int weighTime)
        {
            var controls = new[] { CheckWeightTareControl };
            // The module weighs for weighTime before it replies, so the wait is the weigh time
            // plus 1250; for example, a weighTime of 2000 gives a timeout of 3250.
            int timeout = weighTime + 1250;
            return Execute(WeighCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Finishes an analog slope and motion calibration.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState FinishSlopeAndMotionCalibration()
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

        public CommandExecutionState ResetMoistureCurve(GrainGageSystem grainGageSystem)
        {
            // Only the control byte is sent, so the grainGageSystem argument has no effect on the
            // request, unlike ResetSettings.
            var controls = new[] { RestoreDefaultMoitureCurveControl };
            const ushort timeout = 1250;
            return Execute(RestoreDefaultsCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Restores the default analog settings. This command will only reset one set of the analog settings (PC-Grain or Basic Moisture).
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState ResetSettings(GrainGageSystem grainGageSystem)
        {
            // The second byte picks which settings set is restored (the enum value cast to a
            // byte); only that one set is reset.
            var controls = new[] { RestoreDefaultAnalogSettingsControl, (byte)grainGageSystem };
            const ushort timeout = 1250;
            return Execute(RestoreDefaultsCommand, controls, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState RetrieveLevelReadings()
        {
            const ushort timeout = 1250;
            return Execute(RetrieveLevelDetectsCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState RetrieveMoistureCurve(int part)
        {
            // The part number is cast to a byte, so values outside 0 to 255 wrap.
            var controls = new[] { (byte)part };
            const ushort timeout = 1250;
            return Execute(RetrieveMoistureCurveCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Requests the latest moisture data from the analog module.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState RetrieveMoistureData()
        {
            var controls = new[] { GetMoistureControl };
            const ushort timeout = 1250;
            return Execute(DataCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Retrieves the analog settings. This command will retrieve all available analog data.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState RetrieveSettings()
        {
            var controls = new[] { RetrieveSettingsControl };
            const ushort timeout = 1250;
            return Execute(RetrieveSettingsCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This function is used to send the weighing command to the analog weigh cups and get back the data.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState RetrieveWeightData(int weighTime)
        {
            var controls = new[] { GetWeightControl };
            int timeout = weighTime + 1250;
            return Execute(WeighCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to determine the level of standing grain in the GTA.
        /// This command is useful when trip triggers are disabled and there is depth in the GTA(meaning the GTA was not emptied with the last clearing cycle.
        /// This command will take a level reading from the analog module, this is useful in the GTA due to the grievious modifications which must be made on a 
        /// system level in order to read level detects using the legacy commands.This command will support an unlimited
        /// number of level detects.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState SetLevelDetectThreshold(int thresholdA, int thresholdB, int thresholdC,
            TripTrigger tripTrigger)
        {
            // Each threshold is cast to ushort before being split, so negative values or values
            // over 65535 wrap; the high byte is sent first.
            var threshAMSBLSB = EndianAwareBitConverter.GetBytes((ushort)thresholdA, Endianness.Big);
            var threshBMSBLSB = EndianAwareBitConverter.GetBytes((ushort)thresholdB, Endianness.Big);
            var threshCMSBLSB = EndianAwareBitConverter.GetBytes((ushort)thresholdC, Endianness.Big);

            var controls = new byte[6];
            // new byte[] is already zeroed, so this loop adds nothing but does no harm.
            for (var idx = 0; idx < 6; idx++)
            {
                controls[idx] = 0;
            }
            
            // Each pair of bytes is filled only when its trigger flag is set; any side left out
            // keeps its two bytes at zero. For example, Left|Right2 fills bytes 0-1 and 4-5 and
            // leaves bytes 2-3 as zero.
            if (tripTrigger != TripTrigger.Disabled)
            {
                if (tripTrigger.HasFlag(TripTrigger.Left))
                {
                    threshAMSBLSB.CopyTo(controls, 0);
                }

                if (tripTrigger.HasFlag(TripTrigger.Right))
                {
                    threshBMSBLSB.CopyTo(controls, 2);
                }

                if (tripTrigger.HasFlag(TripTrigger.Right2))
                {
                    threshCMSBLSB.CopyTo(controls, 4);
                }
            }

            return Execute(LevelDetectThresholdCommand, controls, -1, CanCommandType.Extended);
        }

        /// <summary>
        /// This command is used to determine the level of standing grain in the GTA or Holding Bucket.
        /// This command is useful when trip triggers are disabled and there is depth in the GTA(meaning the GTA was not emptied with the last clearing cycle.
        /// This command will take a level reading from the analog module, this is useful in the GTA due to the grievious modifications which must be made on a system level in order to read level detects using the legacy commands.
        /// This command will support an unlimited number of level detects.
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public CommandExecutionState SetLevelDetectThreshold(int thresholdA, int thresholdB, TripTrigger tripTrigger)
        {
            var threshAMSBLSB = EndianAwareBitConverter.GetBytes((ushort)thresholdA, Endianness.Big);
            var threshBMSBLSB = EndianAwareBitConverter.GetBytes((ushort)thresholdB, Endianness.Big);

            // Older 5-byte layout: two big-endian thresholds followed by one alarm byte.
            var controls = new byte[5];
            threshAMSBLSB.CopyTo(controls, 0);
            threshBMSBLSB.CopyTo(controls, 2);

            byte alarm;
            switch (tripTrigger)
            {
                // LeftOrRight is checked by exact value, so any other combined flags fall to the
                // default and send alarm 0.
                case TripTrigger.LeftOrRight:
                    alarm = 3;
                    break;
                case TripTrigger.Left:
                    alarm = 1;
                    break;
                case TripTrigger.Right:
                    alarm = 2;
                    break;
                default:
                    alarm = 0;
                    break;
            }
            controls[4] = alarm;

            return Execute(LevelDetectThresholdCommand, controls, -1, CanCommandType.Extended);
        }
        /// <summary>
        /// This command is used to write a moisture curve to non-volatile memory on the analog module. This command will store up to
        /// 22 moisture points. This command will only set the moisture curve which was chosen, meaning if the system is running the Basic Moisture
        /// Analog Kernel, this command will affect only the moisture curve used for the Basic moisture system.
        /// 
        /// This command will take a moisture curve object, and store it on the analog module. Due to command translation issues, the extra data for the analog tare
        /// EM Frequency, voltage, and moisture must be passed into the command as well.
        /// </summary>
        /// <param name="moistureCurve"></param>
        /// <param name="emTareFrequency"></param>
        /// <param name="emTareVoltage"></param>
        /// <param name="moistureTare">The moisture tare for the analog system.</param>
        /// <returns></returns>
        public CommandExecutionState StoreMoistureCurve(MoistureCurve moistureCurve, double emTareFrequency, double emTareVoltage, double moistureTare, int part)
        {
            //the UI shows the coefficients in lb/bu
            //but the module expects kg/hl, so convert these.

            var valueToWriteEmvCoef = UnitConverter.ConvertValue(moistureCurve.EMVCoefficient, Unit.PoundsPerBushel,
                Unit.KilogramsPerHectoliter);

            // All three coefficients are converted from lb/bu (as the UI shows them) to kg/hl (as
            // the module expects them) before the casts to float.
            var valueToWriteEmfCoef = UnitConverter.ConvertValue(moistureCurve.EMFCoefficient, Unit.PoundsPerBushel,
                Unit.KilogramsPerHectoliter);

            var valuetToWriteEmzCoef = UnitConverter.ConvertValue(moistureCurve.EMZCoefficient, Unit.PoundsPerBushel,
                Unit.KilogramsPerHectoliter);

            // The curve is sent in a fixed layout: the tare frequency is scaled by 10000 and
            // truncated, so 1.75623 is sent as 17562. Values scaled beyond the short range will
            // overflow.
            var tempMoisturePointsContainer = new MOISTURE_CURVE
            {
                fCalTemp = (float)moistureCurve.CalibrationTemperature,
                iEmTareFreq = (short)(emTareFrequency * 10000),    //Need to write a number like 1.75623 to the instrument and it wants 17562
                iEmTareVolts = (short)emTareVoltage,
                fEmfCoef = (float)valueToWriteEmfCoef,
                fEmvCoef = (float)valueToWriteEmvCoef,
                fEmzCoef = (float)valuetToWriteEmzCoef, 
                iMoistureTare = (short)moistureTare,
                szName = moistureCurve.Name,
                fTempCoeff = (float)moistureCurve.TemperatureCoefficient,
                MoisturePt = new MOISTURE_PT[22]
            };


            // There are always 22 points. Points the curve does not have are filled with -1 for
            // both moisture and voltage. Moisture is scaled by 100 and voltage by 1000, so 12.5 is
            // sent as 1250 and 0.8 as 800.
            for (int i = 0; i < 22; i++)
            {
                short moisture, voltage;
                if (i < moistureCurve.MoisturePoints.Count)
                {
                    var curve = moistureCurve.MoisturePoints[i];

                    // Convert.ToInt16 rounds the value and throws OverflowException when it is
                    // beyond the short range, whereas the header fields above are truncated by
                    // casts.
                    moisture = Convert.ToInt16(curve.Moisture * 100);
                    voltage = Convert.ToInt16(curve.Voltage * 1000);
                }
                else
                {
                    moisture = -1;
                    voltage = -1;
                }
                var point = new MOISTURE_PT
                {
                    moisture = moisture,
                    voltage = voltage
                };
                tempMoisturePointsContainer.MoisturePt[i] = point;
            }

            byte[] allMoistureCurveData = tempMoisturePointsContainer.ToByteArray();
            var controls = new byte[45];

            // The serialized curve goes out in three 44-byte parts at offsets 0, 44 and 88. The
            // part number is placed at byte 0, followed by 44 data bytes, for 45 bytes in total.
            // Storing a whole curve needs three calls, one for each part.
            switch (part)
            {
                case 1:
                    allMoistureCurveData.SubArray(0, 44).CopyTo(controls, 1);
                    break;
                case 2:
                    allMoistureCurveData.SubArray(44, 44).CopyTo(controls, 1);
                    break;
                case 3:
                    allMoistureCurveData.SubArray(88, 44).CopyTo(controls, 1);
                    break;
                default:
                    // Any part other than 1, 2 or 3 throws before anything is sent.
                    throw new ArgumentException(
                        ELBELIA.Devices.HM800.Properties.Resources.CANAnalogCommands_StoreMoistureCurve_Only_the_values_1__2__or_3_are_valid_for_the_moisture_curve_part_);
            }

            controls[0] = (byte) part;

            const ushort timeout = 1250;
            return Execute(StoreMoistureCurveCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to write analog settings to non-volatile memory on the analog module. This means that the changes
        /// to the analog settings will persist through reboots etc.
        /// </summary>
        /// <param name="analogSettings"></param>
        /// <returns></returns>
        public CommandExecutionState StoreSettings(AnalogSettings analogSettings)
        {
            // The settings are logged before the store, so the logged values are exactly the ones
            // the request serializes.
            var setUP = GetSettingsStruct(analogSettings);
            Logger.InfoFormatted(CultureInfo.InvariantCulture,
                "Storing the following analog settings:{0}{1}", Environment.NewLine, setUP);

            //Add the command because we need it
            var controls = new System.Collections.Generic.List<byte> {0x01};
            //Add the rest of the values
            controls.AddRange(setUP.ToByteArray());
            // command should fail if write of nv has failed or crc / currentSums don't match.
            const ushort timeout = 1250;
            // Byte 0x01 is placed ahead of the settings struct bytes as its control byte.
            return Execute(StoreSettingsCommand, controls.ToArray(), timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Maps the settings to the module's struct. The QTare scale is 10000, the moisture tare
        /// warning is divided by 0.01 (so 0.5 becomes 50), and the integer casts truncate and can
        /// wrap.
        /// </summary>
        internal static ANALOG_SETTINGS GetSettingsStruct(AnalogSettings analogSettings)
        {
            var setUP = new ANALOG_SETTINGS
            {
                GG_Type = (byte)analogSettings.GrainGageSystem,
                NumLoadCells = (byte)analogSettings.LoadCellCount,
                LeftLDTare = (short)analogSettings.LeftLevelTare,
                RightLDTare = (short)analogSettings.RightLevelTare,
                WeightTare = (float)analogSettings.WeightTare,
                QTare = (short)(analogSettings.QTare * 10000),
                WeighTime = (short)analogSettings.WeighTime,
                LC1_Coeff = (float)analogSettings.LoadCell1Coefficient,
                LC2_Coeff = (float)analogSettings.LoadCell2Coefficient,
                LC3_Coeff = (float)analogSettings.LoadCell3Coefficient,
                CalWeight = (ushort)analogSettings.CalibrationWeight,
                SM_Offset = (short)analogSettings.SlopeAndMotionOffset,
                SM_Coeff = (float)analogSettings.SlopeAndMotion1GValue,
                WeightTareWarn = (short)analogSettings.WeightTareWarning,
                MoistTareWarn = (short)(analogSettings.MoistureTareWarning/0.01),
                TW_Volume = (ushort)analogSettings.TestWeightVolume,
                Right2LvlTare = (short)analogSettings.Right2LevelTare
            };
            // SystemControl bits: 0x2 is set for Accuracy optimization and 0x1 when slope and
            // motion compensation is on; both can be set at once, giving 0x3.
            byte systemControl = 0;

            if (analogSettings.Optimization == AnalogOptimization.Accuracy)
            {
                systemControl |= 0x2;
            }

            if (analogSettings.SlopeAndMotionCompensationEnabled)
            {
                systemControl |= 0x1;
            }

            setUP.SystemControl = systemControl;
            return setUP;
        }

        public CommandExecutionState Tare(int weighTime, TareOption tareOption)
        {
            //The 2 option means weigh
            //The 3 option means moisture
            //The 4 options means level detects
            byte tare;
            switch (tareOption)
            {
                case TareOption.Weight:
                    tare = 2;
                    break;
                case TareOption.Moisture:
                    tare = 3;
                    break;
                case TareOption.All:
                    tare = 1;
                    break;
                case TareOption.LevelDetects:
                    tare = 4;
                    break;
                default:
                    // An unknown option is treated as All (1), so the default tares everything.
                    tare = 1;
                    break;
            }
            
            int timeout = 1250;
            // Taring all or weight includes a weigh cycle, so the wait becomes weighTime plus
            // 10000 ms; moisture and level-detect taring keep 1250.
            if ((tare == 1) || (tare == 2))
            {
                timeout = weighTime + 10000;
            }
            return Execute(TareCommand, new[] { tare }, timeout, CanCommandType.Standard);
        }
        #endregion Calibration Commands

        #endregion Implementation of IAnalogCommands
    }
}
