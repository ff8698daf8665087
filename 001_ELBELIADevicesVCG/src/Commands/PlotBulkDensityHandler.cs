/*
 * Decodes plot bulk-density frames and passes the value, in pounds per bushel, to the measurement
 * aggregator under the frame's sync value and observer.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class PlotBulkDensityHandler : PlotDataHandler<H2GrainGage>
    {
        public PlotBulkDensityHandler(H2GrainGage h2)
            : base(VCG.Tpdo2.PlotBulkDensity, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Default;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);
            // Bytes 1-2 hold a signed count of tenths, so raw 573 gives 57.3. Bytes 6-7 hold the
            // unsigned sync value.
            short value = data.Data.ToInt16(1, Endianness.Little);
            int syncValue = data.Data.ToUInt16(6, Endianness.Little);
            var lbsPerBushel = value / 10d;
            SyncValue = syncValue;
            H2.GrainMeasurementAggregator.AddPlotData(Tpdo2.BulkDensity, syncValue, observer, lbsPerBushel);
        }
    }
}
