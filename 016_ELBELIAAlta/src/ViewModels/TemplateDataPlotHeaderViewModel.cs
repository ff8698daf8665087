/*
 * Holds the plot shown in the header and rebuilds its display string through the map storage
 * access whenever the plot changes; it also supplies a default screen message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class TemplateDataPlotHeaderViewModel : ScreenViewModel<TemplateDataPlotHeaderMessage>, IScreenChangeMessageDefaultProvider
{
    private readonly IMapStorageAccess _mapStorageAccess;
    [ObservableProperty] private string? _displayPlotPosition;
    [ObservableProperty] private PlotPosition? _physicalPlot;

    public TemplateDataPlotHeaderViewModel(IMapStorageAccess mapStorageAccess)
    {
        _mapStorageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
    }

    public IScreenChangeMessage CreateScreenMessage() => new TemplateDataPlotHeaderMessage();

    /// <summary>
    /// The generated PhysicalPlot setter calls this after a new value is stored; a null plot sets
    /// DisplayPlotPosition to null.
    /// </summary>
    partial void OnPhysicalPlotChanged(PlotPosition? value)
    {
        DisplayPlotPosition = value?.ToDisplay(_mapStorageAccess);
    }
}
