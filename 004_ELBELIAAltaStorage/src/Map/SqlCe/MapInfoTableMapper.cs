using System;
using System.Data;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Maps the single map layout row: grid size, numbering increments, layout pattern and
    /// base-line coordinates.
    /// </summary>
    public class MapInfoTableMapper
    {
        public static readonly string TableName = "MapInfo";

        /// <summary>
        /// Ordinals 15 to 20 are not read or written by this mapper; the coordinate and size
        /// columns start at 21.
        /// </summary>
        private const int AlleyDepthOrdinal = 27;

        private const int BaseLeftLatitudeOrdinal = 21;

        private const int BaseLeftLongitudeOrdinal = 22;

        private const int BaseRightLatitudeOrdinal = 23;

        private const int BaseRightLongitudeOrdinal = 24;

        private const int DescriptionOrdinal = 1;

        private const int LayoutPatternOrdinal = 13;

        private const int NameOrdinal = 0;

        private const int PatternDirectionOrdinal = 14;

        private const int PlotDepthOrdinal = 26;

        private const int PlotIncrementOrdinal = 12;

        private const int PlotWidthOrdinal = 25;

        private const int PlotsPerRepOrdinal = 9;

        private const int RangeIncrementOrdinal = 6;

        private const int RangesDeepOrdinal = 4;

        private const int RepIncrementOrdinal = 11;

        private const int RowIncrementOrdinal = 5;

        private const int RowsWideOrdinal = 3;

        private const int StartRangeOrdinal = 7;

        private const int StartRowOrdinal = 8;

        private const int StartingStdPlotIdOrdinal = 10;

        private const int TypeOrdinal = 2;

        public MapInfo ConvertRecord(IDataRecord record)
        {
            string name = DbDataHandler.GetString(0, record);
            string description = DbDataHandler.GetString(1, record);
            // Enum values are stored as 16-bit integers and converted without range checks.
            MapType mapType = (MapType)Enum.ToObject(typeof(MapType), DbDataHandler.GetInt16(2, record));
            int rowsWide = DbDataHandler.GetInt32(3, record);
            int rangesDeep = DbDataHandler.GetInt32(4, record);
            int rowIncrement = DbDataHandler.GetInt32(5, record);
            int rangeIncrement = DbDataHandler.GetInt32(6, record);
            int startRange = DbDataHandler.GetInt32(7, record);
            int startRow = DbDataHandler.GetInt32(8, record);
            int plotsPerRep = DbDataHandler.GetInt32(9, record);
            int startingPlotIdentifier = DbDataHandler.GetInt32(10, record);
            int repIncrement = DbDataHandler.GetInt32(11, record);
            int plotIncrement = DbDataHandler.GetInt32(12, record);
            LayoutPattern layoutPattern = (LayoutPattern)Enum.ToObject(typeof(LayoutPattern), DbDataHandler.GetInt16(13, record));
            PatternDirection patternDirection = (PatternDirection)Enum.ToObject(typeof(PatternDirection), DbDataHandler.GetInt16(14, record));
            double baseLeftLatitude = DbDataHandler.GetDouble(21, record);
            double baseLeftLongitude = DbDataHandler.GetDouble(22, record);
            double baseRightLatitude = DbDataHandler.GetDouble(23, record);
            double baseRightLongitude = DbDataHandler.GetDouble(24, record);
            double plotWidth = DbDataHandler.GetDouble(25, record);
            double plotLength = DbDataHandler.GetDouble(26, record);
            double alleyLength = DbDataHandler.GetDouble(27, record);
            // MapSize takes ranges before rows while the table holds rows at 3 and ranges at 4;
            // swapping either order transposes the map.
            MapInfo mapInfo = new MapInfo(name, new MapSize(rangesDeep, rowsWide), new PlotPosition(startRange, startRow))
            {
                Description = description,
                AlleyLength = alleyLength,
                BaseLeftLatitude = baseLeftLatitude,
                BaseLeftLongitude = baseLeftLongitude,
                BaseRightLatitude = baseRightLatitude,
                BaseRightLongitude = baseRightLongitude,
                LayoutPattern = layoutPattern,
                MapType = mapType,
                PatternDirection = patternDirection,
                PlotLength = plotLength,
                PlotIncrement = plotIncrement,
                PlotWidth = plotWidth,
                PlotsPerRep = plotsPerRep,
                RangeIncrement = rangeIncrement,
                RepIncrement = repIncrement,
                RowIncrement = rowIncrement,
                StartingPlotIdentifier = startingPlotIdentifier
            };
            return mapInfo;
        }

        /// <summary>
        /// Writes every mapped column, so it serves for both inserting and replacing the row.
        /// </summary>
        public void FillRecord(ISettableRecord record, MapInfo mapInfo)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }
            if (mapInfo == null)
            {
                throw new ArgumentNullException("mapInfo");
            }
            // An empty name is rejected as well as null.
            if (string.IsNullOrEmpty(mapInfo.Name))
            {
                throw new ArgumentException("The map info name cannot be null.");
            }
            record.SetString(0, mapInfo.Name);
            record.SetString(1, mapInfo.Description);
            record.SetInt16(2, (short)mapInfo.MapType);
            record.SetInt32(3, mapInfo.MapSize.RowsWide);
            record.SetInt32(4, mapInfo.MapSize.RangesDeep);
            record.SetInt32(5, mapInfo.RowIncrement);
            record.SetInt32(6, mapInfo.RangeIncrement);
            // Start position is stored range first at 7, row at 8, matching the read order in
            // ConvertRecord.
            record.SetInt32(7, mapInfo.StartPlotPosition.Range);
            record.SetInt32(8, mapInfo.StartPlotPosition.Row);
            record.SetInt32(9, mapInfo.PlotsPerRep);
            record.SetInt32(10, mapInfo.StartingPlotIdentifier);
            record.SetInt32(11, mapInfo.RepIncrement);
            record.SetInt32(12, mapInfo.PlotIncrement);
            record.SetInt16(13, (short)mapInfo.LayoutPattern);
            record.SetInt16(14, (short)mapInfo.PatternDirection);
            record.SetDouble(21, mapInfo.BaseLeftLatitude);
            record.SetDouble(22, mapInfo.BaseLeftLongitude);
            record.SetDouble(23, mapInfo.BaseRightLatitude);
            record.SetDouble(24, mapInfo.BaseRightLongitude);
            record.SetDouble(25, mapInfo.PlotWidth);
            record.SetDouble(26, mapInfo.PlotLength);
            record.SetDouble(27, mapInfo.AlleyLength);
        }
    }
}
