/*
 * Holds one recorded value for a plot and a descriptor as a row. Each typed constructor fills one
 * of four columns: NumericData, DecimalData, StringData or DateTimeData. The unique "DataKey"
 * index spans PlotId, DescriptorName, RepId and Cycle. The row does not record which column is in
 * use, so the reader must pass the descriptor's DataType to ToIdentifierData or ToTraitData to
 * pick the matching one. PlotId is the packed range/row number from InternalPlot.
 */
using System;
using ELBELIA.Alta.Map;
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    internal class PlotData
    {
        /// <summary>
        /// Cycle used by every constructor when none is given.
        /// </summary>
        public const int TotalCycle = 0;

        public PlotData()
        {
            // Local time of construction. ToTraitData copies it onto the result.
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// All four value columns stay null with this overload.
        /// </summary>
        internal PlotData(int plotId, string descriptorName, int cycle = TotalCycle, DateTime? repId = null)
            : this()
        {
            DescriptorName = descriptorName;
            Cycle = cycle;
            RepId = repId;
            PlotId = plotId;
        }

        internal PlotData(int plotId, string descriptorName, string data, int cycle = TotalCycle, DateTime? repId = null)
            : this()
        {
            DescriptorName = descriptorName;
            StringData = data;
            Cycle = cycle;
            RepId = repId;
            PlotId = plotId;
        }

        internal PlotData(int plotId, string descriptorName, int data, int cycle = TotalCycle, DateTime? repId = null)
            : this()
        {
            DescriptorName = descriptorName;
            NumericData = data;
            Cycle = cycle;
            RepId = repId;
            PlotId = plotId;
        }

        internal PlotData(int plotId, string descriptorName, double data, int cycle = TotalCycle, DateTime? repId = null)
            : this()
        {
            DescriptorName = descriptorName;
            DecimalData = data;
            Cycle = cycle;
            RepId = repId;
            PlotId = plotId;
        }

        internal PlotData(int plotId, string descriptorName, DateTime data, int cycle = TotalCycle, DateTime? repId = null)
            : this()
        {
            DescriptorName = descriptorName;
            DateTimeData = data;
            Cycle = cycle;
            RepId = repId;
            PlotId = plotId;
        }

        /// <summary>
        /// In SQLite, NULLs count as distinct within a unique index. For that reason, rows whose
        /// RepId or Cycle is null are never treated as duplicates of each other by this index.
        /// </summary>
        [Indexed(Name = "DataKey", Order = 4, Unique = true)]
        public int? Cycle { get; set; }

        public DateTime? DateTimeData { get; set; }

        public double? DecimalData { get; set; }

        [Indexed(Name = "DataKey", Order = 2, Unique = true)]
        public string DescriptorName { get; set; }

        /// <summary>
        /// ToTraitData reads null and false alike, and only true marks the result as exported.
        /// </summary>
        [Indexed]
        public bool? Exported { get; set; }

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int? NumericData { get; set; }

        [Indexed(Name = "DataKey", Order = 1, Unique = true)]
        public int PlotId { get; set; }

        [Indexed(Name = "DataKey", Order = 3, Unique = true)]
        public DateTime? RepId { get; set; }

        [MaxLength(500)]
        public string StringData { get; set; }

        public DateTime TimeStamp { get; set; }

        public IdentifierData ToIdentifierData(DataType descriptorType)
        {
            // The plot part is decoded from PlotId, e.g. 30012 becomes range 3, row 12.
            var dataKey = new IdentifierDataKey(DescriptorName, InternalPlot.GetPlotKey(PlotId));

            // Null values pass through unchanged here, unlike ToTraitData, which substitutes
            // defaults.
            switch (descriptorType)
            {
                case DataType.Int:
                    return new IdentifierData(dataKey, NumericData, DataType.Int);
                case DataType.Float:
                    return new IdentifierData(dataKey, DecimalData, DataType.Float);
                case DataType.DateTime:
                    return new IdentifierData(dataKey, DateTimeData, DataType.DateTime);
                case DataType.String:
                    return new IdentifierData(dataKey, StringData, DataType.String);
                default:
                    // Any DataType outside the four handled values throws.
                    throw new ArgumentOutOfRangeException("dataType");
            }
        }

        public TraitData ToTraitData(DataType descriptorType)
        {
            TraitData result;
            switch (descriptorType)
            {
                case DataType.Int:
                    // Missing values become defaults: 0 for Int and Float, default(DateTime) for
                    // DateTime. A null StringData stays null.
                    result = TraitData.Create(InternalPlot.GetPlotKey(PlotId), DescriptorName, RepId, NumericData.GetValueOrDefault());
                    break;
                case DataType.Float:
                    result = TraitData.Create(InternalPlot.GetPlotKey(PlotId), DescriptorName, RepId, DecimalData.GetValueOrDefault());
                    break;
                case DataType.DateTime:
                    result = TraitData.Create(InternalPlot.GetPlotKey(PlotId), DescriptorName, RepId, DateTimeData.GetValueOrDefault());
                    break;
                case DataType.String:
                    result = TraitData.Create(InternalPlot.GetPlotKey(PlotId), DescriptorName, RepId, StringData);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("descriptorType");
            }
            
            if (Exported.HasValue)
            {
                if(Exported.Value)
                    result.MarkAsExported();
            }
            // Replaces the result's timestamp with the one stored in the row.
            result.OverrideTimeStamp(TimeStamp);
            return result;
        }
    }
}
