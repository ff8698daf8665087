/*
 * Tells whether a plot position value is a range or a row.
 */
namespace ELBELIA.Alta.Map
{
    public enum PlotPositionType
    {
        Range,
        Row
    }
}
