/*
 * Decodes plot moisture and test-weight frames and hands both values to the aggregator under the
 * frame's sync value and observer. Moisture is skipped while it is disabled in the control
 * commands.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class PlotMoistureTestWeightHandler : PlotDataHandler<H2GrainGage>
    {
        public PlotMoistureTestWeightHandler(H2GrainGage h2)
            : base(VCG.Tpdo2.PlotMoistureTestWeight, h2)
        {
        }

        protected override void Parse(CanData data)
        {
            var moisture = data.Data.ToInt16(2, Endianness.Little);
            var testWeight = data.Data.ToInt16(4, Endianness.Little);
            var syncValue = data.Data.ToUInt16(6, Endianness.Little);

            // Moisture is in hundredths and test weight in tenths, so raw 1523 and 567 give 15.23
            // and 56.7.
            var normalizedMoisture = moisture / 100d;
            var normalizedTestWeight = testWeight / 10d;
            var observer = GetObserver(data);

            SyncValue = syncValue;

            if (!H2.Commands.H2ControlCommands.MoistureDisable)
            {
                H2.GrainMeasurementAggregator.AddPlotData(H2.Moisture, syncValue, observer, normalizedMoisture);
            }

            H2.GrainMeasurementAggregator.AddPlotData(H2.TestWeight, syncValue, observer, normalizedTestWeight);
        }

        public override GrainGageDataType DataType => GrainGageDataType.Default;

        public override bool Required => true;
    }
}
