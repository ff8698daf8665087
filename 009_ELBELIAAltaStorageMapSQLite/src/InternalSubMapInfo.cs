/*
 * Stores a named sub-map as a row of the "SubMapInfo" table and flattens its start and end plot
 * positions into four integer columns, which ToSubMapInfo rebuilds. Rows are keyed by Name, so two
 * sub-maps with the same name share one key.
 */
using ELBELIA.Alta.Map;

using SQLite;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    [Table("SubMapInfo")]
    internal class InternalSubMapInfo
    {
        public int EndRange { get; set; }

        public int EndRow { get; set; }

        [PrimaryKey]
        [MaxLength(50)]
        public string Name { get; set; }

        public int StartRange { get; set; }

        public int StartRow { get; set; }

        public SubMapType Type { get; set; }

        public SubMapInfo ToSubMapInfo()
        {
            // The start position comes from StartRange and StartRow and the end position from
            // EndRange and EndRow, in that order.
            return new SubMapInfo(Name, Type, new PlotPosition(StartRange, StartRow), new PlotPosition(EndRange, EndRow));
        }

        public static InternalSubMapInfo FromSubMapInfo(SubMapInfo subMapInfo)
        {
            return new InternalSubMapInfo
            {
                EndRange = subMapInfo.EndPlotPosition.Range,
                EndRow = subMapInfo.EndPlotPosition.Row,
                Name = subMapInfo.Name,
                StartRange = subMapInfo.StartPlotPosition.Range,
                StartRow = subMapInfo.StartPlotPosition.Row,
                Type = subMapInfo.SubMapType
            };
        }
    }
}
