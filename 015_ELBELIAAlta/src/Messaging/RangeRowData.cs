/*
 * Carries range and row as unparsed strings, along with the map info they belong to; that map info
 * may be null and is the only member changeable after construction.
 */
using ELBELIA.Alta.Map;
using JetBrains.Annotations;

namespace ELBELIA.Alta.Messaging
{
    public class RangeRowData
    {
        public string Range { get; private set; }
        public string Row { get; private set; }

        [CanBeNull]
        public MapInfo CurrentMapInfo { get; set; }

        public RangeRowData(string range, string row, [CanBeNull] MapInfo currentMapInfo)
        {
            Range = range;
            Row = row;
            CurrentMapInfo = currentMapInfo;
        }
    }
}
