/*
 * Reads and writes the twelve module coefficients (A to D for each of x, y and z) with the older
 * single-frame command protocol. Retrieve sends 0x78 with control 0x02, and ProcessReply decodes
 * an 81-byte 0x78 reply into _coefficients. Store packs the twelve values into a 49-byte 0x79
 * frame with control 0x03. The 0x79 reply carries a status byte and the echoed control. Unlike the
 * chassis version, Store does not touch _coefficients, so Coefficients changes only when a
 * retrieve reply arrives.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using JS.Common;

namespace ELBELIA.Samples.Commands
{
    public class LegacyModuleCoefficientsCommand : ServiceVCGCommand, IModuleCoefficientsCommand
    {
        private const byte RetrieveModuleCalibrationControl = 0x02;
        private const byte StoreModuleCalibrationControl = 0x03;
        private const byte StatusSuccess = 1;
        private ModuleCoefficients _coefficients;

        public LegacyModuleCoefficientsCommand(ModuleInterface module)
            : base(12, module)
        {
            ReceiverNodeId = module.Address;
        }

        /// <summary>
        /// Gets or sets the coefficients.
        /// </summary>
        /// <value>
        /// The coefficients.
        /// </value>
        public ModuleCoefficients Coefficients
        {
            get { return _coefficients; }
            set { _coefficients = value; }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        protected internal override CanData SendData { get; }

        /// <summary>
        /// Retrieves the CAN command type.
        /// </summary>
        /// <value>
        /// The type of the CAN command.
        /// </value>
        protected override CanCommandType Type => CanCommandType.Normal;

        /// <summary>
        /// Gets a value indicating whether this instance is a handler.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is handler; otherwise, <c>false</c>.
        /// </value>
        public override bool IsHandler => true;

        /// <summary>
        /// Processes the reply.
        /// </summary>
        /// <param name="args">The <see cref="CanDataReceivedEventArgs"/> instance containing the event data.</param>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Short replies are dropped before any length-specific check, since the store reply
            // needs both the status byte and the echoed control byte.
            if (!IsPending || args.Data.Data.Length < 2)
            {
                return;
            }

            // The reply must be exactly 81 bytes, but only bytes 1 to 48 are read: twelve floats
            // at offset 1 + 4 × i, with Dz at 45. Byte 0 and the bytes after 48 are not used.
            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 0x78 && args.Data.Data.Length == 81)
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
                CompleteCommand();

                return;
            }

            // Matching the echoed control 0x03 in byte 1 keeps other 0x79 replies from completing
            // this command.
            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 0x79 && args.Data.Data.Length >= 2 && args.Data.Data[1] == StoreModuleCalibrationControl)
            {
                byte status = args.Data.Data[0];
                if (status != StatusSuccess)
                {
                    // A bad status fails the command, but the reply is still marked handled and
                    // CompleteCommand still runs afterwards.
                    FailCommand(new Exception($"Store module coefficients returned error {status}."));
                }

                args.Handled = true;
                CompleteCommand();
            }
        }

        public IDeviceCommandResult Retrieve()
        {
            var data = new CanData(0x78, ReceiverNodeId, new[]
            {
                RetrieveModuleCalibrationControl
            });

            return Send(false, CanCommandType.Normal, data, 250);
        }

        public IDeviceCommandResult Store(ModuleCoefficients coefficients)
        {
            // 49 bytes is one control byte plus twelve 4-byte floats.
            var param = new byte[49];
            param[0] = StoreModuleCalibrationControl;
            // This order must match the offsets that ProcessReply reads, with Ax first and Dz
            // last.
            double[] coeff =
            {
                coefficients.Ax, coefficients.Bx, coefficients.Cx, coefficients.Dx, coefficients.Ay, coefficients.By, coefficients.Cy, coefficients.Dy, coefficients.Az, coefficients.Bz, coefficients.Cz, coefficients.Dz
            };

            for (int x = 0; x < coeff.Length; x++)
            {
                // Each value is narrowed to float and copied to offset 1 + 4x. For x = 11 (Dz) the
                // offset is 45, filling bytes 45 to 48.
                Array.Copy(EndianAwareBitConverter.GetBytes((float)coeff[x], Endianness.Little), 0, param, 1 + (4 * x), sizeof(float));    
            }
            
            var data = new CanData(0x79, ReceiverNodeId, param);

            return Send(false, CanCommandType.Normal, data, 250);
        }
    }
}
