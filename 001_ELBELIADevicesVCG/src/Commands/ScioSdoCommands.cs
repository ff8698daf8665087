/*
 * Keeps the host's copy of the SCiO entries the gateway serves. Each entry is a CommandProperty
 * whose query sends an SDO read. ProcessSdoReply decodes every incoming value of this object into
 * the matching property, whether it is a reply or a value the gateway pushed. Only the exposure
 * time can be written. A decoded value raises the property's ValueChanged only when it differs
 * from the one held, and a reply whose subindex matches the pending read also completes that read.
 */
using ELBELIA.Devices.Commands;
using JS.Common;
using static ELBELIA.Devices.VCG.VCG;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// The SCiO behind the gateway (object <see cref="Sdo.ScioSensorIndex"/>): its exposure time,
    /// the flags of its last computation, the 1450 nm align peak and whether its airlines are
    /// connected. The gateway sends these as they change; they are also read on request.
    /// </summary>
    public class ScioSdoCommands : SDOCommand<IVCGDevice, Sdo.ScioSensor>
    {
        public ScioSdoCommands(IVCGDevice grainGageDevice) : base(Sdo.ScioSensorIndex, 0x1b, grainGageDevice)
        {
            // Writing null sends 0, since GetValueOrDefault gives 0 for an empty ushort?. The
            // other four entries get no store function, so SetValue on them throws.
            ExposureTime = new CommandProperty<ushort?>(nameof(ExposureTime), () => Read(Sdo.ScioSensor.ExposureTime),
                value => Write((int)value.GetValueOrDefault(), Sdo.ScioSensor.ExposureTime));
            AlignPeakIntensity1450 = new CommandProperty<int?>(nameof(AlignPeakIntensity1450), () => Read(Sdo.ScioSensor.AlignPeakIntensity1450));
            ResultCorrectExposureTime = new CommandProperty<bool?>(nameof(ResultCorrectExposureTime), () => Read(Sdo.ScioSensor.ResultCorrectExposureTime));
            ResultDataPresent = new CommandProperty<bool?>(nameof(ResultDataPresent), () => Read(Sdo.ScioSensor.ResultDataPresent));
            AirlinesConnected = new CommandProperty<bool?>(nameof(AirlinesConnected), () => Read(Sdo.ScioSensor.AirlinesConnected));
        }

        public CommandProperty<ushort?> ExposureTime { get; }

        public CommandProperty<int?> AlignPeakIntensity1450 { get; }

        public CommandProperty<bool?> ResultCorrectExposureTime { get; }

        public CommandProperty<bool?> ResultDataPresent { get; }

        public CommandProperty<bool?> AirlinesConnected { get; }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;
            // Every entry arrives as a little-endian 32-bit integer in the first four bytes,
            // whatever its type; the cases below narrow it.
            var value = EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.LittleEndian);
            switch ((Sdo.ScioSensor)data.SubIndex)
            {
                case Sdo.ScioSensor.ExposureTime:
                    // The cast keeps only the low 16 bits, so 70000 is taken as 4464.
                    ExposureTime.Receive((ushort)value);
                    break;
                case Sdo.ScioSensor.AlignPeakIntensity1450:
                    AlignPeakIntensity1450.Receive(value);
                    break;
                case Sdo.ScioSensor.ResultCorrectExposureTime:
                    // Here and in the next two flags, any non-zero value reads as true and only 0
                    // is false.
                    ResultCorrectExposureTime.Receive(value != 0);
                    break;
                case Sdo.ScioSensor.ResultDataPresent:
                    ResultDataPresent.Receive(value != 0);
                    break;
                case Sdo.ScioSensor.AirlinesConnected:
                    AirlinesConnected.Receive(value != 0);
                    break;
                default:
                    // An unknown subindex leaves Handled false and completes no pending read.
                    Logger.Error($"Received unsupported SCiO SDO subindex {data.SubIndex}");
                    return;
            }

            args.Handled = true;
            // A value the gateway sent by itself completes nothing; a reply completes its read.
            if (IsPending && PendingSdoSubIndex == data.SubIndex)
                CompleteCommand();
        }
    }
}
