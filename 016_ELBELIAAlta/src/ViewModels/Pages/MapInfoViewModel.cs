using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.ViewModels.Pages;

/// <summary>
/// A map of the maps screen, or one sub-map of it, as handed to the map management services.
/// </summary>
public sealed class MapInfoViewModel(SystemMapInfo map, SubMapInfo? subMap)
{
    public SystemMapInfo Map { get; } = map;

    public SubMapInfo? SubMap { get; } = subMap;
}
