/*
 * Decodes the second sub-sample dependencies frame: bytes 1-2 are divided by 10000 as
 * OSCFrequency, and bytes 3-4 are taken in tenths minus 100 as ProbeTemperature. Both are added
 * for the frame's observer and sub-sample number, with the bytes 6-7 cycle count as SyncValue.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public class SubCycleDependencies2Handler : PlotDataHandler<H2GrainGage>
	{
		public SubCycleDependencies2Handler(H2GrainGage h2) : base(VCG.Tpdo2.SubSampleDependencies2, h2)
		{
		}

		public override bool Required { get; } = true;
		public override GrainGageDataType DataType { get; } = GrainGageDataType.SubSampleData;

		protected override void Parse(CanData data)
		{
			var observerIndex = GetObserver(data);

			var oscFrequency = EndianAwareBitConverter.ToUInt16(data.Data, 1, Endianness.LittleEndian) / 10000d;
			// Example: a raw 1250 gives 125.0 - 100 = 25.0; on the line above, a raw 25000 gives
			// 2.5.
			var probeTempVolts = EndianAwareBitConverter.ToUInt16(data.Data, 3, Endianness.LittleEndian) * 0.1d - 100d;
			var measurementCycleCount = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
			var subSampleCycleNumber = data.Data[7];

			// if subsample is one higher, true measurement count came in the subsequent packet of subsample
			if (subSampleCycleNumber == 0 && measurementCycleCount != 0)
			{
				measurementCycleCount = 0;
			}


			SyncValue = measurementCycleCount;


			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.OSCFrequency, subSampleCycleNumber, observerIndex, oscFrequency);
			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.ProbeTemperature, subSampleCycleNumber, observerIndex, probeTempVolts);
		}
	}
}
