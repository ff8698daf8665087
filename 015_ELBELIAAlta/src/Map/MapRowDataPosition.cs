
/*
 * Identifies one row of map data by plot key, optionally with the Plot itself, a cycle, a subcycle
 * and a tag. RowType classifies the row from these values, and Range and Row read from the key.
 */
namespace ELBELIA.Alta.Map
{
    public readonly struct MapRowDataPosition
    {
        public MapRowDataPosition(PlotKey key, int cycle = 0, int subCycle = 0, object tag = null)
        {
            Plot = null;
            Key = key;
            Cycle = cycle;
            SubCycle = subCycle;
            Tag = tag;
        }

        /// <summary>
        /// A null plot leaves Key null, so Range and Row read as 0.
        /// </summary>
        public MapRowDataPosition(Plot plot, int cycle = 0, int subCycle = 0, object tag = null)
        {
            Plot = plot;
            Key = plot?.Key;

            Cycle = cycle;
            SubCycle = subCycle;
            Tag = tag;
        }

        public int Range => Key?.PlotRange ?? 0;

        public int Row => Key?.PlotRow ?? 0;

        public PlotKey Key { get; }

        public Plot Plot { get; }

        public int Cycle { get; }

        public int SubCycle { get; }

        public object Tag { get; }

        /// <summary>
        /// Checks run in order: a tag or a negative number gives Other, then a positive SubCycle
        /// gives SubCycle whatever Cycle is, then a positive Cycle gives Cycle, and otherwise Plot.
        /// For example, cycle 2 with subcycle 1 and no tag is SubCycle.
        /// </summary>
        public RowDataType RowType
        {
            get
            {
                if (Tag != null)
                {
                    return RowDataType.Other;
                }

                if (Cycle < 0 || SubCycle < 0)
                {
                    return RowDataType.Other;
                }

                if (SubCycle > 0)
                {
                    return RowDataType.SubCycle;
                }

                if (Cycle > 0)
                {
                    return RowDataType.Cycle;
                }

                return RowDataType.Plot;
            }
        }

        public override string ToString()
        {
            return $"{Range}, {Row}: {Cycle}.{SubCycle} {RowType} {Tag}";
        }
    }
}
