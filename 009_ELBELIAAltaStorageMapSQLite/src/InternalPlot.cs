/*
 * Stores one field plot per row of the SQLite "Plot" table and converts it to and from the Plot
 * model. The primary key packs range and row into one integer as range*10000 + row, and the unique
 * "RangeRow" index allows only one row per position. GetId and GetPlotKey expose that packing, so
 * PlotData can refer to a plot by its number. Zero counts and sequence numbers are written as null
 * and read back as zero, and the per-cycle sub-sample counts are kept as a JSON string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    [Table("Plot")]
    internal class InternalPlot
    {
        /// <summary>
        /// Parameterless so the SQLite library can create instances when it reads rows.
        /// </summary>
        public InternalPlot()
        {
        }

        /// <summary>
        /// Id follows the packing, e.g. range 3, row 12 gives 30012. The three indexed counters
        /// start at 0, not null.
        /// </summary>
        internal InternalPlot(int range, int row)
        {
            Id = GetId(range, row);
            Range = range;
            Row = row;
            // ReSharper disable VirtualMemberCallInConstructor
            HarvestSequenceNumber = 0;
            NoteTakingSequenceNumber = 0;
            Observer = 0;
            // ReSharper restore VirtualMemberCallInConstructor            
        }

        /// <summary>
        /// Splits a packed id back into its parts, e.g. 30012 gives range 3 (30012/10000) and row
        /// 12 (30012%10000). The split matches the packing only while the row lies between 0 and
        /// 9999.
        /// </summary>
        public InternalPlot(int plotId)
        {
            Id = plotId;
            Range = GetRangeFromId(plotId);
            Row = GetRowFromId(plotId);
            // ReSharper disable VirtualMemberCallInConstructor
            HarvestSequenceNumber = 0;
            NoteTakingSequenceNumber = 0;
            Observer = 0;
            // ReSharper restore VirtualMemberCallInConstructor
        }

        public int? Cycles { get; set; }

        public int? FlushCycles { get; set; }

        /// <summary>
        /// Null here stands for 0 in Plot, because FromPlot writes null for zero and ToPlot turns
        /// null back into 0.
        /// </summary>
        [Indexed]
        public int? HarvestSequenceNumber { get; set; }

        [PrimaryKey]
        public int Id { get; set; }

        [Indexed]
        public int? NoteTakingSequenceNumber { get; set; }

        /// <summary>
        /// FromPlot copies Observer without the zero-to-null step, but ToPlot still reads null as
        /// 0.
        /// </summary>
        [Indexed]
        public int? Observer { get; set; }

        /// <summary>
        /// Together with Row, this forms a unique index, so inserting a second plot at the same
        /// range and row fails.
        /// </summary>
        [Indexed(Name = "RangeRow", Order = 1, Unique = true)]
        public int Range { get; set; }

        [Indexed(Name = "RangeRow", Order = 2, Unique = true)]
        public int Row { get; set; }

        private static int GetRangeFromId(int id)
        {
            return id/10000;
        }

        private static int GetRowFromId(int id)
        {
            return id%10000;
        }

        public PlotStatus Status { get; set; }

        /// <summary>
        /// JSON text of Plot.CycleSubSampleCount, which is read back as a Dictionary&lt;int,
        /// int&gt;.
        /// </summary>
        public string SerializedCycleSubSampleCount { get; set; }

        public static InternalPlot FromPlot(Plot plot)
        {
            // The key comes from the position through GetId. A Cycles value of 0 is stored as null
            // and 4 is stored as 4, and FlushCycles and both sequence numbers follow the same
            // rule.
            return new InternalPlot(plot.Position.Range, plot.Position.Row)
            {
                Cycles = plot.Cycles == 0 ? null : (int?) plot.Cycles,
                FlushCycles = plot.FlushCycles == 0 ? null : (int?) plot.FlushCycles,
                HarvestSequenceNumber = plot.HarvestSequenceNumber == 0 ? null : (int?) plot.HarvestSequenceNumber,                
                NoteTakingSequenceNumber =
                    plot.NoteTakingSequenceNumber == 0 ? null : (int?) plot.NoteTakingSequenceNumber,
                Observer = plot.Observer,
                Status = plot.Status,
                SerializedCycleSubSampleCount = JsonConvert.SerializeObject(plot.CycleSubSampleCount)
            };
        }

        public Plot ToPlot()
        {
            var plot = new Plot(Range, Row)
            {
                Cycles = Cycles ?? 0,
                FlushCycles = FlushCycles ?? 0,
                HarvestSequenceNumber = HarvestSequenceNumber ?? 0,
                NoteTakingSequenceNumber = NoteTakingSequenceNumber ?? 0,
                Observer = Observer ?? 0,
                Status = Status
            };

            // A null or empty string leaves CycleSubSampleCount at whatever the Plot constructor
            // set.
            if (!string.IsNullOrEmpty(SerializedCycleSubSampleCount))
            {
                plot.CycleSubSampleCount =
                    JsonConvert.DeserializeObject<Dictionary<int, int>>(SerializedCycleSubSampleCount);
            }

            return plot;
        }

        public static int GetId(PlotPosition position)
        {
            return GetId(position.Range, position.Row);
        }

        public static int GetId(PlotKey plotKey)
        {
            return GetId(plotKey.PlotRange, plotKey.PlotRow);
        }

        /// <summary>
        /// Inverse of GetRangeFromId and GetRowFromId, e.g. range 3, row 12 gives 30012.
        /// </summary>
        private static int GetId(int range, int row)
        {
            return range*10000 + row;
        }

        /// <summary>
        /// Decodes a stored PlotId, e.g. 30012 gives a PlotKey of range 3, row 12.
        /// </summary>
        public static PlotKey GetPlotKey(int id)
        {
            return new PlotKey(GetRangeFromId(id), GetRowFromId(id));
        }
    }
}
