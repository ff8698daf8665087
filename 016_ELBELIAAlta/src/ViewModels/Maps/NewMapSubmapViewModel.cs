using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Page of a sub-map: the first and last range and plot (physical positions in the parent map; the
/// view shows them in the parent's display numbers).
/// </summary>
public partial class NewMapSubmapViewModel : NewMapStepViewModel
{
    [ObservableProperty]
    private PhysicalToDisplayConverter? _physicalToDisplayConverter;

    [ObservableProperty]
    private MapInfo? _parentMapInfo;

    [ObservableProperty]
    private uint _startingRange;

    [ObservableProperty]
    private uint _startingPlot;

    [ObservableProperty]
    private uint _endingRange;

    [ObservableProperty]
    private uint _endingPlot;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    /// <summary>
    /// Takes the parent map and offers its whole area.
    /// </summary>
    public void Initialize(MapInfo parentMapInfo)
    {
        ParentMapInfo = parentMapInfo ?? throw new ArgumentNullException(nameof(parentMapInfo));
        PhysicalToDisplayConverter = new PhysicalToDisplayConverter(parentMapInfo);
        StartingRange = 1;
        StartingPlot = 1;
        EndingRange = (uint)parentMapInfo.MapSize.RangesDeep;
        EndingPlot = (uint)parentMapInfo.MapSize.RowsWide;
    }

    public PlotPosition PhysicalStart => new((int)StartingRange, (int)StartingPlot);

    public PlotPosition PhysicalEnd => new((int)EndingRange, (int)EndingPlot);

    /// <summary>
    /// Both corners must lie in the parent map, the start not past the end.
    /// </summary>
    public override bool Validate()
    {
        if (ParentMapInfo is null)
        {
            return false;
        }

        var size = ParentMapInfo.MapSize;
        if (!Inside(PhysicalStart, size) || !Inside(PhysicalEnd, size))
        {
            ErrorMessage = Resource.NewMapViewModel_this_Cannot_be_larger_than_Ranges_Deep;
        }
        else if (StartingRange > EndingRange || StartingPlot > EndingPlot)
        {
            ErrorMessage = Resource.NewMapViewModel_this_Cannot_equal_Starting_Range;
        }
        else
        {
            ErrorMessage = string.Empty;
        }

        return ErrorMessage.Length == 0;
    }

    public SubMapInfo BuildSubMapInfo(string name, string description)
        => new(name, SubMapType.Easement, PhysicalStart, PhysicalEnd) { Description = description };

    private static bool Inside(PlotPosition position, MapSize size)
        => position.Range >= 1 && position.Row >= 1 && position.Range <= size.RangesDeep && position.Row <= size.RowsWide;
}
