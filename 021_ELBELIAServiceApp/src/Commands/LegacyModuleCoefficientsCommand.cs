/*
 * Reads and writes twelve module calibration coefficients, four per axis. It uses the same
 * tilt-settings get and set messages as the chassis command, but with control bytes 2 and 3.
 * Retrieve sends a one-byte get request, and ProcessReply decodes the reply into _coefficients.
 * Store packs the values into a 49-byte frame, and ProcessReply checks the status of the
 * acknowledgement. In both cases ProcessReply completes the pending command.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.VCG;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public class LegacyModuleCoefficientsCommand : ServiceVCGCommand, IModuleCoefficientsCommand
    {
        private const byte RetrieveModuleCalibrationControl = 2;
        private const byte StoreModuleCalibrationControl = 3;

        private const byte StatusSuccess = 1;

        /// <summary>
        /// Filled only by ProcessReply from a get reply or by the Coefficients setter. Store does
        /// not write to it, so after a store it keeps the last retrieved or assigned values.
        /// </summary>
        private ModuleCoefficients _coefficients;

        public LegacyModuleCoefficientsCommand(ModuleInterface module)
            : base(13, module)
        {
            ReceiverNodeId = module.Address;
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        public ModuleCoefficients Coefficients
        {
            get { return _coefficients; }
            set { _coefficients = value; }
        }

        public IDeviceCommandResult Retrieve()
        {
            var data = new CanData(CanCommandId.TiltSettingsGet, ReceiverNodeId, new[] { RetrieveModuleCalibrationControl });
            return Send(false, CanCommandType.Normal, data, 250);
        }

        public IDeviceCommandResult Store(ModuleCoefficients coefficients)
        {
            // One control byte plus twelve 4-byte floats: 1 + 12 × 4 = 49 bytes.
            var bytes = new byte[49];
            bytes[0] = StoreModuleCalibrationControl;

            // This order sets the wire layout: x coefficients first, then y, then z. It matches
            // the offsets ProcessReply reads.
            var values = new[]
            {
                coefficients.Ax, coefficients.Bx, coefficients.Cx, coefficients.Dx,
                coefficients.Ay, coefficients.By, coefficients.Cy, coefficients.Dy,
                coefficients.Az, coefficients.Bz, coefficients.Cz, coefficients.Dz
            };

            for (var i = 0; i < values.Length; ++i)
            {
                // Each double is narrowed to a 4-byte little-endian float.
                var serialized = EndianAwareBitConverter.GetBytes((float)values[i], Endianness.Little);
                // Value i lands at offset 1 + 4i. Ax goes at 1, Ay (i = 4) at 17, and Dz (i = 11)
                // at 45, filling bytes 45–48.
                System.Array.Copy(serialized, 0, bytes, (1 + (4 * i)), 4);
            }

            var data = new CanData(CanCommandId.TiltSettingsSet, ReceiverNodeId, bytes);
            return Send(false, CanCommandType.Normal, data, 250);
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Replies shorter than two bytes are dropped and leave the command pending.
            if (!IsPending || args.Data.Data.Length < 2) return;

            // The command id is compared on its low seven bits. A get reply must be exactly 81
            // bytes, and only bytes 1–48 of it are decoded.
            if ((args.Data.CommandId & 0x7F) == CanCommandId.TiltSettingsGet &&
                args.Data.Data.Length == 81)
            {
                _coefficients.Ax = EndianAwareBitConverter.ToSingle(args.Data.Data, 1, Endianness.Little);
                _coefficients.Bx = EndianAwareBitConverter.ToSingle(args.Data.Data, 5, Endianness.Little);
                _coefficients.Cx = EndianAwareBitConverter.ToSingle(args.Data.Data, 9, Endianness.Little);
                _coefficients.Dx = EndianAwareBitConverter.ToSingle(args.Data.Data, 13, Endianness.Little);
                _coefficients.Ay = EndianAwareBitConverter.ToSingle(args.Data.Data, 17, Endianness.Little);
                _coefficients.By = EndianAwareBitConverter.ToSingle(args.Data.Data, 21, Endianness.Little);
                _coefficients.Cy = EndianAwareBitConverter.ToSingle(args.Data.Data, 25, Endianness.Little);
                _coefficients.Dy = EndianAwareBitConverter.ToSingle(args.Data.Data, 29, Endianness.Little);
                _coefficients.Az = EndianAwareBitConverter.ToSingle(args.Data.Data, 33, Endianness.Little);
                _coefficients.Bz = EndianAwareBitConverter.ToSingle(args.Data.Data, 37, Endianness.Little);
                _coefficients.Cz = EndianAwareBitConverter.ToSingle(args.Data.Data, 41, Endianness.Little);
                _coefficients.Dz = EndianAwareBitConverter.ToSingle(args.Data.Data, 45, Endianness.Little);

                args.Handled = true;
                CompleteCommand(false);
            }
            else if ((args.Data.CommandId & 0x7F) == CanCommandId.TiltSettingsSet &&
                args.Data.Data.Length >= 2)
            {
                // Check for our control byte.
                if (args.Data.Data[1] == StoreModuleCalibrationControl)
                {
                    // Byte 0 of the set acknowledgement is the status. Byte 1 must echo control
                    // byte 3, or the reply is left unhandled.
                    var status = args.Data.Data[0];
                    if (status != StatusSuccess)
                    {
                        FailCommand(new System.Exception($"Store module coefficients returned error {status}."), false);
                    }

                    // The reply is consumed and CompleteCommand runs whatever the status; on
                    // failure, FailCommand has already run.
                    args.Handled = true;
                    CompleteCommand(false);
                }
            }
        }
    }
}
