/*
 * Describes a map's plot bounds by range and row, with its name, size and type. The main
 * constructor places the map at range 1, row 1 and sets each end by adding the size to the start,
 * and SetMapBounds can overwrite all four bounds later. AttachSubmap builds a nested context from
 * a submap's start and end positions and keeps both that context and the SubMapInfo. Equality and
 * the hash cover bounds, name, type, size and the attached submap context, but not Identifier or
 * SubMapInfo.
 */
using ELBELIA.Alta.Map;
using JetBrains.Annotations;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Model for holding indexes of where a submap is in a map
    /// in ran / row as well as the map name, style, and sizes.
    /// </summary>
    public class MapContext
    {
        public MapContext(string mapName, MapSize mapSize, MapType mapType)
        {
            MapName = mapName;
            MapSize = mapSize;
            MapType = mapType;
            StartRange = 1;
            StartRow = 1;
            // Worked case: 10 ranges deep and 4 rows wide give StartRange 1, EndRange 11, StartRow
            // 1 and EndRow 5.
            EndRange = StartRange + mapSize.RangesDeep;
            EndRow = StartRow + mapSize.RowsWide;
        }

        public MapContext(MapInfo mapInfo)
            : this(mapInfo.Name, mapInfo.MapSize, mapInfo.MapType)
        {
        }

        public int EndRange { get; private set; }

        public int EndRow { get; private set; }

        public string MapName { get; private set; }

        public MapSize MapSize { get; private set; }

        public MapType MapType { get; private set; }

        [PublicAPI]
        public int Ranges => MapSize.RangesDeep;

        [PublicAPI]
        public int Rows => MapSize.RowsWide;

        public int StartRange { get; private set; }

        public int StartRow { get; private set; }

        public MapContext SubmapContext { get; private set; }

        /// <summary>
        /// SubMapContext, Name and MapBounds expose existing values under other names; MapBounds is
        /// this same instance.
        /// </summary>
        public MapContext SubMapContext => SubmapContext;

        public string Name => MapName;

        /// <summary>
        /// The project the map belongs to; null for a context made without one.
        /// </summary>
        public MapProjectIdentifier Identifier { get; protected set; }

        public MapContext MapBounds => this;

        /// <summary>
        /// StartPosition and EndPosition build new PlotPosition objects from the current bounds on
        /// each read.
        /// </summary>
        public PlotPosition StartPosition => new PlotPosition(StartRange, StartRow);

        public PlotPosition EndPosition => new PlotPosition(EndRange, EndRow);

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MapContext)obj);
        }

        /// <summary>
        /// Mixes the same fields that Equals compares. SetMapBounds and AttachSubmap change the
        /// result, so a context must not be mutated while it serves as a dictionary key.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = EndRange;
                hashCode = (hashCode * 397) ^ EndRow;
                hashCode = (hashCode * 397) ^ (MapName != null ? MapName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)MapType;
                hashCode = (hashCode * 397) ^ Rows;
                hashCode = (hashCode * 397) ^ StartRow;
                hashCode = (hashCode * 397) ^ StartRange;
                hashCode = (hashCode * 397) ^ Ranges;
                hashCode = (hashCode * 397) ^ (SubmapContext != null ? SubmapContext.GetHashCode() : 0);
                return hashCode;
            }
        }

        public void AttachSubmap(SubMapInfo subMapInfo)
        {
            // The size counts both end positions: a submap from range 3 to range 7 is 5 ranges
            // deep.
            var mapSize = new MapSize(subMapInfo.EndPlotPosition.Range - subMapInfo.StartPlotPosition.Range + 1, subMapInfo.EndPlotPosition.Row - subMapInfo.StartPlotPosition.Row + 1);
            // The submap inherits the parent's MapType.
            var mapContext = new SubMapContext(subMapInfo.Name, mapSize, MapType);
            // Replaces the default bounds set by the constructor with the submap's own start and
            // end positions.
            mapContext.SetMapBounds(subMapInfo.StartPlotPosition.Range, subMapInfo.StartPlotPosition.Row, subMapInfo.EndPlotPosition.Range, subMapInfo.EndPlotPosition.Row);
            SubmapContext = mapContext;
            SubMapInfo = subMapInfo;
        }

        /// <summary>
        /// Submap information.
        /// </summary>
        public SubMapInfo SubMapInfo { get; private set; }

        /// <summary>
        /// Stores the four values as given, with no check that start precedes end.
        /// </summary>
        public void SetMapBounds(int startRange, int startRow, int endRange, int endRow)
        {
            StartRange = startRange;
            StartRow = startRow;
            EndRange = endRange;
            EndRow = endRow;
        }

        protected bool Equals(MapContext other)
        {
            // The static Equals call returns true when both submap contexts are null, and
            // otherwise compares them recursively.
            return EndRange == other.EndRange && EndRow == other.EndRow && string.Equals(MapName, other.MapName) && MapType == other.MapType && Rows == other.Rows && StartRow == other.StartRow && StartRange == other.StartRange && Ranges == other.Ranges && Equals(SubmapContext, other.SubmapContext);
        }
    }
}
