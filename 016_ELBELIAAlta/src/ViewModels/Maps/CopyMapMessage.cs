/*
 * A screen message in the Maps context that carries the map to copy and rejects a null map when it
 * is built. After the base appearance work, it passes itself to the copy view model, whose
 * OnAppearing fills the form from SourceMap.
 */
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the screen that copies a map under a new name.
/// </summary>
[ScreenMessage]
public class CopyMapMessage : ScreenChangeMessage<CopyMapViewModel>
{
    public CopyMapMessage(SystemMapInfo sourceMap)
        : base(MelbevoViewContext.Maps)
    {
        SourceMap = sourceMap ?? throw new ArgumentNullException(nameof(sourceMap));
    }

    public SystemMapInfo SourceMap { get; }

    protected override async Task OnAppearing(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
    {
        await base.OnAppearing(viewHost, viewModel, isReshow).ConfigureAwait(false);
        await ViewModel!.OnAppearing(this).ConfigureAwait(false);
    }
}
