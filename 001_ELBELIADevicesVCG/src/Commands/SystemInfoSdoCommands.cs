/*
 * Reads the moisture sensor type through an SDO request and exposes it as a device property. The
 * property is validated and formatted as a MoistureSensorType enum, starts at None, and is listed
 * under sensor info and moisture diagnostics. A reply completes the command only when it carries
 * sub-index 0.
 */
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class SystemInfoSdoCommands : SDOCommand<IVCGDevice, VCG.Sdo.SystemInfo>
    {
        public SystemInfoSdoCommands(IVCGDevice grainGageDevice) : base(0x2010, 0x04, grainGageDevice)
        {
            MoistureSensorTypeProperty = RegisterProperty(VCG.Sdo.SystemInfo.MoistureSensorType,
                    nameof(MoistureSensorTypeProperty),
                    Resource.DetectedMoistureSensorType,
                    null,
                    null,
                    false,
                    new EnumValidator<MoistureSensorType>(),
                    new EnumPickListValueFormatter<MoistureSensorType>(),
                    null,
                    MoistureSensorType.None)
                .AsInfo(ReservedPropertyGroupings.SensorInfo)
                .AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
        }

        public DeviceProperty<MoistureSensorType> MoistureSensorTypeProperty { get; }

        public MoistureSensorType MoistureSensorType
        {
            get { return MoistureSensorTypeProperty.Value; }
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;
            if (data.SubIndex == 0)
            {
                // The first four payload bytes are read as a little-endian Int32 and cast straight
                // to the enum.
                var value = EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.LittleEndian);
                MoistureSensorTypeProperty.TrySetValue((MoistureSensorType)value, true);
            }
            else
            {
                // Unsupported sub-indices return before Handled is set and before CompleteCommand,
                // so the command stays pending.
                Logger.Error($"Received invalid or unsupported system info SDO subindex {data.SubIndex}");
                return;
            }

            args.Handled = true;
            CompleteCommand();
        }
    }
}
