/*
 * Decodes plot uncompensated-weight frames and passes the raw weight to the aggregator under the
 * frame's sync value and observer.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class PlotUncompensatedWeightDataHandler : PlotDataHandler<VCGDevice>
    {
        public PlotUncompensatedWeightDataHandler(VCGDevice h2)
            : base(VCG.Tpdo2.PlotUncompensatedWeightData, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Default;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            // The weight is read as a little-endian int starting at byte 1 and passed on unscaled.
            // Bytes 6-7 hold the sync value.
            var weight = data.Data.ToInt32(1, Endianness.Little); // 20.0 signed
            var syncValue = data.Data.ToUInt16(6, Endianness.Little);

            var observer = GetObserver(data);

            SyncValue = syncValue;
            H2.GrainMeasurementAggregator.AddPlotData(Tpdo2.UncompensatedWeight, syncValue, observer, weight);
        }
    }
}
