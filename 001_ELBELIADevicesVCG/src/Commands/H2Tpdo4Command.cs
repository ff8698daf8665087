/*
 * Decodes H2 diagnostic frames that arrive as TPDO4 packets and stores the readings in the
 * Diagnostics properties. ProcessReply lets the base class see each reply first, then picks a
 * parser from the packet index. Each parser reads big-endian 16-bit fields at byte offsets 1, 3
 * and 5, and sometimes a single byte at offset 7, then scales them and sets one property per
 * field. The moisture parser also reads the moisture tare voltage from the parent gage's
 * MoistureSensor command to derive a tare-relative voltage.
 */
using System;
using ELBELIA.Devices.VCG.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class H2Tpdo4Command : Tpdo4Command
    {
        /// <summary>
        /// Used only by ParseDiagnosticMoisture to reach the MoistureSensor tare voltage.
        /// </summary>
        private H2GrainGage _h2Parent;

        public H2Tpdo4Command(H2GrainGage parent)
            : base(parent)
        {
            _h2Parent = parent;
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            base.ProcessReply(args);

            // A reply the base class already consumed is left alone.
            if (args.Handled)
            {
                return;
            }

            if (args.Data.PacketType != PacketType.Tpdo4)
            {
                return;
            }

            var data = args.Data;
            // The index is cut to its low byte before mapping to the TPDO4 enum, so higher bits of
            // Index do not affect which parser runs.
            var value = (VCG.Tpdo4)(byte)data.Index;

            switch (value)
            {
                case VCG.Tpdo4.DiagnosticMoisture:
                    ParseDiagnosticMoisture(data);
                    break;
                case VCG.Tpdo4.DiagnosticMoistureDependencies:
                    ParseDiagnosticMoistureDependencies(data);
                    break;
                case VCG.Tpdo4.DiagnosticTestWeight:
                    ParseDiagnosticTestWeight(data);
                    break;
                case VCG.Tpdo4.DiagnosticLevelReadings:
                    ParseDiagnosticLevelReadings(data);
                    break;
                // Recognised but not parsed here; returning skips setting Handled, so the reply
                // stays unhandled.
                case VCG.Tpdo4.ActuatorStateInfo:
                    return;
                case VCG.Tpdo4.DiagnosticBulkDensity:
                    ParseDiagnosticBulkDensity(data);
                    break;
                case VCG.Tpdo4.DiagnosticSecondaryMoisture:
                    ParseDiagnosticSecondaryMoisture(data);
                    break;
                // Unknown indexes are logged as errors and are also left unhandled.
                default:
                    Logger.Error($"unhandled TPDO4 index: {data.Index}");
                    return;
            }

            // Reached only after one of the parsers has run.
            args.Handled = true;
        }

        protected void ParseDiagnosticMoisture(CanData data)
        {
            // Signed hundredths: bytes 0x04 0xD2 give 1234, so moisture is 12.34.
            var moisture = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.BigEndian) / 100d;
            var absoluteMoistureVoltage = EndianAwareBitConverter.ToUInt16(data.Data, 3, Endianness.BigEndian);
            // Tenths with an offset of 100: raw 1250 gives 125.0 - 100 = 25.0, and raw 0 gives
            // -100.
            var probeTemperature = 0.1 * EndianAwareBitConverter.ToUInt16(data.Data, 5, Endianness.BigEndian) - 100d;
            // Subtracts the current tare voltage: an absolute reading of 2000 with a tare of 500
            // gives 1500.
            var moistureVoltage = absoluteMoistureVoltage - _h2Parent.Commands.MoistureSensor.MoistureTareVoltage.Value;

            Diagnostics.Moisture.TrySetValue(moisture, false, true);
            Diagnostics.AbsoluteMoistureVoltage.TrySetValue(absoluteMoistureVoltage, false, true);
            Diagnostics.ProbeTemperature.TrySetValue(probeTemperature, false, true);
            Diagnostics.MoistureVoltage.TrySetValue(moistureVoltage, false, true);
        }

        private void ParseDiagnosticMoistureDependencies(CanData data)
        {
            // Raw 12345 becomes 1.2345.
            var oscFrequency = EndianAwareBitConverter.ToUInt16(data.Data, 1, Endianness.BigEndian) / 10000d;
            var oscVoltage = EndianAwareBitConverter.ToUInt16(data.Data, 3, Endianness.BigEndian);
            var emSupplyVoltage = EndianAwareBitConverter.ToUInt16(data.Data, 5, Endianness.BigEndian);

            Diagnostics.OSCFrequency.TrySetValue(oscFrequency, false, true);
            Diagnostics.OSCVoltage.TrySetValue(oscVoltage, false, true);
            Diagnostics.EMSupplyVoltage.TrySetValue(emSupplyVoltage, false, true);
        }

        private void ParseDiagnosticTestWeight(CanData data)
        {
            // Signed tenths: raw 567 gives 56.7.
            var testWeight = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.BigEndian) * 0.1;
            var chamberWeight = EndianAwareBitConverter.ToInt16(data.Data, 3, Endianness.BigEndian);
            var uncompensatedChamberWeight = EndianAwareBitConverter.ToInt16(data.Data, 5, Endianness.BigEndian);
            // A single byte at offset 7, so its range is 0 to 255.
            var ctweop = data.Data[7];

            Diagnostics.TestWeight.TrySetValue(testWeight, false, true);
            Diagnostics.ChamberWeight.TrySetValue(chamberWeight, false, true);
            Diagnostics.UncompensatedChamberWeight.TrySetValue(uncompensatedChamberWeight, false, true);
            Diagnostics.CTWEOP.TrySetValue(ctweop, false, true);
        }

        private void ParseDiagnosticLevelReadings(CanData data)
        {
            var leftLevelReading = EndianAwareBitConverter.ToUInt16(data.Data, 1, Endianness.BigEndian);
            var rightLevelReading = EndianAwareBitConverter.ToUInt16(data.Data, 3, Endianness.BigEndian);
            var right2LevelReading = EndianAwareBitConverter.ToUInt16(data.Data, 5, Endianness.BigEndian);
            // Any nonzero byte counts as the overflow sensor being set.
            var overflowSensor = data.Data[7] != 0;

            Diagnostics.OverflowSensor.TrySetValue(overflowSensor, false, true);
            Diagnostics.LeftLevelReading.TrySetValue(leftLevelReading, false, true);
            Diagnostics.RightLevelReading.TrySetValue(rightLevelReading, false, true);
            Diagnostics.Right2LevelReading.TrySetValue(right2LevelReading, false, true);
        }

        private void ParseDiagnosticBulkDensity(CanData data)
        {
            // Same signed-tenths scale as the test weight.
            var bulkDensity = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.BigEndian) * 0.1;

            Diagnostics.BulkDensity.TrySetValue(bulkDensity, false, true);
        }

        private void ParseDiagnosticSecondaryMoisture(CanData data)
        {
            // Same signed-hundredths scale as the primary moisture reading.
            var emMoisture = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.BigEndian) / 100d;

            Diagnostics.EmMoisture.TrySetValue(emMoisture, false, true);
        }
    }
}
