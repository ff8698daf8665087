/*
 * Exposes the moisture-sensor values of a VCG device as device properties that are read and
 * written through SDO messages. The constructor registers a writable tare warning threshold and a
 * tare voltage, each with its own encoding to device bytes, plus a tare frequency and a peak
 * voltage. ProcessSdoReply routes each incoming reply by sub-index, scales it back to user units,
 * stores it and completes the pending command. InvalidateMoistureProperties adds these properties
 * to, or removes them from, the device's diagnostic, info and setting lists, depending on the
 * sensor type.
 */
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Linq;
using System.Text;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.DeviceProperties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;
using JS.Common.Units;

namespace ELBELIA.Devices.VCG.Commands
{
    public class MoistureSensorSdoCommands : SDOCommand<IVCGDevice, MoistureSensor>
    {
        public MoistureSensorSdoCommands(IVCGDevice grainGageDevice)
            : base(0x5131, 6, grainGageDevice)
        {
            // The threshold is in percent and is validated against 0.3 to 2.0.
            // ToNativeTareWarningThreshold scales it by 100 before sending, and ProcessSdoReply
            // scales replies back by 0.01.
            MoistureTareWarningThreshold = RegisterSetting(Sdo.MoistureSensor.MoistureTareWarningThreshold, "MoistureTareWarningThreshold", Resource.AnalogMoistureTareWarningPropertyDisplayName, Resource.MoistureTareWarning_Description,
                ReservedPropertyGroupings.MoistureSensorGrouping,
                ToNativeTareWarningThreshold,
                validator: new DecimalPropertyValueValidator(0.3, 2.0, 3),
                formatter: VCGProperties.DefaultFloatFormatter,
                units: new DevicePropertyUnits(Unit.Percent),
                defaultValue: (double)2.0M);

            // The tare voltage is sent by truncating the value to an int and writing it
            // little-endian, so fractions are dropped: 1234.7 is sent as 1234.
            MoistureTareVoltage = RegisterSetting<double>(Sdo.MoistureSensor.MoistureTareVoltage, "MoistureTareVoltage", Resource.AnalogMoistureTareVoltageDescription, null,
                ReservedPropertyGroupings.MoistureSensorGrouping,
                f => ((int) f).GetBytes(Endianness.Little),
                true,
                validator: VCGProperties.DefaultFloatValidator,
                formatter: VCGProperties.DefaultFloatFormatter, units: VCGProperties.MilliVoltToVoltUnits)
                .AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
                .AsInfo(ReservedPropertyGroupings.SensorInfo);

            // Tare frequency and peak voltage use RegisterProperty rather than RegisterSetting,
            // and their values come only from device replies in ProcessSdoReply.
            MoistureTareFrequency = RegisterProperty<double>(Sdo.MoistureSensor.MoistureTareFrequency,
                "MoistureTareFrequency",
                Resource.AnalogEmTareFrequencePropertyDisplayName,
                validator: VCGProperties.DefaultFloatValidator,
                formatter: VCGProperties.DefaultFloatFormatter,
                units: new DevicePropertyUnits(Unit.Megahertz)).AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
                .AsInfo(ReservedPropertyGroupings.SensorInfo);

            MoistureTareVoltagePeak = RegisterProperty<double>(Sdo.MoistureSensor.MoistureTareVp,
                "MoistureTareVoltagePeak",
                Resource.AnalogEmTareVoltagePropertyDisplayName,
                validator: VCGProperties.DefaultFloatValidator,
                formatter: VCGProperties.DefaultFloatFormatter,
                units: VCGProperties.MilliVoltToVoltUnits).AsDiagnostic(ReservedPropertyGroupings.MoistureCategory)
                .AsInfo(ReservedPropertyGroupings.SensorInfo);
        }

        public DeviceSetting<double> MoistureTareWarningThreshold { get; }

        /// <inheritdoc />
        protected internal override CanData SendData => LastSent;

        protected override CanCommandType Type => CanCommandType.Request;

        public DeviceProperty<double> MoistureTareVoltage { get; }

        public DeviceProperty<double> MoistureTareVoltagePeak { get; }

        public DeviceProperty<double> MoistureTareFrequency { get; }

        /// <summary>
        /// Writes the reset function code to the moisture command sub-index and returns the result
        /// of that write.
        /// </summary>
        public IDeviceCommandResult ResetMoistureSensor()
        {
            return Write((int) MoistureSensorSdoFunction.ResetCommand, Sdo.MoistureSensor.MoistureCommand);
        }

