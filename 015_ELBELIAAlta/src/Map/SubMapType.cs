/*
 * Kind of sub-map: range-row, trait, identifier or easement.
 */
namespace ELBELIA.Alta.Map
{
    public enum SubMapType
    {
        RangeRow,
        Trait,
        Identifier,
        Easement
    }
}
