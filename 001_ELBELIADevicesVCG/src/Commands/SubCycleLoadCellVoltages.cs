/*
 * Decodes the sub-sample load cell frame: the signed little-endian value in bytes 1-2 is added
 * unscaled as LoadCell3Volts for the frame's observer and sub-sample number. The cycle count from
 * bytes 6-7 becomes SyncValue.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public class SubCycleLoadCellVoltages : PlotDataHandler<VCGDevice>
	{
		public SubCycleLoadCellVoltages(VCGDevice h2) : base(VCG.Tpdo2.SubSampleLoadCellVoltages, h2)
		{
		}

		public override bool Required { get; } = true;
		public override GrainGageDataType DataType { get; } = GrainGageDataType.SubSampleData;


		protected override void Parse(CanData data)
		{
			var loadCell3Voltage = EndianAwareBitConverter.ToInt16(data.Data, 1, Endianness.LittleEndian);
			var measurementCycleCount = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);

			var subSampleCycleNumber = data.Data[7];


			// if subsample is one higher, true measurement count came in the subsequent packet of subsample
			if (subSampleCycleNumber == 0 && measurementCycleCount != 0)
			{
				// Example: bytes 6-7 of 0x02 0x00 give 512 with sub-sample 0, so the count is
				// reset to 0.
				measurementCycleCount = 0;
			}


			var observerIndex = GetObserver(data);

			SyncValue = measurementCycleCount;


			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.LoadCell3Volts, subSampleCycleNumber, observerIndex, loadCell3Voltage);
		}
	}
}
