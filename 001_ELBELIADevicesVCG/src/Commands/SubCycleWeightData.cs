/*
 * Decodes a sub-sample weight frame and records the chamber weight, the remaining weight and the
 * device weight. Each value is keyed by sub-sample id and observer and carries the large-error
 * flag.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class SubCycleWeightData : PlotDataHandler<VCGDevice>
    {
        public SubCycleWeightData(VCGDevice h2)
            : base(VCG.Tpdo2.SubSampleWeightData, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.LoadCell;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);
            // Bit 7 of byte 1 marks a large error and is passed along with every value.
            var isLargeError = (data.Data[1]).IsBitSet(7);
            // The remaining weight arrives in units of five, so raw 120 becomes 600.0.
            double weightUnformatted = EndianAwareBitConverter.ToInt16(data.Data, 2, Endianness.LittleEndian) * 5.0;
            int weight = EndianAwareBitConverter.ToInt16(data.Data, 4, Endianness.LittleEndian);
            byte subSampleId = data.Data[7];
            ushort syncValue = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
            if (subSampleId == 0 && syncValue != 0)
            {
                syncValue = 0;
            }

            SyncValue = syncValue;
            
            H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.ChamberWeight, subSampleId, observer, weight, isLargeError);
            H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.RemainingWeight, subSampleId, observer, weightUnformatted, isLargeError);
            // The same chamber weight is stored twice: once under ChamberWeight and once under the
            // device's Weight measurement.
            H2.GrainMeasurementAggregator.AddSubSampleData(H2.Weight, subSampleId, observer, weight, isLargeError);
        }
    }
}
