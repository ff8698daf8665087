/*
 * Parses a plot-data packet carrying load cell 3 and 4 voltages from a full cycle and hands both
 * to the grain measurement aggregator, keyed by the sync byte and the packet's observer. SyncValue
 * is taken from the last two bytes, with a zero high byte forcing it to zero.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class AdditionalCycleLoadCellVoltages : PlotDataHandler<VCGDevice>
    {
        public AdditionalCycleLoadCellVoltages(VCGDevice h2)
            : base(VCG.Tpdo2.AdditionalCycleLoadCellVoltages, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Full;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            // Both readings are signed 16-bit big-endian, at bytes 1–2 and 3–4.
            int v3 = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.BigEndian);
            int v4 = EndianAwareBitConverter.ToInt16(data.Data, 3, Endianness.BigEndian);
            // Bytes 6–7 are read little-endian, so byte 7 is the high byte. When it is 0 the sync
            // value is forced to 0; for example, bytes 05 00 give 0, not 5.
            var syncRaw = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.LittleEndian);
            int syncThree = data.Data[7];

            if (syncThree == 0 && syncRaw != 0)
            {
                syncRaw = 0;
            }

            SyncValue = syncRaw;

            var observer = GetObserver(data);
            // The aggregator is keyed by byte 7 alone, not by the 16-bit SyncValue.
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.LoadCell3Volts, syncThree, observer, v3);
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.LoadCell4Volts, syncThree, observer, v4);
        }

    }
}
