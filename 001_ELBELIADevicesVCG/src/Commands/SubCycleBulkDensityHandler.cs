/*
 * Decodes the sub-sample bulk density frame: bytes 1-2 hold a signed little-endian value in
 * tenths, so 753 becomes 75.3. That value is added to the aggregator under BulkDensity for the
 * frame's observer and sub-sample number, and the cycle count becomes SyncValue.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public class SubCycleBulkDensityHandler : PlotDataHandler<H2GrainGage>
	{
		public SubCycleBulkDensityHandler(H2GrainGage h2) : base(VCG.Tpdo2.SubSampleBulkDensity, h2)
		{
		}

		public override bool Required { get; } = true;
		public override GrainGageDataType DataType { get; } = GrainGageDataType.SubSampleData;
		protected override void Parse(CanData data)
		{
			var observerIndex = GetObserver(data);
			var bulkDensity = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);

			// Read big-endian across bytes 6-7, so byte 7 is also the sub-sample number; bytes
			// 0x01 0x03 give 259.
			var measurementCycleCount = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
			var subSampleCycleNumber = data.Data[7];


			// if subsample is one higher, true measurement count came in the subsequent packet of subsample
			if (subSampleCycleNumber == 0 && measurementCycleCount != 0)
			{
				measurementCycleCount = 0;
			}


			SyncValue = measurementCycleCount;

			var bulkDensityPillLbsPerBushel = bulkDensity / 10d;

			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.BulkDensity, subSampleCycleNumber, observerIndex, bulkDensityPillLbsPerBushel);
		}
	}
}
