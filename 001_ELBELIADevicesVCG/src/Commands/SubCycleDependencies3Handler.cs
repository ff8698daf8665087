/*
 * Decodes the third sub-sample dependencies frame. It reads the flag byte, the input voltage in
 * bytes 2-3, the cycle count and byte 6, but passes only the input voltage to the aggregator, as
 * EmSupplyVoltage. The cycle count, zeroed for sub-sample 0, becomes SyncValue.
 */
using System;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public class SubCycleDependencies3Handler : PlotDataHandler<H2GrainGage>
	{
		/// <summary>
		/// Bit values for byte 1 of the frame; a combined value such as 3 means LoadCell3Bad and
		/// MoistureReadingInvalid together.
		/// </summary>
		[Flags]
		public enum SubSampleDependencyFlags
		{
			None = 0,
			LoadCell3Bad = (1 << 0),
			MoistureReadingInvalid = 1 << 1,
			TestWeightReadingInvalid = 1 << 2,
			MoistureSensorSupplyVoltageError = 1 << 3,
			MoistureSensorCOMMError = 1 << 4
		}

		public SubCycleDependencies3Handler(H2GrainGage h2) : base(VCG.Tpdo2.SubSampleDependencies3, h2)
		{
		}

		public override bool Required { get; } = true;
		public override GrainGageDataType DataType { get; } = GrainGageDataType.SubSampleData;

		protected override void Parse(CanData data)
		{
			var observerIndex = GetObserver(data);

			var flags = (SubSampleDependencyFlags)data.Data[1];


			var instantaneousInputVoltage =
				EndianAwareBitConverter.ToUInt16(data.Data, 2, Endianness.LittleEndian);


			// Byte 6 is the high byte of this count and is also split into nibbles below; byte 7
			// is the low byte and the sub-sample number.
			var measurementCycleCount = EndianAwareBitConverter.ToUInt16(data.Data, 6, Endianness.BigEndian);

			var measurementVoltageRangeOverhead = data.Data[6].GetHighNibble();
			var measurementVoltageRange = data.Data[6].GetLowNibble();
			var subSampleCycleNumber = data.Data[7];

			// if subsample is one higher, true measurement count came in the subsequent packet of subsample
			if (subSampleCycleNumber == 0 && measurementCycleCount != 0)
			{
				measurementCycleCount = 0;
			}


			SyncValue = measurementCycleCount;


			// The input voltage is stored raw, with no scaling applied.
			H2.GrainMeasurementAggregator.AddSubSampleData(Tpdo2.EmSupplyVoltage, subSampleCycleNumber, observerIndex, instantaneousInputVoltage);
		}
	}
}
