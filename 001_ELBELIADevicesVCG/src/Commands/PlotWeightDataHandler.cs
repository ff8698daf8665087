/*
 * Decodes plot weight frames and adds the weight to the device's Weight measurement in the
 * aggregator, under the frame's sync value and observer. The Weight value is logged before and
 * after the add.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class PlotWeightDataHandler :  PlotDataHandler<VCGDevice>
    {
        public PlotWeightDataHandler(VCGDevice h2)
            : base(VCG.Tpdo2.PlotWeightData, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Default;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            var observer = GetObserver(data);
            // Unlike the uncompensated-weight frame, this weight starts at byte 2 and is passed on
            // without scaling.
            var weight = data.Data.ToInt32(2, Endianness.Little); // 20.0 signed
            var syncValue = data.Data.ToUInt16(6, Endianness.Little);
            SyncValue = syncValue;
            H2.Logger.DebugFormatted($"({H2.DisplayName}) Parsing Plot Weight ({weight}) data for plot number {syncValue} with pre-value{H2.Weight}");
            H2.GrainMeasurementAggregator.AddPlotData(H2.Weight, syncValue, observer, weight);
            H2.Logger.DebugFormatted($"After AddPlotData weight: ({H2.Weight})");
        }
    }
}
