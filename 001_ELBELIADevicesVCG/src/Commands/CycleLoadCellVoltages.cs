/*
 * Decodes a cycle frame carrying the raw readings of two load cells and stores both in the
 * aggregator for the frame's cycle and observer. The frame's sync value is recorded after the same
 * cycle-zero check used elsewhere.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleLoadCellVoltages : PlotDataHandler<VCGDevice>
    {
        public CycleLoadCellVoltages(VCGDevice h2)
            : base(ELBELIA.Devices.VCG.VCG.Tpdo2.CycleLoadCellVoltages, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Final;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            // Load cell 1 comes from bytes 1–2 and load cell 2 from bytes 3–4. Both are signed
            // big-endian counts that are passed on without scaling.
            int lc1 = data.Data.ToInt16(1, Endianness.Big);
            int lc2 = data.Data.ToInt16(3, Endianness.Big);

            var sync = data.Data.ToUInt16(6, Endianness.Little);
            int cycle = data.Data[7];
            if (cycle == 0 && sync != 0) sync = 0; //Handles manager restart.

            SyncValue = sync;

            int observer = GetObserver(data);

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.LoadCell1Volts, cycle, observer, lc1);
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.LoadCell2Volts, cycle, observer, lc2);
        }
    }
}
