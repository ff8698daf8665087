/*
 * Builds the harvest buttons shown on the Maps page for a map project. When the project context is
 * available, it resolves a resume button and an enter button from the view-model locator for the
 * Maps view context. It initializes both with the same main-map and sub-map key and returns them
 * with the enter button first.
 */
using DorneBex.Mvvm;
using DorneBex.Wpf.ViewModels;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

/// <summary>
/// Provides the built-in map buttons for the Maps page.
/// </summary>
public class BuiltInMapButtonProvider : IMapButtonProvider
{
    private readonly IViewModelLocator _viewModelLocator;

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public BuiltInMapButtonProvider(IViewModelLocator viewModelLocator)
    {
        _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
    }

    public async Task<IReadOnlyList<IconButtonViewModel>> GetButtons(MapProjectContext context)
    {
        // With no available project, no buttons are created or initialized.
        if (!context.IsAvailable)
        {
            return [];
        }

        var resumeButton = _viewModelLocator.GetViewModel<ResumeHarvestButton>(MelbevoViewContext.Maps);
        MapContext mainMapContext = context;
        SubMapContext? subMapContext = context.SubMapContext;
        // A project without a sub-map gets SubMapIdentifier.None as the sub-map part of the key,
        // so the buttons are keyed to the whole map.
        ActiveMapInfo mapInfo = new(mainMapContext.Identifier, subMapContext?.Identifier ?? SubMapIdentifier.None);
        await resumeButton.Initialize(mapInfo);

        var enterButton = _viewModelLocator.GetViewModel<EnterHarvestButton>(MelbevoViewContext.Maps);
        enterButton.Initialize(mapInfo);

        return new List<IconButtonViewModel> { enterButton, resumeButton };
    }
}
