/*
 * Decodes plot tare-check frames, which carry a weight check, moisture and test-weight checks, and
 * four warning flags. Each check goes to the aggregator under the frame's sync value and observer,
 * and also to the diagnostic module. The moisture and test-weight diagnostics are set only when
 * the device is an H2GrainGage. Each flag goes to SetTareWarningFlag together with its check value
 * and an exceeded flag.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class PlotTareCheckValues : PlotDataHandler<VCGDevice>
    {
        public PlotTareCheckValues(VCGDevice h2)
            : base(VCG.Tpdo2.PlotTareCheckValues, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Default;

        public override bool Required => false;

        protected override void Parse(CanData data)
        {
            // Bytes 1-2 are a signed 16-bit value widened to int.
            int weightTareCheck = data.Data.ToInt16(1, Endianness.Little); // 4.4 signed
            // Bytes 3 and 4 are signed tenths, so raw 0xF6 is -10 and gives -1.0.
            var moistureTareCheck = (sbyte) data.Data[3] / 10d; // 7.1 signed
            var testWeightTareCheck = (sbyte) data.Data[4] / 10d; // 7.1 signed
            // Bits 0 to 3 of byte 5 carry the weight, moisture, test-weight and level-detect tare
            // warnings, in that order.
            var weightTareWarning = data.Data[5].IsBitSet(0);
            var moistureTareWarning = data.Data[5].IsBitSet(1);
            var testWeightTareWarning = data.Data[5].IsBitSet(2);
            var levelTareWarning = data.Data[5].IsBitSet(3);
            var syncValue = data.Data.ToUInt16(6, Endianness.Little);

            // This compares the signed byte, so it is true only for raw 125 to 127.
            var moistureThresholdExceeded = (sbyte) data.Data[3] >= 125; // 0xFD (-3) / 10 = -0.3
            var testWeightThresholdExceeded = (sbyte) data.Data[4] >= 125; // 0xFD (-3) / 10 = -0.3

            SyncValue = syncValue;
            var observer = GetObserver(data);

            H2.GrainMeasurementAggregator.AddPlotData(Tpdo2.WeightTareCheck, syncValue, observer, weightTareCheck);
            H2.GrainMeasurementAggregator.AddPlotData(Tpdo2.MoistureTareCheck, syncValue, observer, moistureTareCheck);
            H2.GrainMeasurementAggregator.AddPlotData(Tpdo2.TestWeightTareCheck, syncValue, observer, testWeightTareCheck);

            H2.DiagnosticModule.WeightTareCheck.TrySetValue(weightTareCheck, false, false);

            // Accommodate usage in other devices
            var h2gg = H2 as H2GrainGage;
            h2gg?.DiagnosticModule.MoistureTareCheck.TrySetValue(moistureTareCheck, false, false);
            h2gg?.DiagnosticModule.TestWeightTareCheck.TrySetValue(testWeightTareCheck, false, false);

            H2.SetTareWarningFlag(TareType.Weight, weightTareWarning, weightTareCheck, int.MaxValue == weightTareCheck, syncValue);
            H2.SetTareWarningFlag(TareType.Moisture, moistureTareWarning, moistureTareCheck, moistureThresholdExceeded, syncValue);
            H2.SetTareWarningFlag(TareType.TestWeight, testWeightTareWarning, testWeightTareCheck, testWeightThresholdExceeded, syncValue);
            // This frame carries no level-detect check value, so that warning is reported with 0
            // and no exceeded flag.
            H2.SetTareWarningFlag(TareType.LevelDetect, levelTareWarning, 0, false, syncValue);
        }
    }
}
