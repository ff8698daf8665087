/*
 * Converts between MapInfo objects and MapInfo table rows: grid size, starting plot position,
 * numbering increments, layout pattern and direction, base-line coordinates and plot dimensions.
 * ConvertRecord reads each column by ordinal and rebuilds the nested MapSize and PlotPosition
 * values. FillRecord flattens them back into separate columns. Enum-valued fields are stored as
 * 16-bit integers. Ordinals 15 to 20 are neither read nor written here.
 */
using System;
using System.Data;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class MapInfoTableMapper
    {
        public static readonly string TableName = "MapInfo";

        /// <summary>
        /// Column positions in the MapInfo row. Both directions use them, so any change in the
        /// table's column order needs a matching change here.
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
            string name = DbDataHandler.GetString(NameOrdinal, record);
            string description = DbDataHandler.GetString(DescriptionOrdinal, record);
            // Enum.ToObject accepts numbers that are not defined members, so an out-of-range
            // stored value comes back as an undefined MapType, LayoutPattern or PatternDirection
            // rather than raising an error.
            MapType mapType = (MapType)Enum.ToObject(typeof(MapType), DbDataHandler.GetInt16(TypeOrdinal, record));
            int rowsWide = DbDataHandler.GetInt32(RowsWideOrdinal, record);
            int rangesDeep = DbDataHandler.GetInt32(RangesDeepOrdinal, record);
            int rowIncrement = DbDataHandler.GetInt32(RowIncrementOrdinal, record);
            int rangeIncrement = DbDataHandler.GetInt32(RangeIncrementOrdinal, record);
            int startRange = DbDataHandler.GetInt32(StartRangeOrdinal, record);
            int startRow = DbDataHandler.GetInt32(StartRowOrdinal, record);
            int plotsPerRep = DbDataHandler.GetInt32(PlotsPerRepOrdinal, record);
            int startingPlotIdentifier = DbDataHandler.GetInt32(StartingStdPlotIdOrdinal, record);
            int repIncrement = DbDataHandler.GetInt32(RepIncrementOrdinal, record);
            int plotIncrement = DbDataHandler.GetInt32(PlotIncrementOrdinal, record);
            LayoutPattern layoutPattern = (LayoutPattern)Enum.ToObject(typeof(LayoutPattern), DbDataHandler.GetInt16(LayoutPatternOrdinal, record));
            PatternDirection patternDirection = (PatternDirection)Enum.ToObject(typeof(PatternDirection), DbDataHandler.GetInt16(PatternDirectionOrdinal, record));
            double baseLeftLatitude = DbDataHandler.GetDouble(BaseLeftLatitudeOrdinal, record);
            double baseLeftLongitude = DbDataHandler.GetDouble(BaseLeftLongitudeOrdinal, record);
            double baseRightLatitude = DbDataHandler.GetDouble(BaseRightLatitudeOrdinal, record);
            double baseRightLongitude = DbDataHandler.GetDouble(BaseRightLongitudeOrdinal, record);
            double plotWidth = DbDataHandler.GetDouble(PlotWidthOrdinal, record);
            // The Depth columns carry the length properties: PlotDepth becomes PlotLength and
            // AlleyDepth becomes AlleyLength, mirrored in FillRecord.
            double plotLength = DbDataHandler.GetDouble(PlotDepthOrdinal, record);
            double alleyLength = DbDataHandler.GetDouble(AlleyDepthOrdinal, record);
            // MapSize takes ranges before rows, and PlotPosition takes range before row. For
            // example, a grid 12 rows wide and 40 ranges deep starting at range 1, row 3 is built
            // as MapSize(40, 12) and PlotPosition(1, 3).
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
        /// Checks for a non-null record, a non-null map info and a non-empty name, in that order,
        /// before any column is written. MapSize and StartPlotPosition must also be set, since
        /// their members are read directly.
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
            if (string.IsNullOrEmpty(mapInfo.Name))
            {
                throw new ArgumentException("The map info name cannot be null.");
            }
            record.SetString(NameOrdinal, mapInfo.Name);
            record.SetString(DescriptionOrdinal, mapInfo.Description);
            // Enum values are narrowed to short to fit the 16-bit columns, and ConvertRecord reads
            // them back with GetInt16.
            record.SetInt16(TypeOrdinal, (short)mapInfo.MapType);
            record.SetInt32(RowsWideOrdinal, mapInfo.MapSize.RowsWide);
            record.SetInt32(RangesDeepOrdinal, mapInfo.MapSize.RangesDeep);
            record.SetInt32(RowIncrementOrdinal, mapInfo.RowIncrement);
            record.SetInt32(RangeIncrementOrdinal, mapInfo.RangeIncrement);
            record.SetInt32(StartRangeOrdinal, mapInfo.StartPlotPosition.Range);
            record.SetInt32(StartRowOrdinal, mapInfo.StartPlotPosition.Row);
            record.SetInt32(PlotsPerRepOrdinal, mapInfo.PlotsPerRep);
            record.SetInt32(StartingStdPlotIdOrdinal, mapInfo.StartingPlotIdentifier);
            record.SetInt32(RepIncrementOrdinal, mapInfo.RepIncrement);
            record.SetInt32(PlotIncrementOrdinal, mapInfo.PlotIncrement);
            record.SetInt16(LayoutPatternOrdinal, (short)mapInfo.LayoutPattern);
            record.SetInt16(PatternDirectionOrdinal, (short)mapInfo.PatternDirection);
            // Coordinates and dimensions are stored as doubles with no rounding.
            record.SetDouble(BaseLeftLatitudeOrdinal, mapInfo.BaseLeftLatitude);
            record.SetDouble(BaseLeftLongitudeOrdinal, mapInfo.BaseLeftLongitude);
            record.SetDouble(BaseRightLatitudeOrdinal, mapInfo.BaseRightLatitude);
            record.SetDouble(BaseRightLongitudeOrdinal, mapInfo.BaseRightLongitude);
            record.SetDouble(PlotWidthOrdinal, mapInfo.PlotWidth);
            record.SetDouble(PlotDepthOrdinal, mapInfo.PlotLength);
            record.SetDouble(AlleyDepthOrdinal, mapInfo.AlleyLength);
        }
    }
}
