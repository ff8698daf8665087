using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta.ViewModels.Maps;

/// <summary>
/// Sent when a map project arrived on or left this device; the sender awaits the receivers' work.
/// </summary>
public sealed class MapProjectAvailabilityChangedMessage(MapProjectIdentifier mapProjectIdentifier) : AsyncMessage
{
    public MapProjectIdentifier MapProjectIdentifier { get; } = mapProjectIdentifier;
}
