using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the export of a map (or of a sub-map of it) to a CSV file.
/// </summary>
[ScreenMessage]
public class ExportMapMessage : ScreenChangeMessage<ExportMapViewModel>
{
    public ExportMapMessage(SystemMapInfo map, SubMapInfo? subMap = null)
        : base(MelbevoViewContext.Maps)
    {
        Map = map ?? throw new ArgumentNullException(nameof(map));
        SubMap = subMap;
    }

    public SystemMapInfo Map { get; }

    public SubMapInfo? SubMap { get; }

    protected override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }
}
