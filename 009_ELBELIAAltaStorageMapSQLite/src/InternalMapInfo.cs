/*
 * Maps the map's settings to and from a single row of the SQLite "MapInfo" table. FromMapInfo
 * flattens a MapInfo, including its MapSize and StartPlotPosition, into scalar columns, and
 * ToMapInfo rebuilds those nested values from the columns. Some columns hold a MapInfo property
 * under another name: AlleyDepth holds AlleyLength, PlotDepth holds PlotLength, StartingStdPlotId
 * holds StartingPlotIdentifier and Type holds MapType.
 */
using System;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    [Table("MapInfo")]
    internal class InternalMapInfo
    {
        public double AlleyDepth { get; set; }

        [MaxLength(200)]
        public string Description { get; set; }

        /// <summary>
        /// FromMapInfo sets this to 1 for every map, so each converted map carries the same key.
        /// ToMapInfo does not pass it back.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        public int PlotsPerRep { get; set; }

        public int PlotIncrement { get; set; }

        public double PlotDepth { get; set; }

        public double PlotWidth { get; set; }

        public int RangeIncrement { get; set; }

        public int RangesDeep { get; set; }

        public int RepIncrement { get; set; }

        public int RowIncrement { get; set; }

        public int RowsWide { get; set; }

        public int StartRange { get; set; }

        public int StartRow { get; set; }

        public int StartingStdPlotId { get; set; }

        public MapType Type { get; set; }

        public LayoutPattern LayoutPattern { get; set; }

        public PatternDirection PatternDirection { get; set; }

        public static InternalMapInfo FromMapInfo(MapInfo mapInfo)
        {
            // RangesDeep and RowsWide are read from MapSize, and StartRange and StartRow from
            // StartPlotPosition. Every other column copies one MapInfo property.
            return new InternalMapInfo
            {
                Id = 1,
                Name = mapInfo.Name,
                AlleyDepth = mapInfo.AlleyLength,
                Description = mapInfo.Description,
                LayoutPattern = mapInfo.LayoutPattern,
                PatternDirection = mapInfo.PatternDirection,
                PlotDepth = mapInfo.PlotLength,
                PlotIncrement = mapInfo.PlotIncrement,
                PlotWidth = mapInfo.PlotWidth,
                PlotsPerRep = mapInfo.PlotsPerRep,
                RangeIncrement = mapInfo.RangeIncrement,
                RangesDeep = mapInfo.MapSize.RangesDeep,
                RepIncrement = mapInfo.RepIncrement,
                RowIncrement = mapInfo.RowIncrement,
                RowsWide = mapInfo.MapSize.RowsWide,
                StartRange = mapInfo.StartPlotPosition.Range,
                StartRow = mapInfo.StartPlotPosition.Row,
                StartingStdPlotId = mapInfo.StartingPlotIdentifier,
                Type = mapInfo.MapType
            };
        }

        public MapInfo ToMapInfo()
        {
            // Name, size and start position go through the MapInfo constructor and the rest
            // through initializers. Id is not handed over, so it is not part of the rebuilt
            // MapInfo.
            return new MapInfo(
                Name,
                new MapSize(RangesDeep, RowsWide),
                new PlotPosition(StartRange, StartRow))
            {
                AlleyLength = AlleyDepth,
                Description = Description,
                LayoutPattern = LayoutPattern,
                MapType = Type,
                PatternDirection = PatternDirection,
                PlotLength = PlotDepth,
                PlotIncrement = PlotIncrement,
                PlotWidth = PlotWidth,
                PlotsPerRep = PlotsPerRep,
                RangeIncrement = RangeIncrement,
                RepIncrement = RepIncrement,
                RowIncrement = RowIncrement,
                StartingPlotIdentifier = StartingStdPlotId
            };
        }
    }
}
