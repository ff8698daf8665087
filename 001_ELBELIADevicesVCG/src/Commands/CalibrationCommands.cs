/*
 * Drives the device's calibration procedures over CAN. Each Send overload and chamber method
 * builds a packet in which byte 0 selects the Tpdo3 calibration channel and byte 1 the control
 * code, followed by optional big-endian arguments, and sends it as RPDO3 data. ProcessReply
 * accepts only H2|VCG|Response packets. It takes CalibrationState from reply byte 1, raising
 * CalibrationStateChanged when it changes, takes CalibrationStatus from byte 2, and then completes
 * or fails the pending command. ProcessSample sets the shared
 * H2StateInfo.ExternalHarvestCyclesExpected flag, and ProcessReply clears it on any state change
 * to a value other than 1. The SCiO self-test properties forward to the SelfTest command this
 * object owns.
 */
using static ELBELIA.Devices.VCG.VCG;
using ELBELIA.Devices.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CalibrationCommands : H2VCGCommand<IVCGDevice>
    {
        /// <summary>
        /// Chamber control codes, sent as byte 1 after the ChamberCalibration channel byte.
        /// </summary>
        public enum ChamberCalibrationControl
        {
            None = 0x00,
            Begin = 0x01,
            ProcessSample = 0x02,
            Finish = 0x04,
            Abort = 0xFF,
            DeleteSample = 0x06
        }

        /// <summary>
        /// Several calibration kinds reuse the same reply byte values, so many names alias. With
        /// implicit numbering, CalibrationgEmpty is 1, the same value as Busy, SmCalibrating and
        /// Scale, and PwCalibratingLeft is 3, the same as Aborted and SampleInputInProgress.
        /// Comparisons therefore match every alias, and ToString may print any one of them.
        /// </summary>
        public enum State
        {
            None,
            NotCalibrated = None,
            CalibrationgEmpty,
            EmptyCalibrationComplete,
            PwCalibratingLeft,
            PwLeftCalibrationComplete,
            PwCalibratingRight,
            PwCalibrationComplete,
            Busy = 0x01,
            AwaitingSample = 0x02,
            Aborted = 0x03,
            Finished = 0x04,
            Completed = Finished,
            TwCalibratingWithWeight = 0x03,
            TwCalibrationComplete = 0x04,
            SmCalibrating = 0x01,
            SmSaving = 0x02,
            SmFinished = 0x03,
            // Chamber calibration.
            Idle = 0x00,
            Scale = 0x01,
            TareValues = 0x02,
            SampleInputInProgress = 0x03,
            SampleInputComplete = 0x04,
            Complete = 0x05
        }

        /// <summary>
        /// Control codes for the slope-and-motion channel.
        /// </summary>
        public enum SlopeAndMotionCalibration
        {
            BeginCalibration = 0x01,
            EndCalibration = 0x02,
            AbortCalibration = 0xFF
        }

        /// <summary>
        /// Values 4–6 mean one thing for the weight channels and another for the rest.
        /// GetDisplayStatus chooses the name by channel, because ToString on an aliased value
        /// cannot tell them apart.
        /// </summary>
        public enum Status
        {
            Success = 0x00,
            CmdInvalid = 0x01,
            AbortRequested = 0x02,
            Aborted = AbortRequested,
            Timeout = 0x03,

            UnstableReading = 0x04,
            WeightTooSmall = 0x05,
            WeightChangeTooSmall = 0x06,

            InsufficientMoistureRange = 0x04,
            InvalidPoint = 0x05,
            NoSamples = 0x06,
            InvalidIndex = 0x07,
            TooManyPoints = 0x08
        }

        public enum WeightCalibrationControl
        {
            None = 0x00,
            BeginEmpty = 0x01,
            BeginFirstWeight = 0x02,
            BeginSecondWeight = 0x03,
            Done = 0x04,
            Abort = 0xFF
        }

        public enum TestWeightLoadCellCalibration
        {
            None = 0x00,
            BeginEmpty = 0x01,
            BeginWeight = 0x02,
            Done = 0x03,
            Abort = 0xFF
        }

        /// <summary>
        /// Raised with the new and old states before CalibrationState itself is updated.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<State>> CalibrationStateChanged;

        public CalibrationCommands(IVCGDevice parent) : base(H2VCGCommandKeys.Calibration, parent)
        {
            // SelfTest is created once per instance; the forwarding properties below read straight
            // through to it.
            SelfTest = new ScioSelfTestSdoCommands(parent);
        }

        /// <summary>The SCiO self-test's entries; the command registry registers it beside this command.</summary>
        public ScioSelfTestSdoCommands SelfTest { get; }

        /// <summary>
        /// Each forwards to the matching SelfTest entry, so the values change whenever SelfTest
        /// receives data or is reset.
        /// </summary>
        public CommandProperty<long?> SelfTestStage => SelfTest.Stage;
        public CommandProperty<long?> SelfTestStep1Result => SelfTest.Step1Result;
        public CommandProperty<long?> SelfTestStep1Expected => SelfTest.Step1Expected;
        public CommandProperty<ushort?> ExposureTime => SelfTest.ExposureTime;
        public CommandProperty<long?> SelfTestStep2Result => SelfTest.Step2Result;
        public CommandProperty<long?> SelfTestStep5 => SelfTest.Step5Result;
        public CommandProperty<long?> SelfTestBeginAlign => SelfTest.BeginAlign;
        public CommandProperty<long?> SelfTestEndAlign => SelfTest.EndAlign;
        public CommandProperty<long?> SelfTestValidate => SelfTest.Validate;
        public CommandProperty<int[]> SelfTestCalibrationWavelengths => SelfTest.CalibrationWavelengths;

        /// <summary>
        /// Reports the last packet sent as this command's data.
        /// </summary>
        protected internal override CanData SendData => LastSent;

        protected override CanCommandType Type { get; } = CanCommandType.ExpectReply;
        public override bool IsHandler => true;

        /// <summary>
        /// Set only by ProcessReply from reply bytes and cleared by ResetState.
        /// </summary>
        public State CalibrationState { get; private set; }
        public Status CalibrationStatus { get; private set; }
        public string CalibrationDisplayStatus { get; private set; }

        /// <summary>
        /// Handles replies on the five calibration channels; index is the channel, byte 1 the
        /// state, byte 2 the status.
        /// </summary>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Any other packet type is returned without being marked handled.
            if (args.Data.PacketType != (PacketType.H2 | PacketType.VCG | PacketType.Response))
            {
                return;
            }
            args.Handled = true;
            switch ((Tpdo3) args.Data.Index)
            {
                case Tpdo3.WeightCalibration:
                case Tpdo3.ChamberCalibration:
                case Tpdo3.TestWeightCalibration:
                case Tpdo3.SlopeAndMotionCalibration:
                case Tpdo3.ScioSelfTest:
                    // The raw byte is compared with the current state's numeric value, so a reply
                    // repeating the state raises no event.
                    if (args.Data.Data[1] != (uint)CalibrationState)
                    {
                        var newState = (State) args.Data.Data[1];

                        // Because 1 aliases Busy, Scale and SmCalibrating, any new state byte of 1
                        // keeps the external-cycles flag set. Every other new state clears it.
                        if (newState != State.CalibrationgEmpty)
                        {
                            // We could be cancelling before calibration begins, clear the flag so that
                            // uploading a file, even if disconnected will work
                            H2.VcgCommands.H2StateInfo.ExternalHarvestCyclesExpected = false;
                        }
                        RaiseCalibrationStateChanged(newState, CalibrationState);
                        CalibrationState = newState;
                    }
                    // The status is stored on every reply, even when the state is unchanged.
                    CalibrationStatus = (Status) args.Data.Data[2];

                    bool isWeightCalibration = (Tpdo3) args.Data.Index == Tpdo3.WeightCalibration ||
                                               (Tpdo3) args.Data.Index == Tpdo3.TestWeightCalibration;
                    CalibrationDisplayStatus = GetDisplayStatus(args.Data.Data[2], isWeightCalibration);

                    // AbortRequested (also named Aborted) counts as success. Any other non-zero
                    // status fails the command with retries disabled and skips completion.
                    if (CalibrationStatus != Status.Success && CalibrationStatus != Status.AbortRequested)
                    {
                        Logger.Warn($"Calibration command '{((Tpdo3)args.Data.Index).ToString()}' failed with error {CalibrationDisplayStatus}");
                        OverrideCanRetry = false;
                        FailCommand(new DeviceCommandException(
                            string.Format(Resources.CalibrationCommands_ProcessReply_Calibration_command___0___failed_with_error_, ((Tpdo3) args.Data.Index).ToString()) +
                            CalibrationDisplayStatus), false);
                        return;
                    }
                    break;
                default:
                    // The reply has already been marked handled above, but the command is neither
                    // completed nor failed here.
                    Logger.Error(string.Format("Unknown calibration PDO index {0}", args.Data.Index));
                    return;
            }

            CompleteCommand(false);
        }

        /// <summary>
        /// Status 4–6 names depend on the channel. For example, 5 gives "WeightTooSmall" for weight
        /// calibrations and "InvalidPoint" otherwise, while 7 and 8 give their own names either
        /// way.
        /// </summary>
        public string GetDisplayStatus(int value, bool isWeightCalibration)
        {
            Status status = (Status)value;
            if (isWeightCalibration)
            {
                switch (status)
                {
                    case Status.UnstableReading:
                        return nameof(Status.UnstableReading);
                    case Status.WeightTooSmall:
                        return nameof(Status.WeightTooSmall);
                    case Status.WeightChangeTooSmall:
                        return nameof(Status.WeightChangeTooSmall);
                    default:
                        return status.ToString();
                }
            }

            switch (status)
            {
                case Status.UnstableReading:
                    return "InsufficientMoistureRange";
                case Status.WeightTooSmall:
                    return "InvalidPoint";
                case Status.WeightChangeTooSmall:
                    return "NoSamples";
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// expectReply chooses between waiting for a reply and sending immediately; the bytes are
        /// wrapped as RPDO3 data for the receiver node.
        /// </summary>
        private IDeviceCommandResult Send(bool expectReply, IEnumerable<byte> data)
        {
            return Send(false, expectReply ? CanCommandType.ExpectReply : CanCommandType.Immediate, CanData.CreateRpdo3Data(data.ToArray(), ReceiverNodeId));
        }

        public IDeviceCommandResult Send(SlopeAndMotionCalibration command)
        {
            var bytes = new List<byte>()
            {
                (int) Tpdo3.SlopeAndMotionCalibration,
                (byte) command,
            };

            // EndCalibration is sent without waiting for a reply; Begin and Abort wait.
            return Send(!(command == SlopeAndMotionCalibration.EndCalibration), bytes);
        }

        public IDeviceCommandResult Send(TestWeightLoadCellCalibration command, float? calibrationWeight = null)
        {
            var bytes = new List<byte>()
            {
                (int) Tpdo3.TestWeightCalibration,
                (byte) command,
            };

            // A weight adds a 4-byte big-endian float, making a 6-byte packet; without one, the
            // packet is 2 bytes.
            if (calibrationWeight.HasValue)
            {
                bytes.AddRange(EndianAwareBitConverter.GetBytes(calibrationWeight.Value, Endianness.BigEndian));
            }

            // Done is sent without waiting for a reply; the other controls wait.
            return Send(!(command == TestWeightLoadCellCalibration.Done), bytes);
        }

        public IDeviceCommandResult Send(WeightCalibrationControl command, float? calibrationWeight = null)
        {
            var bytes = new List<byte>()
            {
                (int) Tpdo3.WeightCalibration,
                (byte) command,
            };

            if (calibrationWeight.HasValue)
            {
                bytes.AddRange(EndianAwareBitConverter.GetBytes(calibrationWeight.Value, Endianness.BigEndian));
            }

            // Same layout as the test-weight overload, on the WeightCalibration channel; only Done
            // skips the reply.
            return Send(!(command == WeightCalibrationControl.Done), bytes);
        }

        /// <summary>
        /// Sends a SCiO self-test command (ELBELIA.Devices.Commands.Scio.Calibration) with its
        /// argument; starting the self-test forgets the results of an earlier run.
        /// </summary>
        public IDeviceCommandResult Send(int selfTestCommand, int argument)
        {
            // Only the start command clears SelfTest's earlier results; every other self-test
            // command keeps them.
            if (selfTestCommand == ELBELIA.Devices.Commands.Scio.Calibration.StartSelfTest)
            {
                SelfTest.Reset();
            }

            var bytes = new List<byte>()
            {
                (int) Tpdo3.ScioSelfTest,
                (byte) selfTestCommand,
            };
            // The argument is always appended as 4 big-endian bytes, making a 6-byte packet.
            bytes.AddRange(EndianAwareBitConverter.GetBytes(argument, Endianness.BigEndian));

            return Send(true, bytes);
        }

        public IDeviceCommandResult BeginChamberCalibration(bool calibrateLegacyEM, bool calibrateM2, GrainModel m2GrainModel,
            int insertCount, bool recalibrateExisting)
        {
            Logger.Info(string.Format("Begin calibration. EM:{0} M2:{1} M2Model:{2} insert:{3}", calibrateLegacyEM, calibrateM2, m2GrainModel, insertCount));
            // The option byte packs bit 0 for legacy EM, bit 1 for M2 and bit 2 for recalibration;
            // EM plus recalibrate gives 0x05. insertCount is cast to one byte, so only its low 8
            // bits are sent; for example, 300 goes as 44.
            var bytes = new List<byte>()
            {
                (int) Tpdo3.ChamberCalibration,
                (byte)ChamberCalibrationControl.Begin,
                (byte)((calibrateLegacyEM ? 0x01 : 0x00) | (calibrateM2 ? 0x02 : 0x00) | (recalibrateExisting ? 0x04 : 0x00)),
                (byte)m2GrainModel,
                (byte)insertCount,
            };

            return Send(true, bytes);
        }

        public IDeviceCommandResult ProcessSample(short? knownMoisture, short? knownTestWeight)
        {
            (Device as H2GrainGage)?.ResetDataAggregation();
            // Bit 0 marks a known moisture and bit 1 a known test weight. Missing values are still
            // sent as 0, so the flags are what tell the device a value is absent.
            byte flags = 0;
            flags = flags.SetBit(0, knownMoisture != null);
            flags = flags.SetBit(1, knownTestWeight != null);
            var bytes = new List<byte>()
            {
                (int) Tpdo3.ChamberCalibration,
                (byte) ChamberCalibrationControl.ProcessSample,
                flags,
            };

            // Each value is 2 big-endian bytes, giving a 7-byte packet.
            bytes.AddRange(EndianAwareBitConverter.GetBytes(knownMoisture ?? 0, Endianness.BigEndian));
            bytes.AddRange(EndianAwareBitConverter.GetBytes(knownTestWeight ?? 0, Endianness.BigEndian));

            // Set before sending; ProcessReply clears it again once the state moves to any value
            // other than 1.
            H2.VcgCommands.H2StateInfo.ExternalHarvestCyclesExpected = true;
            return Send(true, bytes);
        }

        public IDeviceCommandResult FinishChamberCalibration()
        {
            var bytes = new List<byte>()
            {
                (int) Tpdo3.ChamberCalibration,
                (byte) ChamberCalibrationControl.Finish,
            };

            return Send(true, bytes);
        }

        public IDeviceCommandResult AbortChamberCalibration()
        {
            var bytes = new List<byte>()
            {
                (int) Tpdo3.ChamberCalibration,
                (byte) ChamberCalibrationControl.Abort,
            };
                    
            // FailSilently is set before the abort is sent, so the abort command fails without
            // notice.
            FailSilently = true;
            return Send(true, bytes);
        }

        public IDeviceCommandResult DeleteSample(byte deletionIndex)
        {
            var bytes = new List<byte>()
            {
                (int)Tpdo3.ChamberCalibration,
                (byte)ChamberCalibrationControl.DeleteSample,
                (byte)deletionIndex,
            };

            return Send(true, bytes);
        }

        private void RaiseCalibrationStateChanged(State newState, State oldState)
        {
            CalibrationStateChanged?.Invoke(this, new ValueChangedEventArgs<State>(newState, oldState));
        }

        /// <summary>
        /// Restores the defaults without raising CalibrationStateChanged and leaves
        /// CalibrationDisplayStatus unchanged.
        /// </summary>
        public void ResetState()
        {
            CalibrationState = State.None;
            CalibrationStatus = Status.Success;
        }
    }
}
