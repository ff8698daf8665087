namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Sent when a map project's synchronization ended.
/// </summary>
public sealed record MapSyncSessionCompletedMessage(MapProjectIdentifier MapProjectIdentifier);
