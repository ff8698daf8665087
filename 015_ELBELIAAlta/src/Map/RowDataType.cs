/*
 * Kind of a data row: plot, cycle, sub-cycle or other.
 */
namespace ELBELIA.Alta.Map
{
    public enum RowDataType
    {
        Plot,
        Cycle,
        SubCycle,
        Other
    }
}
