using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Page of a map numbered by standard plot ids: size, first id, plots per replication, the
/// increments and the pattern the numbers follow. Such a map starts at position 1,1.
/// </summary>
public partial class NewMapStandardPlotIdViewModel : NewMapStepViewModel
{
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 999)]
    private int _rangesDeep = 1;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 999)]
    private int _rowsWide = 10;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 99999)]
    private int _startingPlotId = 101;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 99999)]
    private int _plotsPerReplication = 10;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 99999)]
    private int _replicationIncrement = 100;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 99999)]
    private int _plotIncrement = 1;

    [ObservableProperty]
    private LayoutPattern _layoutPattern = LayoutPattern.Serpentine;

    [ObservableProperty]
    private PatternDirection _patternDirection = PatternDirection.Horizontal;

    public MapInfo BuildMapInfo(string name, string description)
        => new(name, new MapSize(RangesDeep, RowsWide), new PlotPosition(1, 1))
        {
            LayoutPattern = LayoutPattern,
            Description = description,
            StartingPlotIdentifier = StartingPlotId,
            RepIncrement = ReplicationIncrement,
            PlotsPerRep = PlotsPerReplication,
            MapType = MapType.StandardPlots,
            PatternDirection = PatternDirection,
            PlotIncrement = PlotIncrement,
        };

    /// <summary>
    /// A standard plot id map keeps the range/row and the standard plot id identifiers.
    /// </summary>
    public async Task PopulateMap(IGeoMapStorage storage, IProgressNotifier progressNotifier)
    {
        await storage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier).ConfigureAwait(false);
        await storage.SaveIdentifier(ReservedIdentifiers.StandardPlotIdIdentifier).ConfigureAwait(false);
    }
}
