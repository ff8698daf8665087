/*
 * Decodes a cycle dependency frame into slope, motion and an end-of-period byte, and stores each
 * one in the aggregator under its own key for the frame's cycle and observer. The frame's sync
 * value is recorded with the same restart rule as the other cycle handlers.
 */
using JS.Common;
using System;

namespace ELBELIA.Devices.VCG.Commands
{
    public class CycleDependenciesHandler : PlotDataHandler<VCGDevice>
    {
        public CycleDependenciesHandler(VCGDevice h2)
            : base(ELBELIA.Devices.VCG.VCG.Tpdo2.CycleDependencies, h2)
        {
        }

        /// <summary>
        /// Each member is a single bit, so several conditions can be combined in one status value.
        /// </summary>
        [Flags]
        public enum CycleDependencyFlags : int
        {
            None = 0,
            CompensatedPlotWeightInvalid = 1 << 0,
            UncompensatedPlotWeightInvalid = 1 << 1,
            AnalogModuleSupplyVoltageError = 1 << 2,
            ErraticSlopeAndMotion = 1 << 3,
            LoadCell1Bad = 1 << 4,
            LoadCell2Bad = 1 << 5,
            ErraticLoadCellData = 1 << 6,
            CanBusErrors = 1 << 7
        }

        public override GrainGageDataType DataType => GrainGageDataType.Final;

        public override bool Required => true;

        protected override void Parse(CanData data)
        {
            int observer = GetObserver(data);
            int flags = data.Data[1];
            // Slope is a 12-bit field: byte 2 gives the low eight bits and the low nibble of byte
            // 3 the top four. For example, 0xE8 with a nibble of 0x3 gives 1000, which scales to
            // 1.0.
            double slope = (short)(data.Data[2] + (data.Data[3].GetLowNibble() << 8)) / 1000.0;
            // Motion uses the high nibble of byte 3 as its low four bits and byte 4 as its upper
            // eight bits, also scaled by 1/1000.
            double motion = (short)(data.Data[3].GetHighNibble() + (data.Data[4] << 4)) / 1000.0;
            int eop = data.Data[5];

            var syncValue = data.Data.ToUInt16(6, Endianness.Little);
            int cycleNumber = data.Data[7];
            if (cycleNumber == 0 && syncValue != 0) syncValue = 0; //Handles manager restart.

            SyncValue = syncValue;

            // Slope is stored under QValuePw and motion under QValueTw.
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.QValuePw, cycleNumber, observer, slope);
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.QValueTw, cycleNumber, observer, motion);
            H2.GrainMeasurementAggregator.AddCycleData(Tpdo2.AccelEop, cycleNumber, observer, eop);

        }
    }
}
