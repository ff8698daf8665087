/*
 * Holds the values of a range/row map page, each bounded by a Range attribute that the base
 * Validate checks, and turns them into the MapInfo the wizard sends to map creation. PopulateMap
 * goes into the creation request as the step that fills the new map's storage.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Mvvm;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Page of a range/row map: its size, first range and row, increments and walking pattern.
/// </summary>
public partial class NewMapRangeRowViewModel : NewMapStepViewModel
{
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 999)]
    private int _rangesDeep = 1;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 999)]
    private int _rowsWide = 10;

    /// <summary>
    /// Starting range and row may be 0, unlike the size and increments, which start at 1.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(0, 9999)]
    private int _startingRange = 1;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(0, 9999)]
    private int _startingRow = 1;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 10000)]
    private int _rangeIncrement = 1;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [Range(1, 10000)]
    private int _rowIncrement = 1;

    [ObservableProperty]
    private LayoutPattern _layoutPattern = LayoutPattern.Serpentine;

    /// <summary>
    /// The size is RangesDeep by RowsWide and the first plot is StartingRange, StartingRow; the
    /// defaults give a 1 by 10 map starting at 1,1 with increments of 1.
    /// </summary>
    public virtual MapInfo BuildMapInfo(string name, string description)
        => new(name, new MapSize(RangesDeep, RowsWide), new PlotPosition(StartingRange, StartingRow))
        {
            LayoutPattern = LayoutPattern,
            Description = description,
            RangeIncrement = RangeIncrement,
            RowIncrement = RowIncrement,
            MapType = MapType.RangeRow,
        };

    /// <summary>
    /// Fills the new, empty map; a range/row map keeps the range/row identifier.
    /// </summary>
    public virtual Task PopulateMap(IGeoMapStorage storage, IProgressNotifier progressNotifier)
        => storage.SaveIdentifier(ReservedIdentifiers.RangeRowIdentifier);
}
