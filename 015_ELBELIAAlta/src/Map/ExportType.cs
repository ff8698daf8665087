/*
 * Selects what a map export writes: all data, four-row data or four-row filler.
 */
namespace ELBELIA.Alta.Map
{
    public enum ExportType
    {
        AllData,
        FourRowData,
        FourRowFiller
    }
}
