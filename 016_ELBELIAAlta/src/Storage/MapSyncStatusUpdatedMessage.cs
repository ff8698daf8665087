namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Sent every second while a map project synchronizes.
/// </summary>
public sealed record MapSyncStatusUpdatedMessage(MapProjectIdentifier MapProjectIdentifier, int PendingPushOperations, int? PendingPullOperations, bool SyncInProgress);
