/*
 * Decodes a cycle weight frame with its overflow and flush flags, and stores the weight, the
 * end-of-period byte and both flags in the aggregator. Every entry is tagged with the flush flag.
 * The overflow property is updated for every frame, and a warning is raised whenever the overflow
 * flag is set.
 */
using ELBELIA.Devices.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleWeightDataHandler : PlotDataHandler<VCGDevice>
    {
        public CycleWeightDataHandler(VCGDevice h2)
            : base(ELBELIA.Devices.VCG.VCG.Tpdo2.CycleWeightData, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Final;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);
            
            // Byte 1 carries flags: bit 1 marks a cycle started by overflow, and bit 7 marks a
            // flush cycle.
            bool overFlowCycle = data.Data[1].IsBitSet(1);
            bool isFlushCycle = data.Data[1].IsBitSet(7);

            // Weight is a signed big-endian count in steps of five, so raw 200 gives 1000.
            int weight = data.Data.ToInt16(2, Endianness.Big) * 5;
            byte cpweEop = data.Data[4];

            var syncValue = data.Data.ToUInt16(6, Endianness.Little);
            int cycleNumber = data.Data[7];
            if (cycleNumber == 0 && syncValue != 0) syncValue = 0; //Handles manager restart.

            SyncValue = syncValue;

            // The overflow property is set to this frame's flag, whether true or false, before the
            // cycle entries are added.
            Tpdo2.IsOverflowCycle.SetValue(overFlowCycle);

            // The flush flag is passed as the fifth argument to this call and to the three calls
            // below.
            H2.GrainMeasurementAggregator.AddCycleData(H2.Weight, cycleNumber, observer, weight, isFlushCycle);

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.CPWEOP, cycleNumber, observer, cpweEop, isFlushCycle);

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.IsOverflowCycle, cycleNumber, observer, overFlowCycle, isFlushCycle);

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.IsFlush, cycleNumber, observer, isFlushCycle, isFlushCycle);
            
            // The warning carries the GrainCartEmpty code and is raised once for each overflow
            // frame received.
            if (overFlowCycle)
            {
                H2.NotifyWarningOccurred(new WarningEventArgs(Resource.CycleWeightDataHandler_Parse_A_cycle_was_started_due_to_the_overflow_sensor_triggering__You_may_need_to_lower_the_trip_capacity_setting_to_trip_sooner_, Resource.CycleWeightDataHandler_Parse_Overflow_Warning, WarningCodes.GrainCartEmpty));
            }
        }
    }
}
