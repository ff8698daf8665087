/*
 * Decodes a cycle frame with uncompensated weight and its end-of-period byte, and stores both in
 * the aggregator for the frame's cycle and observer. The frame's sync value is also recorded.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleUncompensatedWeightDataHandler : PlotDataHandler<VCGDevice>
    {
        public CycleUncompensatedWeightDataHandler(VCGDevice h2)
            : base(ELBELIA.Devices.VCG.VCG.Tpdo2.CycleUncompensatedWeightData, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Final;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);
            // Bytes 1–2 are a signed big-endian count in steps of five, so raw 120 gives 600.0.
            double uncompWeight = data.Data.ToInt16(1, Endianness.Big) * 5.0;
            // Byte 5 is stored unscaled under UPWEOP.
            int upweEop = data.Data[5];

            var syncValue = data.Data.ToUInt16(6, Endianness.Little);
            int cycleNumber = data.Data[7];
            if (cycleNumber == 0 && syncValue != 0) syncValue = 0; //Handles manager restart.

            SyncValue = syncValue;

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.UncompensatedWeight, cycleNumber, observer,uncompWeight);
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.UPWEOP, cycleNumber, observer, upweEop);
        }
    }
}
