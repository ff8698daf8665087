/*
 * Decodes a sub-sample frame of raw load-cell data into an uncompensated weight and two
 * temperature bytes. Each value is filed with the aggregator under its own key, the sub-sample id
 * and the observer.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class SubCycleUncompensatedWeightDataHandler : PlotDataHandler<VCGDevice>
    {
        public SubCycleUncompensatedWeightDataHandler(VCGDevice h2)
            : base(VCG.Tpdo2.SubSampleUncompensatedWeightData, h2)
        {
        }

        public override GrainGageDataType DataType => GrainGageDataType.LoadCell;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            var observer = GetObserver(data);
            // Bytes 1-2 are a signed little-endian weight, so it ranges from -32768 to 32767.
            // Bytes 3 and 4 are unsigned, 0 to 255.
            int uncompensatedWeight = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);
            int chamberTemperature = data.Data[3];
            int uncompensatedTemperature = data.Data[4];
            int subSampleId = data.Data[7];
            ushort syncValue = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
            // A zero sub-sample id zeroes the sync value.
            if (subSampleId == 0 && syncValue != 0)
            {
                syncValue = 0;
            }

            SyncValue = syncValue;
            H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.UncompensatedWeight, subSampleId, observer, uncompensatedWeight);
            H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.CTWEOP, subSampleId, observer, chamberTemperature);
            H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.UTWEOP, subSampleId, observer, uncompensatedTemperature);
    }
}
}
