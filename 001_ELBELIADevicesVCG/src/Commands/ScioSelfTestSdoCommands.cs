/*
 * Holds the host's copy of the SCiO self-test entries, which come from two SDO objects served by
 * this one command. In the self-test object, the stage is the only writable entry. In the
 * wavelengths object, each subindex is a list position. ProcessSdoReply routes each incoming value
 * by object index and subindex into a CommandProperty, raising its change event when the value
 * differs. The wavelength list is built up across several frames and delivered as one array. Reset
 * clears every property between runs, so the first results of a new run register as changes.
 */
using System;
using ELBELIA.Devices.Commands;
using JS.Common;
using static ELBELIA.Devices.VCG.VCG;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// The SCiO self-test's entries on the gateway (objects <see cref="Sdo.ScioSelfTestIndex"/> and
    /// <see cref="Sdo.ScioCalibrationWavelengthsIndex"/>): the stage the host writes, and the
    /// results the gateway sends as each stage computes them. The calibration commands offer them.
    /// </summary>
    public class ScioSelfTestSdoCommands : SDOCommand
    {
        /// <summary>
        /// Sized by the last wavelength count. It is empty until a count arrives, so any wavelength
        /// received before then is logged and dropped.
        /// </summary>
        private int[] _wavelengths = new int[0];
        /// <summary>
        /// Counts the wavelengths stored since the last count; the list is delivered when this
        /// reaches the buffer length.
        /// </summary>
        private int _wavelengthsReceived;

        public ScioSelfTestSdoCommands(IVCGDevice grainGageDevice)
            : base(new[] { Sdo.ScioSelfTestIndex, Sdo.ScioCalibrationWavelengthsIndex }, 0x1c, grainGageDevice)
        {
            // A null stage writes 0. The write names the self-test object explicitly, because this
            // command serves two objects.
            Stage = new CommandProperty<long?>(nameof(Stage), () => Read(Sdo.ScioSelfTest.Stage),
                value => Write((int)value.GetValueOrDefault(), (byte)Sdo.ScioSelfTest.Stage, Sdo.ScioSelfTestIndex));
            Step1Result = Result(Sdo.ScioSelfTest.Step1Result);
            Step1Expected = Result(Sdo.ScioSelfTest.Step1Expected);
            ExposureTime = new CommandProperty<ushort?>(nameof(ExposureTime), () => Read(Sdo.ScioSelfTest.ExposureTime));
            Step2Result = Result(Sdo.ScioSelfTest.Step2Result);
            Step5Result = Result(Sdo.ScioSelfTest.Step5Result);
            BeginAlign = Result(Sdo.ScioSelfTest.BeginAlign);
            EndAlign = Result(Sdo.ScioSelfTest.EndAlign);
            Validate = Result(Sdo.ScioSelfTest.Validate);
            // Has no query function, so Query completes at once without a read; the list only
            // arrives through ReceiveWavelength.
            CalibrationWavelengths = new CommandProperty<int[]>(nameof(CalibrationWavelengths), null);
        }

        public CommandProperty<long?> Stage { get; }

        public CommandProperty<long?> Step1Result { get; }

        public CommandProperty<long?> Step1Expected { get; }

        /// <summary>The exposure time the step-1 test ran with.</summary>
        public CommandProperty<ushort?> ExposureTime { get; }

        public CommandProperty<long?> Step2Result { get; }

        public CommandProperty<long?> Step5Result { get; }

        public CommandProperty<long?> BeginAlign { get; }

        public CommandProperty<long?> EndAlign { get; }

        public CommandProperty<long?> Validate { get; }

        public CommandProperty<int[]> CalibrationWavelengths { get; }

        /// <summary>Forgets the results of an earlier run, so each result of the next is a change.</summary>
        public void Reset()
        {
            Stage.Reset();
            Step1Result.Reset();
            Step1Expected.Reset();
            ExposureTime.Reset();
            Step2Result.Reset();
            Step5Result.Reset();
            BeginAlign.Reset();
            EndAlign.Reset();
            Validate.Reset();
            CalibrationWavelengths.Reset();
        }

        /// <summary>
        /// This helper reads only from the self-test object; wavelength entries are not read one by
        /// one here.
        /// </summary>
        private DeviceCommandResult Read(Sdo.ScioSelfTest subIndex) => Read((byte)subIndex, Sdo.ScioSelfTestIndex);

        /// <summary>
        /// The property is named after the enum member. It has no store function, so SetValue on a
        /// result throws.
        /// </summary>
        private CommandProperty<long?> Result(Sdo.ScioSelfTest subIndex) => new CommandProperty<long?>(subIndex.ToString(), () => Read(subIndex));

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;
            // Both objects carry a little-endian 32-bit value in the first four bytes.
            var value = EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.LittleEndian);
            // In the wavelengths object a subindex is a list position, while in the self-test
            // object it names an entry, so the object index is checked first.
            if (data.Index == Sdo.ScioCalibrationWavelengthsIndex)
            {
                ReceiveWavelength(data.SubIndex, value);
            }
            else
            {
                switch ((Sdo.ScioSelfTest)data.SubIndex)
                {
                    case Sdo.ScioSelfTest.Stage:
                        Stage.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.Step1Result:
                        Step1Result.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.Step1Expected:
                        Step1Expected.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.ExposureTime:
                        // Keeps the low 16 bits of the value.
                        ExposureTime.Receive((ushort)value);
                        break;
                    case Sdo.ScioSelfTest.Step2Result:
                        Step2Result.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.Step5Result:
                        Step5Result.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.BeginAlign:
                        BeginAlign.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.EndAlign:
                        EndAlign.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.Validate:
                        Validate.Receive(value);
                        break;
                    case Sdo.ScioSelfTest.CalibrationWavelengthCount:
                        // A new count discards any partly received list, and a negative count
                        // gives an empty buffer. For example, a count of 3 followed by positions
                        // 0, 1 and 2 delivers a three-element list.
                        _wavelengths = new int[Math.Max(0, value)];
                        _wavelengthsReceived = 0;
                        break;
                    default:
                        // Unknown subindexes are logged and left unhandled, and no pending read
                        // completes.
                        Logger.Error($"Received unsupported SCiO self-test SDO subindex {data.SubIndex}");
                        return;
                }
            }

            // Subindex numbers repeat across the two objects, so the pending read completes only
            // when the last sent command's object also matches the frame's.
            args.Handled = true;
            // A value the gateway sent by itself completes nothing; a reply completes its read.
            if (IsPending && PendingSdoSubIndex == data.SubIndex && LastSent?.Index == data.Index)
                CompleteCommand();
        }

        /// <summary>
        /// The gateway sends the wavelength count, then each wavelength by its position; the list
        /// is taken once the last one has arrived.
        /// </summary>
        private void ReceiveWavelength(int position, int wavelength)
        {
            // A position at or past the count is logged and dropped; while no count has arrived,
            // every position is.
            if (position >= _wavelengths.Length)
            {
                Logger.Error($"Received SCiO calibration wavelength {position} of {_wavelengths.Length}");
                return;
            }

            _wavelengths[position] = wavelength;
            // The clone is delivered so that later frames written into the buffer cannot alter it.
            // CommandProperty compares arrays by reference, so each completed list raises
            // ValueChanged even when its contents repeat the last one.
            if (++_wavelengthsReceived == _wavelengths.Length)
                CalibrationWavelengths.Receive((int[])_wavelengths.Clone());
        }
    }
}
