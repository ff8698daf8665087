/*
 * Decodes the sub-cycle secondary moisture plot frame for an H2GrainGage. It feeds the sample to
 * the gauge's measurement aggregator and to its diagnostic moisture value, and it is marked as not
 * required.
 */
using ELBELIA.Devices.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class SubCycleSecondaryMoistureHandler : PlotDataHandler<H2GrainGage>
    {
        public SubCycleSecondaryMoistureHandler(H2GrainGage h2) : base(VCG.Tpdo2.SubCycleSecondaryMoisture, h2) { }

        public override GrainGageDataType DataType =>
            GrainGageDataType.Moisture;

        public override bool Required => false;

        protected override void Parse(CanData data)
        {
            // Bytes 2–3 hold a signed little-endian sample in hundredths, so 1523 becomes 15.23
            // below. Bytes 6–7 are read big-endian as the index. Byte 7 is also the observer.
            var sample = EndianAwareBitConverter.ToInt16(data.Data, 2, Endianness.LittleEndian);
            var index = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
            var observer = data.Data[7];

            //if observer is not populated there is no observer algorithm
            //correct for SG which does not support sending host sequence in signal cond commands
            if (observer == 0 && index != 0)
            {
                index = 0;
            }

            SyncValue = index;

            var bufferSample = sample / 100.0;
            var resultObserver = GetObserver(data);
            H2.GrainMeasurementAggregator.AddSubSampleData(H2.EmMoisture, observer, resultObserver, bufferSample);
            H2.DiagnosticModule.EmMoisture.TrySetValue(bufferSample);
        }
    }
}