        /// <summary>
        /// Converts percent to hundredths and truncates toward zero, so 1.5 becomes 150 and is sent
        /// as a little-endian int.
        /// </summary>
        private byte[] ToNativeTareWarningThreshold(double tareWarningThreshold)
        {
            int native = (int) (tareWarningThreshold * 100);
            return native.GetBytes(Endianness.Little);
        }

        /// <inheritdoc />
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;
            // The reply's sub-index picks which property receives the little-endian int payload.
            // An unknown sub-index is logged, and the method returns without marking the event
            // handled or completing the command.
            switch ((MoistureSensor) data.SubIndex)
            {
                case MoistureSensor.MoistureTareWarningThreshold:
                    // The threshold comes back in hundredths, so raw 150 becomes 1.5.
                    MoistureTareWarningThreshold.TrySetValue(data.Data.ToInt32(endianness: Endianness.Little) * 0.01, true, skipNotification: false);
                    break;
                case MoistureSensor.MoistureTareVoltage:
                    // Voltage and peak voltage are stored unscaled, as the raw integer.
                    MoistureTareVoltage.TrySetValue(data.Data.ToInt32(endianness: Endianness.Little), true, false);
                    break;
                case MoistureSensor.MoistureTareVp:
                    MoistureTareVoltagePeak.TrySetValue(data.Data.ToInt32(endianness: Endianness.Little), true, false);
                    break;
                case MoistureSensor.MoistureTareFrequency:
                    // Frequency arrives in ten-thousandths, so raw 1234567 becomes 123.4567 and is
                    // shown in megahertz.
                    MoistureTareFrequency.TrySetValue(data.Data.ToInt32(endianness: Endianness.Little) / 10000.0, true, false);
                    break;
                default:
                    Logger.Error($"Received invalid or unsupported moisture sensor SDO sub index {data.SubIndex}");
                    return;
            }

            args.Handled = true;
            CompleteCommand(false);
        }

        /// <summary>
        /// Only the EM sensor type keeps these properties registered, and any other type
        /// unregisters all four. The threshold passes empty diagnostic and info groupings, so it is
        /// never added as a diagnostic or as info. Frequency and peak voltage pass no setting
        /// grouping, so they are never added as settings.
        /// </summary>
        public void InvalidateMoistureProperties(MoistureSensorType type)
        {
            var registered = type == MoistureSensorType.EM;
            SetRegistered(MoistureTareWarningThreshold, registered, Array.Empty<DevicePropertyGrouping>(), Array.Empty<DevicePropertyGrouping>(), ReservedPropertyGroupings.MoistureSensorGrouping);
            SetRegistered(MoistureTareVoltage, registered, new[] { ReservedPropertyGroupings.MoistureCategory }, new[] { ReservedPropertyGroupings.SensorInfo }, ReservedPropertyGroupings.MoistureSensorGrouping);
            SetRegistered(MoistureTareFrequency, registered, new[] { ReservedPropertyGroupings.MoistureCategory }, new[] { ReservedPropertyGroupings.SensorInfo });
            SetRegistered(MoistureTareVoltagePeak, registered, new[] { ReservedPropertyGroupings.MoistureCategory }, new[] { ReservedPropertyGroupings.SensorInfo });
        }

        /// <summary>
        /// Does nothing unless the device is a ComponentContainer. For each of the three lists, the
        /// property is removed when unregistering and it is present. It is added when registering,
        /// absent, and a grouping is supplied. Any other combination leaves that list as it is.
        /// </summary>
        private void SetRegistered(DeviceProperty property, bool registered, DevicePropertyGrouping[] diagnosticGroupings, DevicePropertyGrouping[] infoGroupings,
            DevicePropertyGrouping propertyGrouping = null)
        {
            if (!(Device is ComponentContainer container)) return;

            if (container.HasDiagnostic(property))
            {
                if (!registered) container.UnregisterDiagnostic(property, diagnosticGroupings);
            }
            else
            {
                if (registered && diagnosticGroupings?.Any() == true) property.AsDiagnostic(diagnosticGroupings);
            }

            if (container.HasInfo(property))
            {
                if (!registered) container.UnregisterInfo(property, infoGroupings);
            }
            else
            {
                if (registered && infoGroupings?.Any() == true) property.AsInfo(infoGroupings);
            }

            if (container.HasSetting(property))
            {
                if (!registered) container.UnregisterSetting(property);
            }
            else
            {
                if (registered && propertyGrouping != null) property.AsSetting(propertyGrouping);
            }
        }
    }
}
