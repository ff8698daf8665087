using System.Globalization;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Page of a four-row map: a range/row map whose every entered row is a real plot followed by
/// an imaginary "x" row, so the map is twice as wide as entered.
/// </summary>
public partial class NewMapFourRowViewModel : NewMapRangeRowViewModel
{
    public override MapInfo BuildMapInfo(string name, string description)
    {
        var mapInfo = base.BuildMapInfo(name, description);
        mapInfo.MapSize = new MapSize(RangesDeep, RowsWide * 2);
        mapInfo.MapType = MapType.FourRow;
        return mapInfo;
    }

    /// <summary>
    /// Writes a plot record and a range/row label for every position: odd rows are real plots,
    /// even rows inactive ones labelled with a trailing "x".
    /// </summary>
    public override async Task PopulateMap(IGeoMapStorage storage, IProgressNotifier progressNotifier)
    {
        await base.PopulateMap(storage, progressNotifier).ConfigureAwait(false);
        var mapInfo = await storage.GetMapInfo().ConfigureAwait(false);
        var converter = new PhysicalToDisplayConverter(mapInfo);
        var totalSteps = mapInfo.MapSize.RangesDeep * mapInfo.MapSize.RowsWide;
        var currentStep = 0;
        progressNotifier.UpdateStatus(Resource.FourRowGenerationViewModel_FourRowGenerationViewModel_Generating_plot_records___);

        await storage.DoInTransaction(async token =>
        {
            for (var range = 1; range <= mapInfo.MapSize.RangesDeep; range++)
            {
                for (var row = 1; row <= mapInfo.MapSize.RowsWide; row++)
                {
                    token.ThrowIfCancellationRequested();
                    var display = converter.CalculateDisplayPosition(new PlotPosition(range, row));
                    var key = new PlotKey(range, row);
                    string label;
                    if (row % 2 == 0)
                    {
                        await storage.SavePlot(new Plot(range, row) { Status = PlotStatus.Inactive }).ConfigureAwait(false);
                        label = string.Format(CultureInfo.InvariantCulture, "{0},{1}{2}", display.Range, display.Row, PhysicalToDisplayConverter.FillerChar);
                    }
                    else
                    {
                        label = string.Format(CultureInfo.InvariantCulture, "{0},{1}", display.Range, display.Row);
                    }

                    await storage.SaveIdentifierData(label, new IdentifierDataKey(ReservedIdentifiers.RangeRowIdentifier.Name, key)).ConfigureAwait(false);
                    currentStep++;
                    progressNotifier.UpdateProgress(Progress.FromRatio(currentStep / (double)totalSteps));
                }
            }
        }, progressNotifier.CancellationToken).ConfigureAwait(false);
    }
}
