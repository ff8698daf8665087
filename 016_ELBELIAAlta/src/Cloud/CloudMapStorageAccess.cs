using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Cloud;

/// <summary>
/// Opens a cloud project's store for use; no cloud store can be opened on this device.
/// </summary>
public static class CloudMapStorageAccess
{
    public static Task<IMapStorageAccess> Create(ICloudMapStorage storage, SystemCloudMapInfo systemMapInfo, SubMapIdentifier subMapIdentifier)
    {
        ArgumentNullException.ThrowIfNull(storage);
        throw new NotSupportedException($"The cloud project {storage.MapProjectIdentifier} cannot be opened: no cloud account is available");
    }
}
