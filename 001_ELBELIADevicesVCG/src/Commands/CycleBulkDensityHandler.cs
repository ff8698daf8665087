/*
 * Decodes a cycle bulk-density frame from the CAN bus and adds the value to the gauge's
 * measurement aggregator, keyed by cycle number and observer. It also records the frame's sync
 * value.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleBulkDensityHandler : PlotDataHandler<H2GrainGage>
    {
        public CycleBulkDensityHandler(H2GrainGage h2)
            : base(ELBELIA.Devices.VCG.VCG.Tpdo2.CycleBulkDensity, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Final;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);

            // Bytes 1–2 hold a signed big-endian count in tenths, so a raw value of 300 becomes
            // 30.0.
            double bulkDensity = data.Data.ToInt16(1, Endianness.Big) / 10.0;

            int cycleNumber = data.Data[7];
            var syncValue = data.Data.ToUInt16(6, Endianness.Little);
            // The sync value is read from bytes 6–7, so its high byte is the same byte 7 that is
            // read as the cycle number. When the cycle is zero, any remaining sync bits come from
            // byte 6 alone, and they are cleared.
            if (cycleNumber == 0 && syncValue != 0) syncValue = 0; //Handles manager restart.

            SyncValue = syncValue;

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.BulkDensity, cycleNumber, observer, bulkDensity);
        }
    }
}
