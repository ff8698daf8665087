/*
 * Converts between Plot objects and rows of the Plot table, where each row has a Guid id and is
 * located by range, row, sub-range and sub-row. FillRecord writes only the position, status and
 * coordinates. The counters, sequence numbers and observer are written one at a time through the
 * Set* methods, and the id only through the overload that takes it. GetPlotKey reads the four
 * position columns without building a whole Plot.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using ELBELIA.Alta.Map;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class PlotTableMapper
    {
        public static readonly string PlotPositionIndex = "IDX_Plot_Position";

        public static readonly string PrimaryKey = "PK_Plot_Id";

        public static readonly string HarvestSequenceNumberIndex = "IDX_Plot_Sequence_Number";

        public static readonly string NoteTakingSequenceNumberIndex = "IDX_Plot_NoteTakingSequence_Number";

        public static readonly string TableName = "Plot";

        /// <summary>
        /// Column positions in the Plot row; every read and write here depends on them matching the
        /// table's column order.
        /// </summary>
        private const int CycleCountOrdinal = 9;

        private const int FlushCountOrdinal = 10;

        private const int HarvestSequenceNumberOrdinal = 8;

        private const int IdOrdinal = 0;

        private const int LatitudeOrdinal = 6;

        private const int LongitudeOrdinal = 7;

        private const int NoteTakingSequenceNumberOrdinal = 12;

        private const int ObserverOrdinal = 11;

        private const int RangeOrdinal = 1;

        private const int RowOrdinal = 2;

        private const int StatusOrdinal = 5;

        private const int SubRangeOrdinal = 3;

        private const int SubRowOrdinal = 4;

        /// <summary>
        /// Reads every column except the id into a new Plot. The status is decoded with
        /// Enum.ToObject, which allows undefined values, and the observer column is read as a
        /// 16-bit value and widened to int.
        /// </summary>
        public Plot ConvertRecord(IDataRecord record)
        {
            int range = DbDataHandler.GetInt32(RangeOrdinal, record);
            int row = DbDataHandler.GetInt32(RowOrdinal, record);
            int subRange = DbDataHandler.GetInt32(SubRangeOrdinal, record);
            int subRow = DbDataHandler.GetInt32(SubRowOrdinal, record);
            PlotStatus status = (PlotStatus)Enum.ToObject(typeof(PlotStatus), DbDataHandler.GetInt16(StatusOrdinal, record));
            double latitude = DbDataHandler.GetDouble(LatitudeOrdinal, record);
            double longitude = DbDataHandler.GetDouble(LongitudeOrdinal, record);
            int harvestSequenceNumber = DbDataHandler.GetInt32(HarvestSequenceNumberOrdinal, record);
            int cycles = DbDataHandler.GetInt32(CycleCountOrdinal, record);
            int flushCycles = DbDataHandler.GetInt32(FlushCountOrdinal, record);
            int observer = DbDataHandler.GetInt16(ObserverOrdinal, record);
            int noteTakingSequenceNumber = DbDataHandler.GetInt32(NoteTakingSequenceNumberOrdinal, record);
            Plot plot = new Plot(range, row, subRange, subRow)
            {
                Status = status,
                Latitude = latitude,
                Longitude = longitude,
                HarvestSequenceNumber = harvestSequenceNumber,
                Cycles = cycles,
                FlushCycles = flushCycles,
                Observer = observer,
                NoteTakingSequenceNumber = noteTakingSequenceNumber
            };
            return plot;
        }

        /// <summary>
        /// Checks record, plot and plot.Position, in that order, before writing. A missing
        /// SubPosition is stored as sub-range 0 and sub-row 0, e.g. a plot at range 4, row 7 with
        /// no sub-position is written as 4, 7, 0, 0. The counter, sequence, observer and id columns
        /// are left as they are.
        /// </summary>
        public void FillRecord(ISettableRecord record, Plot plot)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }
            if (plot.Position == null)
            {
                throw new ArgumentException("The plot's position cannot be null.");
            }
            record.SetInt32(RangeOrdinal, plot.Position.Range);
            record.SetInt32(RowOrdinal, plot.Position.Row);
            record.SetInt32(SubRangeOrdinal, plot.SubPosition == null ? 0 : plot.SubPosition.Range);
            record.SetInt32(SubRowOrdinal, plot.SubPosition == null ? 0 : plot.SubPosition.Row);
            record.SetInt16(StatusOrdinal, (short)plot.Status);
            record.SetDouble(LatitudeOrdinal, plot.Latitude);
            record.SetDouble(LongitudeOrdinal, plot.Longitude);
        }

        /// <summary>
        /// Writes the id, then delegates to the two-argument FillRecord, which repeats the null
        /// checks and adds the position check. The checks here run first, so a null record fails
        /// before SetGuid.
        /// </summary>
        public void FillRecord(ISettableRecord record, Plot plot, Guid plotId)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }
            record.SetGuid(IdOrdinal, plotId);
            FillRecord(record, plot);
        }

        public int GetCycleCount(IDataRecord record)
        {
            return DbDataHandler.GetInt32(CycleCountOrdinal, record);
        }

        public int GetFlushCount(IDataRecord record)
        {
            return DbDataHandler.GetInt32(FlushCountOrdinal, record);
        }

        /// <summary>
        /// These sequence-number getters return null when the column holds a database null, whereas
        /// ConvertRecord reads the same columns as plain Int32 values.
        /// </summary>
        public int? GetHarvestSequenceNumber(IDataRecord record)
        {
            return DbDataHandler.GetNullableInt32(HarvestSequenceNumberOrdinal, record);
        }

        public int? GetNoteTakingSequenceNumber(IDataRecord record)
        {
            return DbDataHandler.GetNullableInt32(NoteTakingSequenceNumberOrdinal, record);
        }

        public int GetObserver(IDataRecord record)
        {
            return DbDataHandler.GetInt16(ObserverOrdinal, record);
        }

        public Guid? GetPlotId(IDataRecord record)
        {
            return DbDataHandler.GetNullableGuid(IdOrdinal, record);
        }

        /// <summary>
        /// Builds the key from the same four position columns FillRecord writes, so a plot stored
        /// without a sub-position yields a key with sub-range and sub-row 0.
        /// </summary>
        public PlotKey GetPlotKey(IDataRecord record)
        {
            int range = DbDataHandler.GetInt32(RangeOrdinal, record);
            int row = DbDataHandler.GetInt32(RowOrdinal, record);
            int subRange = DbDataHandler.GetInt32(SubRangeOrdinal, record);
            int subRow = DbDataHandler.GetInt32(SubRowOrdinal, record);
            return new PlotKey(range, row, subRange, subRow);
        }

        public void SetCycleCount(ISettableRecord record, int cycleCount)
        {
            record.SetInt32(CycleCountOrdinal, cycleCount);
        }

        public void SetFlushCount(ISettableRecord record, int flushCount)
        {
            record.SetInt32(FlushCountOrdinal, flushCount);
        }

        public void SetHarvestSequenceNumber(ISettableRecord record, int sequenceNumber)
        {
            record.SetInt32(HarvestSequenceNumberOrdinal, sequenceNumber);
        }

        public void SetNoteTakingSequenceNumber(ISettableRecord record, int sequenceNumber)
        {
            record.SetInt32(NoteTakingSequenceNumberOrdinal, sequenceNumber);
        }

        /// <summary>
        /// The observer is cast to short for the 16-bit column. In an unchecked context, a value
        /// outside -32768 to 32767 wraps, e.g. 40000 is stored as -25536.
        /// </summary>
        public void SetObserver(ISettableRecord record, int observer)
        {
            record.SetInt16(ObserverOrdinal, (short)observer);
        }
    }
}
