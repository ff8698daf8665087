/*
 * Decodes a cycle frame with moisture, test weight and a minimum-weight flag, and adds them to the
 * aggregator for the frame's cycle and observer. Every entry carries whether the cycle met the
 * weight requirement. Moisture is skipped while the control command disables it.
 */
using System;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleMoistureTestWeightHandler : PlotDataHandler<H2GrainGage>
    {
        public CycleMoistureTestWeightHandler(H2GrainGage h2)
            : base(ELBELIA.Devices.VCG.VCG.Tpdo2.CycleMoistureTestWeight, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.Final;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);
            // Bit 0 of byte 1 marks the cycle as unusable. Each entry below receives its inverse
            // as meetsWeightRequirement.
            bool unusableData = data.Data[1].IsBitSet(0);

            int moistPercentage = data.Data.ToInt16(2, Endianness.Big);
            // Int16 is used here due to the fact that a value of -32767 is used to say that the moisture naa signal is bad.
            int tw = data.Data.ToInt16(4, Endianness.Big);

            var syncValue = data.Data.ToUInt16(6, Endianness.Little);
            int cycleNumber = data.Data[7];
            if (cycleNumber == 0 && syncValue != 0) syncValue = 0; //Handles manager restart.

            SyncValue = syncValue;

            // Moisture arrives in hundredths and test weight in tenths, so raw 1525 becomes 15.25
            // and raw 583 becomes 58.3.
            double moistPer = moistPercentage / 100.0;
            double tw2 = tw / 10.0;

            // When moisture is disabled, only the moisture entry is dropped; test weight and the
            // minimum-weight flag are still stored.
            if (!(H2.VcgCommands.H2ControlCommands.MoistureDisable))
            {
                H2.GrainMeasurementAggregator.AddCycleData(H2.Moisture, cycleNumber, observer, moistPer, meetsWeightRequirement: !unusableData);
            }

            H2.GrainMeasurementAggregator.AddCycleData(H2.TestWeight, cycleNumber, observer, tw2, meetsWeightRequirement: !unusableData);

            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.MinWeightNotSatisfied, cycleNumber, observer, unusableData, meetsWeightRequirement: !unusableData);
            // Besides the per-cycle entry, the property's current value is also set to this
            // frame's flag.
            Tpdo2.MinWeightNotSatisfied.SetValue(unusableData);
        }
    }
}
