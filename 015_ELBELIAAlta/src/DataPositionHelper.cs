/*
 * Builds the DataPosition for one physical range and row. It collects the plot's three identifier
 * values, its logical range and row from the RangeRow identifier, and a sequence number that
 * follows the navigator's current order.
 */
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta
{
  public static class DataPositionHelper
  {
    public static async Task<DataPosition> GetDataPosition(int physicalRange, int physicalRow, IMapStorageAccess mapStorageAccess, IIdentifierContext identifierContext, INavigator navigator)
    {
      var plotKey = new PlotKey(physicalRange, physicalRow);
      var id1Value = await identifierContext.GetId1Value(plotKey).ConfigureAwait(false);
      var id2Value = await identifierContext.GetId2Value(plotKey).ConfigureAwait(false);
      var id3Value = await identifierContext.GetId3Value(plotKey).ConfigureAwait(false);

      var rangeRowString = mapStorageAccess.DataExtractor.GetIdentifierValue("RangeRow",
        plotKey,
        StringFilterComparison.IsExactly,
        "");

      // RangeRow is expected as two comma-separated parts: "3,7" gives logical range "3" and
      // logical row "7", while any other number of parts leaves both empty.
      var rangeRow = rangeRowString.Split(',');
      var logicalRange = string.Empty;
      var logicalRow = string.Empty;

      if (rangeRow.Length == 2)
      {
        logicalRange = rangeRow[0];
        logicalRow = rangeRow[1];
      }

      int sequenceNumber;
      var plot = mapStorageAccess.CachedStorage.AsMapStorage().GetPlot(new PlotKey(physicalRange, physicalRow));

      if (plot != null)
      {
        sequenceNumber = navigator.NavigationOrder == NavigationOrder.Harvest
          ? plot.HarvestSequenceNumber
          : plot.NoteTakingSequenceNumber;
      }
      else
      {
        // No stored plot exists yet, so it takes the number after the last one used in this order,
        // e.g. 42 when the last is 41.
        sequenceNumber = mapStorageAccess.CachedStorage.AsMapStorage().GetLastSequenceNumber(navigator.NavigationOrder) + 1;
      }

      return new DataPosition(physicalRange, physicalRow, logicalRange, logicalRow, navigator.CurrentObserver, sequenceNumber, id1Value, id2Value, id3Value);
    }
  }
}
