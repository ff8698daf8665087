/*
 * Reads and writes eight chassis calibration coefficients on the module over CAN. It uses the
 * tilt-settings get and set messages, with a control byte selecting the chassis block (4 and 5)
 * instead of the module block (2 and 3) that LegacyModuleCoefficientsCommand uses. Retrieve sends
 * a one-byte get request, and ProcessReply decodes the matching 33-byte reply into _coefficients.
 * Store fills _coefficients, packs the values into a 33-byte frame and sends it; ProcessReply then
 * checks the status byte of the acknowledgement and completes the pending command.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.VCG;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public class LegacyChassisCoefficientsCommand : ServiceVCGCommand, IChassisCoefficientsCommand
    {
        private const byte RetrieveChassisCalibrationControl = 4;
        private const byte StoreChassisCalibrationControl = 5;

        private const byte StatusSuccess = 1;

        /// <summary>
        /// Shared by Store, which replaces it before sending, and ProcessReply, which fills it
        /// field by field from a get reply.
        /// </summary>
        private ChassisCoefficients _coefficients;

        public LegacyChassisCoefficientsCommand(ModuleInterface module)
            : base(12, module)
        {
            ReceiverNodeId = module.Address;
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        public ChassisCoefficients Coefficients
        {
            get { return _coefficients; }
            set { _coefficients = value; }
        }

        public IDeviceCommandResult Retrieve()
        {
            var data = new CanData(CanCommandId.TiltSettingsGet, ReceiverNodeId, new[] { RetrieveChassisCalibrationControl });
            return Send(false, CanCommandType.Normal, data, 250);
        }

        public IDeviceCommandResult Store(ChassisCoefficients coefficients)
        {
            // Recorded before sending, so Coefficients shows the requested values even if the
            // device later rejects them.
            _coefficients = coefficients;

            // One control byte plus eight 4-byte floats: 1 + 8 × 4 = 33 bytes.
            var bytes = new byte[33];
            bytes[0] = StoreChassisCalibrationControl;

            // Offsets step by four from 1, so Ap fills bytes 1–4, Bp fills bytes 5–8 and Dt fills
            // bytes 29–32. ProcessReply reads back the same layout.
            SerializeCoefficient(bytes, 1, coefficients.Ap);
            SerializeCoefficient(bytes, 5, coefficients.Bp);
            SerializeCoefficient(bytes, 9, coefficients.Cp);
            SerializeCoefficient(bytes, 13, coefficients.Dp);

            SerializeCoefficient(bytes, 17, coefficients.At);
            SerializeCoefficient(bytes, 21, coefficients.Bt);
            SerializeCoefficient(bytes, 25, coefficients.Ct);
            SerializeCoefficient(bytes, 29, coefficients.Dt);

            var data = new CanData(CanCommandId.TiltSettingsSet, ReceiverNodeId, bytes);
            return Send(false, CanCommandType.Normal, data, 250);
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Replies under two bytes are ignored and leave the command pending.
            if (!IsPending || args.Data.Data.Length < 2) return;

            // Masking with 0x7F compares only the low seven bits of the command id, so 0x85 and
            // 0x05 both match 0x05. A get reply must be exactly 33 bytes, and its byte 0 is not
            // read.
            if ((args.Data.CommandId & 0x7F) == CanCommandId.TiltSettingsGet && 
                args.Data.Data.Length == 33)
            {
                _coefficients.Ap = EndianAwareBitConverter.ToSingle(args.Data.Data, 1, Endianness.Little);
                _coefficients.Bp = EndianAwareBitConverter.ToSingle(args.Data.Data, 5, Endianness.Little);
                _coefficients.Cp = EndianAwareBitConverter.ToSingle(args.Data.Data, 9, Endianness.Little);
                _coefficients.Dp = EndianAwareBitConverter.ToSingle(args.Data.Data, 13, Endianness.Little);
                _coefficients.At = EndianAwareBitConverter.ToSingle(args.Data.Data, 17, Endianness.Little);
                _coefficients.Bt = EndianAwareBitConverter.ToSingle(args.Data.Data, 21, Endianness.Little);
                _coefficients.Ct = EndianAwareBitConverter.ToSingle(args.Data.Data, 25, Endianness.Little);
                _coefficients.Dt = EndianAwareBitConverter.ToSingle(args.Data.Data, 29, Endianness.Little);

                args.Handled = true;
                CompleteCommand(false);
            }
            else if ((args.Data.CommandId & 0x7F) == CanCommandId.TiltSettingsSet &&
                args.Data.Data.Length >= 2)
            {
                // Check for our control byte.
                if (args.Data.Data[1] == StoreChassisCalibrationControl)
                {
                    // In the set acknowledgement, byte 0 is the status and byte 1 echoes the
                    // control byte.
                    var status = args.Data.Data[0];
                    if (status != StatusSuccess)
                    {
                        FailCommand(new System.Exception($"Store chassis coefficients returned error {status}."), false);
                    }

                    // The reply is consumed and CompleteCommand runs whatever the status; on
                    // failure, FailCommand has already been called.
                    args.Handled = true;
                    CompleteCommand(false);
                }
            }
        }

        private static void SerializeCoefficient(byte[] data, int index, double value)
        {
            // The double is narrowed to a 4-byte little-endian float, so any precision beyond a
            // float is lost on the wire.
            var serialized = EndianAwareBitConverter.GetBytes((float)value, Endianness.Little);
            System.Array.Copy(serialized, 0, data, index, 4);
        }
    }
}
