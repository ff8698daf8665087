using DorneBex.Core;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Shows the maps screen to pick the map (or sub-map) to harvest; the pick is in
/// SelectedMapContext once the screen is hidden, null when the user went back.
/// </summary>
[ScreenMessage]
public class MapSelectionMessage : MapsMessage
{
    public SelectedMap? SelectedMapContext { get; set; }
}

/// <summary>
/// A map the user picked, with the sub-map picked in it, if any.
/// </summary>
public record SelectedMap(SystemMapInfo SystemMapInfo, SubMapInfo? SubMapInfo);
