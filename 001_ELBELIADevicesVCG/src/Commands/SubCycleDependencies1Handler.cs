/*
 * Decodes the first sub-sample dependencies frame into three aggregator entries for the frame's
 * observer and sub-sample number. The entries are the raw moisture voltage from bytes 1-2, that
 * voltage minus the moisture sensor's tare, and the bytes 3-4 value stored as OSCVoltage. Bytes
 * 6-7 give the cycle count used as SyncValue.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public class SubCycleDependencies1Handler : PlotDataHandler<H2GrainGage>
	{
		public SubCycleDependencies1Handler(H2GrainGage h2) : base(VCG.Tpdo2.SubSampleDependencies1, h2)
		{
		}

		public override bool Required { get; } = true;
		public override GrainGageDataType DataType { get; } = GrainGageDataType.SubSampleData;

		protected override void Parse(CanData data)
		{
			var observerIndex = GetObserver(data);


			int absoluteMoistureVoltage = EndianAwareBitConverter.ToUInt16(data.Data, 1, Endianness.LittleEndian);
			int oscFrequency = EndianAwareBitConverter.ToUInt16(data.Data, 3, Endianness.LittleEndian);
			var measurementCycleCount = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);
			var subSampleCycleNumber = data.Data[7];

			// if subsample is one higher, true measurement count came in the subsequent packet of subsample
			if (subSampleCycleNumber == 0 && measurementCycleCount != 0)
			{
				measurementCycleCount = 0;
			}


			SyncValue = measurementCycleCount;

			// The tare is the moisture sensor command's current setting value; for example, a raw
			// 1200 with a tare of 200 gives 1000.
			double relativeMoistureDetectorVolts = absoluteMoistureVoltage - H2.Commands.MoistureSensor.MoistureTareVoltage.Value;
		

			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.MoistureVoltage, subSampleCycleNumber, observerIndex, relativeMoistureDetectorVolts);
			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.OSCVoltage, subSampleCycleNumber, observerIndex, oscFrequency);
			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.AbsoluteMoistureVolts, subSampleCycleNumber, observerIndex, absoluteMoistureVoltage);
		}
	}
}
