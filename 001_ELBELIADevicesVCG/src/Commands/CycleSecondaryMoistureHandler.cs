/*
 * Parses a plot-data packet carrying a secondary moisture value from a full cycle. It scales the
 * value to a moisture reading and adds it to the aggregator under H2.EmMoisture, keyed by sync
 * byte 7.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleSecondaryMoistureHandler : PlotDataHandler<H2GrainGage>
    {
        public CycleSecondaryMoistureHandler(H2GrainGage h2)
            : base(VCG.Tpdo2.CycleSecondaryMoisture, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Full;

        public override bool Required => false;

        protected override void Parse(CanData data)
        {
            var observer = GetObserver(data);

            // Signed 16-bit big-endian value at bytes 2–3.
            var resistance = EndianAwareBitConverter.ToInt16(data.Data, 2, Endianness.BigEndian);
            int syncTwo = data.Data[7];
            var syncRaw = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.LittleEndian);
            // Same sync rule as the load-cell handler: a zero high byte at byte 7 forces SyncValue
            // to 0.
            if (syncTwo == 0 && syncRaw != 0)
            {
                syncRaw = 0;
            }
            SyncValue = syncRaw;

            // Scaled by one hundredth; for example, 1234 gives 12.34.
            var emMoisture = resistance / 100.0;
            H2.GrainMeasurementAggregator.AddCycleData(H2.EmMoisture, syncTwo, observer, emMoisture);

        }
    }
}
