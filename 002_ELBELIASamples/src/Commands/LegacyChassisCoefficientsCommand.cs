/*
 * Reads and writes the eight chassis coefficients with the older single-frame command protocol
 * instead of SDO. Retrieve sends command 0x78 with control byte 0x04, and ProcessReply decodes a
 * 33-byte 0x78 reply into _coefficients. Store packs all eight values into one 33-byte 0x79 frame.
 * The 0x79 reply carries a status byte and an echo of control 0x05. Both methods return the result
 * of Send directly, so there is no background task and no separate commit step.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Samples.Commands
{
    public class LegacyChassisCoefficientsCommand : ServiceVCGCommand, IChassisCoefficientsCommand
    {
        private const byte RetrieveChassisCalibrationControl = 0x04;
        private const byte StoreChassisCalibrationControl = 0x05;
        private const byte StatusSuccess = 1;
        private ChassisCoefficients _coefficients;

        public LegacyChassisCoefficientsCommand(ModuleInterface module)
            : base(11, module)
        {
            ReceiverNodeId = module.Address;
        }

        public ChassisCoefficients Coefficients
        {
            get { return _coefficients; }
            set { _coefficients = value; }
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Replies shorter than 2 bytes are never used, since the store reply needs both the
            // status byte and the echoed control byte.
            if (!IsPending || args.Data.Data.Length < 2)
            {
                return;
            }

            // An exact length of 33 (one leading byte plus eight 4-byte floats) tells this reply
            // apart from other 0x78 replies. The 45-byte analog settings reply and the 81-byte
            // module coefficient reply use the same id.
            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 0x78 && args.Data.Data.Length == 33)
            {
                // Byte 0 is skipped. The values sit at offsets 1, 5, ... 29, in the same order
                // that Store writes them.
                _coefficients.Ap = EndianAwareBitConverter.ToSingle(args.Data.Data, 1, Endianness.Little);
                _coefficients.Bp = EndianAwareBitConverter.ToSingle(args.Data.Data, 5, Endianness.Little);
                _coefficients.Cp = EndianAwareBitConverter.ToSingle(args.Data.Data, 9, Endianness.Little);
                _coefficients.Dp = EndianAwareBitConverter.ToSingle(args.Data.Data, 13, Endianness.Little);
                _coefficients.At = EndianAwareBitConverter.ToSingle(args.Data.Data, 17, Endianness.Little);
                _coefficients.Bt = EndianAwareBitConverter.ToSingle(args.Data.Data, 21, Endianness.Little);
                _coefficients.Ct = EndianAwareBitConverter.ToSingle(args.Data.Data, 25, Endianness.Little);
                _coefficients.Dt = EndianAwareBitConverter.ToSingle(args.Data.Data, 29, Endianness.Little);

                args.Handled = true;
                CompleteCommand();

                return;
            }

            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 0x79 && args.Data.Data.Length >= 2 && args.Data.Data[1] == StoreChassisCalibrationControl)
            {
                byte status = args.Data.Data[0];
                if (status != StatusSuccess)
                {
                    // A bad status fails the command, but the reply is still marked handled and
                    // CompleteCommand still runs afterwards.
                    FailCommand(new Exception($"Store chassis coefficients returned error {status}."));
                }

                args.Handled = true;
                CompleteCommand();
            }
        }

        public IDeviceCommandResult Retrieve()
        {
            var data = new CanData(0x78, ReceiverNodeId, new[]
            {
                RetrieveChassisCalibrationControl
            });

            return Send(false, CanCommandType.Normal, data, 250);
        }

        public IDeviceCommandResult Store(ChassisCoefficients coefficients)
        {
            // The cached value changes before the store is confirmed by a reply.
            _coefficients = coefficients;

            // Layout: byte 0 is the control code, then Ap at offset 1 through Dt at offset 29, 4
            // bytes each, filling 33 bytes.
            var param = new byte[33];
            param[0] = StoreChassisCalibrationControl;
            SerializeCoefficient(param, 1, coefficients.Ap);
            SerializeCoefficient(param, 5, coefficients.Bp);
            SerializeCoefficient(param, 9, coefficients.Cp);
            SerializeCoefficient(param, 13, coefficients.Dp);
            SerializeCoefficient(param, 17, coefficients.At);
            SerializeCoefficient(param, 21, coefficients.Bt);
            SerializeCoefficient(param, 25, coefficients.Ct);
            SerializeCoefficient(param, 29, coefficients.Dt);

            var data = new CanData(0x79, ReceiverNodeId, param);

            return Send(false, CanCommandType.Normal, data, 250);
        }

        private static void SerializeCoefficient(byte[] data, int index, double value)
        {
            // Each double is narrowed to a single-precision float before encoding, so any
            // precision beyond float is lost. For example, 0.1 is sent as the float nearest to
            // 0.1.
            Array.Copy(EndianAwareBitConverter.GetBytes((float)value, Endianness.Little), 0, data, index, sizeof(float));
        }
    }
}
