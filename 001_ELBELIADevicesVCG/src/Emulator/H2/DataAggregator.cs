/*
 * Emulates a three-level data pipeline in which sub-cycle samples from the gateway's data provider
 * are summed into a cycle, cycle averages are summed into a plot, and the plot's totals and
 * averages are computed at its end. The left and right observers each have their own sub-cycle,
 * cycle and plot buffers. Every access goes through the SubCycleData, CycleData and PlotData
 * selectors, which check Gateway.IsRightActive each time. The intended order is BeginPlot, then
 * BeginCycle, then BeginSubCycle with UpdateSubCycleData for each sub-cycle, then
 * UpdatePreCycleData, UpdateCycleData and finally UpdatePlotData. Each level's Update reads sums
 * that the level below built up since the last Begin call cleared them.
 */
using System;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
	public class DataAggregator
	{
		/// <summary>
		/// Holds the latest tare check results. Warning bits sit in the low nibble and "checked"
		/// bits in the high nibble. Only the four warning bits are carried into plot flags, by
		/// PlotDataBuffer.UpdateTareCheck.
		/// </summary>
		public class TareCheckBuffer
		{
			[Flags]
			public enum TareCheckFlags
			{
				WarnWeight = 1,
				WarnMoisture = 2,
				WarnTestWeight = 4,
				WarnLevelDetect = 8,
				WeightChecked = 0x10,
				MoistureChecked = 0x20,
				TestWeightChecked = 0x40,
				LevelDetectChecked = 0x80
			}

			public float Weight { get; set; }

			public float TestWeight { get; set; }

			public float Moisture { get; set; }

			public TareCheckFlags Flags { get; set; }
		}

		/// <summary>
		/// Snapshot of one sub-cycle's sensor readings, plus the flags worked out from them.
		/// </summary>
		public class SubCycleBuffer
		{
			[Flags]
			public enum SubCycleFlags
			{
				Flush = 1,
				MinimumWeightNotMet = 2,
				ChamberMinimumWeightNotMet = 4
			}

			public float Weight { get; set; }

			public float UncompensatedWeight { get; set; }

			public float RemainingWeight { get; set; }

			public float Moisture { get; set; }

			public float TestWeight { get; set; }

			public float BulkDensity { get; set; }

			public float LoadCell3Voltage { get; set; }

			public float CTWEOP { get; set; }

			public float UTWEOP { get; set; }

			public float AbsolulteMoistureVoltage { get; set; }

			public float OscillatorVoltage { get; set; }

			public float OscillatorFrequency { get; set; }

			public float ProbeTemperature { get; set; }

			public float EM2SupplyVoltage { get; set; }

			public bool IsRightObserver { get; set; }

			public byte PlotCycleCounter { get; set; }

			public byte Counter { get; set; }

			public byte LastCounter { get; set; }

			public SubCycleFlags Flags { get; set; }

			/// <summary>
			/// Copies the provider's current readings, works out counters and weight flags, then
			/// adds this sample into the cycle buffer that is active at the moment of the call.
			/// </summary>
			public void Update(EmulatedGatewayModule gateway)
			{
				var dataProvider = gateway.DataProvider;
				var cycleBuffer = gateway.DataAggregator.CycleData;

				Weight = dataProvider.ChamberWeight;
				UncompensatedWeight = dataProvider.UncompensatedChamberWeight;
				// Weight outside the chamber, for example a total of 50 minus a chamber weight of
				// 12 gives 38.
				RemainingWeight = dataProvider.Weight - dataProvider.ChamberWeight;
				Moisture = dataProvider.Moisture;
				TestWeight = dataProvider.TestWeight;
				BulkDensity = dataProvider.BulkDensity;
				LoadCell3Voltage = dataProvider.LoadCell3Voltage;
				CTWEOP = dataProvider.CTWEOP;
				UTWEOP = dataProvider.UTWEOP;
				AbsolulteMoistureVoltage = dataProvider.AbsoluteMoistureVoltage;
				OscillatorVoltage = dataProvider.OscillatorVoltage;
				OscillatorFrequency = dataProvider.OscillatorFrequency;
				ProbeTemperature = dataProvider.MoistureTemperature;
				EM2SupplyVoltage = dataProvider.MoistureSupplyVoltage;
				IsRightObserver = gateway.IsRightActive;

				// Packs the low 4 bits of the plot counter into the high nibble and the low 4 bits
				// of the cycle counter into the low nibble. For example, plot 0x13 and cycle 5
				// give 0x35.
				PlotCycleCounter = (byte)(
					((gateway.DataAggregator.PlotData.Counter & 0xF) << 4) |
					(gateway.DataAggregator.CycleData.Counter & 0xF));

				// The weight flags are only raised while harvesting. With FullChamberWeight 10 and
				// a chamber weight of 4, the chamber check fails because 4 < 5.
				Flags = (gateway.Flushing ? SubCycleFlags.Flush : 0) |
						(RemainingWeight < gateway.MinWeightThreshold && gateway.Harvesting ? SubCycleFlags.MinimumWeightNotMet : 0) |
						(Weight < gateway.FullChamberWeight / 2f && gateway.Harvesting ? SubCycleFlags.ChamberMinimumWeightNotMet : 0);
				LastCounter = Counter;

				// cycle statistics
				cycleBuffer.TestWeightSum += TestWeight;
				cycleBuffer.BulkDensitySum += BulkDensity;
				cycleBuffer.MoistureSum += Moisture;
				cycleBuffer.TestWeightQSum += dataProvider.TestWeightQ;
				cycleBuffer.ChamberWeightSum += Weight;
				cycleBuffer.MoistureVoltageSum += AbsolulteMoistureVoltage - gateway.MoistureTareVoltage;
				cycleBuffer.AggregateCount++;

				// if no weight constraint failures, set subcycle as usable
				if (((Flags & (SubCycleFlags.MinimumWeightNotMet | SubCycleFlags.ChamberMinimumWeightNotMet)) == 0) || gateway.OverrideThreshold)
				{
					cycleBuffer.HasValidSubCycle = true;
				}
			}
		}

		/// <summary>
		/// Keeps "pending" readings taken by UpdatePre apart from the finalized values that Update
		/// publishes, together with the running sums fed by sub-cycles.
		/// </summary>
		public class CycleDataBuffer
		{
			[Flags]
			public enum CycleFlags
			{
				Flush = 1,
				Overflow = 2,
				MinimumWeightNotMet = 4
			}

			public float Weight { get; set; }

			public float UncompensatedWeight { get; set; }

			public float Moisture { get; set; }

			public float TestWeight { get; set; }

			public float BulkDensity { get; set; }

			public float ChamberWeight { get; set; }

			public float MoistureVoltage { get; set; }

			public float LoadCell1Voltage { get; set; }

			public float LoadCell2Voltage { get; set; }

			public float CPWEOP { get; set; }

			public float UPWEOP { get; set; }

			public float AccelerometerEOP { get; set; }

			public float PlotWeightQ { get; set; }

			public float TestWeightQ { get; set; }

			public CycleFlags Flags { get; set; }

			public bool IsRightObserver { get; set; }

			public byte PlotCounterL { get; set; }

			public byte Counter { get; set; }

			public byte LastCounter { get; set; }

			// pending values
			public float PendingWeight { get; set; }

			public float PendingUncompensatedWeight { get; set; }

			public float PendingLoadCell1Voltage { get; set; }

			public float PendingLoadCell2Voltage { get; set; }

			public float PendingCPWEOP { get; set; }

			public float PendingUPWEOP { get; set; }

			public float PendingAccelerometerEOP { get; set; }

			public float PendingPlotWeightQ { get; set; }

			public bool IsPendingCycleOverflowTripped { get; set; }

			// sums
			public float TestWeightSum { get; set; }

			public float BulkDensitySum { get; set; }

			public float MoistureSum { get; set; }

			public float TestWeightQSum { get; set; }

			public float ChamberWeightSum { get; set; }

			public float MoistureVoltageSum { get; set; }

			public int AggregateCount { get; set; }

			// flags
			public bool HasValidSubCycle { get; set; }

			/// <summary>
			/// Takes the whole-scale readings and the overflow state ahead of finalization. Update
			/// copies them later, so UpdatePre must run first or the previous cycle's pending
			/// values get published.
			/// </summary>
			public void UpdatePre(EmulatedGatewayModule gateway, bool isOverflowTrip)
			{
				var dataProvider = gateway.DataProvider;
				PendingWeight = dataProvider.Weight;
				PendingUncompensatedWeight = dataProvider.UncompensatedWeight;
				PendingLoadCell1Voltage = dataProvider.LoadCell1Voltage;
				PendingLoadCell2Voltage = dataProvider.LoadCell2Voltage;
				PendingCPWEOP = dataProvider.CPWEOP;
				PendingUPWEOP = dataProvider.UPWEOP;
				PendingAccelerometerEOP = dataProvider.AccelerometerEOP;
				PendingPlotWeightQ = dataProvider.PlotWeightQ;
				IsPendingCycleOverflowTripped = isOverflowTrip;
			}

			public void Update(EmulatedGatewayModule gateway)
			{
				var plotBuffer = gateway.DataAggregator.PlotData;

				// average statistics
				TestWeight = TestWeightSum / AggregateCount;
				BulkDensity = BulkDensitySum / AggregateCount;
				Moisture = MoistureSum / AggregateCount;
				TestWeightQ = TestWeightQSum / AggregateCount;
				ChamberWeight = ChamberWeightSum / AggregateCount;
				MoistureVoltage = MoistureVoltageSum / AggregateCount;

				// copy over pending data into finalized space
				Weight = PendingWeight;
				UncompensatedWeight = PendingUncompensatedWeight;
				LoadCell1Voltage = PendingLoadCell1Voltage;
				LoadCell2Voltage = PendingLoadCell2Voltage;
				CPWEOP = PendingCPWEOP;
				UPWEOP = PendingUPWEOP;
				AccelerometerEOP = PendingAccelerometerEOP;
				PlotWeightQ = PendingPlotWeightQ;

				// other data
				IsRightObserver = gateway.IsRightActive;
				PlotCounterL = (byte)(plotBuffer.Counter & 0xFF);
				LastCounter = Counter;
				// MinimumWeightNotMet is set when not one sub-cycle in this cycle passed its
				// weight checks.
				Flags = (gateway.Flushing ? CycleFlags.Flush : 0) |
						(IsPendingCycleOverflowTripped ? CycleFlags.Overflow : 0) |
						(!HasValidSubCycle ? CycleFlags.MinimumWeightNotMet : 0);

				// aggregate sums
				plotBuffer.WeightSum += Weight;
				plotBuffer.UncompensatedWeightSum += UncompensatedWeight;

				// only include this cycle if not under minimum harvest
				if ((Flags & CycleFlags.MinimumWeightNotMet) == 0)
				{
					plotBuffer.TestWeightSum += TestWeight;
					plotBuffer.BulkDensitySum += BulkDensity;
					plotBuffer.MoistureSum += Moisture;
					plotBuffer.AggregateCount++;
				}
			}
		}

		/// <summary>
		/// Plot-level totals and averages built from finalized cycles, plus tare check values and
		/// warnings.
		/// </summary>
		public class PlotDataBuffer
		{
			[Flags]
			public enum PlotFlags
			{
				WeightTareWarning = 1,
				TestWeightTareWarning = 2,
				MoistureTareWarning = 4,
				LevelDetectTareWarning = 8
			}

			public float Weight { get; set; }

			public float UncompensatedWeight { get; set; }

			public float Moisture { get; set; }

			public float TestWeight { get; set; }

			public float BulkDensity { get; set; }

			public float WeightTareCheck { get; set; }

			public float MoistureTareCheck { get; set; }

			public float TestWeightTareCheck { get; set; }

			public PlotFlags Flags { get; set; }

			public int Counter { get; set; }

			public int LastCounter { get; set; }

			public bool IsRightObserver { get; set; }

			// sums
			public float WeightSum { get; set; }

			public float UncompensatedWeightSum { get; set; }

			public float TestWeightSum { get; set; }

			public float BulkDensitySum { get; set; }

			public float MoistureSum { get; set; }

			public int AggregateCount { get; set; }

			public void Update(EmulatedGatewayModule gateway)
			{
				// "average" weights
				Weight = WeightSum;
				UncompensatedWeight = UncompensatedWeightSum;
				// Averaged over usable cycles only. If every cycle was under minimum,
				// AggregateCount is 0 and the results are NaN or infinity.
				TestWeight = TestWeightSum / AggregateCount;
				BulkDensity = BulkDensitySum / AggregateCount;
				Moisture = MoistureSum / AggregateCount;

				// chamber info
				IsRightObserver = gateway.IsRightActive;

				LastCounter = Counter;
			}

			/// <summary>
			/// Warning flags are only ever OR'd in here. BeginPlot does not clear them, so they
			/// persist until ResetPlotData replaces the buffer.
			/// </summary>
			public void UpdateTareCheck(EmulatedGatewayModule gateway)
			{
				WeightTareCheck = gateway.DataAggregator.TareCheckData.Weight;
				TestWeightTareCheck = gateway.DataAggregator.TareCheckData.TestWeight;
				MoistureTareCheck = gateway.DataAggregator.TareCheckData.Moisture;

				if (gateway.DataAggregator.TareCheckData.Flags.HasFlag(TareCheckBuffer.TareCheckFlags.WarnWeight))
				{
					Flags |= PlotFlags.WeightTareWarning;
				}

				if (gateway.DataAggregator.TareCheckData.Flags.HasFlag(TareCheckBuffer.TareCheckFlags.WarnTestWeight))
				{
					Flags |= PlotFlags.TestWeightTareWarning;
				}

				if (gateway.DataAggregator.TareCheckData.Flags.HasFlag(TareCheckBuffer.TareCheckFlags.WarnMoisture))
				{
					Flags |= PlotFlags.MoistureTareWarning;
				}

				if (gateway.DataAggregator.TareCheckData.Flags.HasFlag(TareCheckBuffer.TareCheckFlags.WarnLevelDetect))
				{
					Flags |= PlotFlags.LevelDetectTareWarning;
				}
			}
		}

		public TareCheckBuffer TareCheckData { get; private set; } = new TareCheckBuffer();

		public SubCycleBuffer LeftSubCycleData { get; private set; } = new SubCycleBuffer();

		public SubCycleBuffer RightSubCycleData { get; private set; } = new SubCycleBuffer();

		public CycleDataBuffer LeftCycleData { get; private set; } = new CycleDataBuffer();

		public CycleDataBuffer RightCycleData { get; private set; } = new CycleDataBuffer();

		public PlotDataBuffer LeftPlotData { get; private set; } = new PlotDataBuffer();

		public PlotDataBuffer RightPlotData { get; private set; } = new PlotDataBuffer();

		public DataAggregator(EmulatedGatewayModule gateway)
		{
			Gateway = gateway;
		}

		public EmulatedGatewayModule Gateway { get; }

		/// <summary>
		/// These selectors are re-evaluated on every access, so if IsRightActive changes between
		/// calls, later calls work on the other side's buffers.
		/// </summary>
		public SubCycleBuffer SubCycleData => Gateway.IsRightActive ? RightSubCycleData : LeftSubCycleData;

		public CycleDataBuffer CycleData => Gateway.IsRightActive ? RightCycleData : LeftCycleData;

		public PlotDataBuffer PlotData => Gateway.IsRightActive ? RightPlotData : LeftPlotData;

		/// <summary>
		/// Clears the active plot's sums and advances its counter, then restarts the cycle and
		/// sub-cycle counters for the new plot.
		/// </summary>
		public void BeginPlot()
		{
			// clear out plot data sums
			PlotData.WeightSum = 0;
			PlotData.UncompensatedWeightSum = 0;
			PlotData.TestWeightSum = 0;
			PlotData.BulkDensitySum = 0;
			PlotData.MoistureSum = 0;
			PlotData.AggregateCount = 0;

			if (Gateway.IsDoubleObserverDevice())
			{
				// On a double-observer device, left plots take odd numbers and right plots take
				// even ones. Left goes 0→1→3→5, and right goes 0→2→4.
				if (Gateway.IsRightActive || PlotData.Counter != 0)
				{
					PlotData.Counter += 2;
				}
				else
				{
					PlotData.Counter = 1;
				}
			}
			else
			{
				PlotData.Counter++;
			}

			CycleData.Counter = 0;
			SubCycleData.Counter = 0;
		}

		/// <summary>
		/// Clears the active cycle's sums and validity flag but leaves the pending values alone.
		/// The byte counters wrap from 255 to 0 in an unchecked context.
		/// </summary>
		public void BeginCycle()
		{
			CycleData.Flags = 0;
			CycleData.TestWeightSum = 0;
			CycleData.BulkDensitySum = 0;
			CycleData.MoistureSum = 0;
			CycleData.MoistureVoltageSum = 0;
			CycleData.TestWeightQSum = 0;
			CycleData.ChamberWeightSum = 0;
			CycleData.AggregateCount = 0;
			CycleData.HasValidSubCycle = false;

			CycleData.Counter ++;
			SubCycleData.Counter = 0;
		}

		public void BeginSubCycle()
		{
			SubCycleData.Flags = 0;
			SubCycleData.Counter ++;
		}

		/// <summary>
		/// The Reset methods replace the buffer instances rather than clearing them, so any
		/// reference held to an old buffer keeps stale data. Callers must read the properties again
		/// afterwards.
		/// </summary>
		public void ResetSubCycleData()
		{
			LeftSubCycleData = new SubCycleBuffer();
			RightSubCycleData = new SubCycleBuffer();
		}

		public void ResetCycleData()
		{
			LeftCycleData = new CycleDataBuffer();
			RightCycleData = new CycleDataBuffer();
		}

		public void ResetPlotData()
		{
			LeftPlotData = new PlotDataBuffer();
			RightPlotData = new PlotDataBuffer();
		}

		public void ResetTareCheckData()
		{
			TareCheckData = new TareCheckBuffer();
		}

		public void Reset()
		{
			ResetSubCycleData();
			ResetCycleData();
			ResetPlotData();
			ResetTareCheckData();
		}

		/// <summary>
		/// Each of these wrappers passes Gateway to the buffer for the side that is active at the
		/// time of the call.
		/// </summary>
		public void UpdateSubCycleData()
		{
			SubCycleData.Update(Gateway);
		}

		public void UpdateCycleData()
		{
			CycleData.Update(Gateway);
		}

		public void UpdatePreCycleData(bool isOverflowTrip)
		{
			CycleData.UpdatePre(Gateway, isOverflowTrip);
		}

		public void UpdatePlotData()
		{
			PlotData.Update(Gateway);
		}

		public void UpdatePlotTareCheckData()
		{
			PlotData.UpdateTareCheck(Gateway);
		}
	}
}
