using ELBELIA.Alta.Map;
using Newtonsoft.Json;

namespace ELBELIA.Alta.Cloud;

/// <summary>
/// What a cloud project tells of its map before it is downloaded: name, size, type and units.
/// </summary>
public static class MelbevoCloudProjectMetaData
{
    public static string GetSerializedCloudMapMetaData(MapInfo mapInfo)
    {
        ArgumentNullException.ThrowIfNull(mapInfo);
        return JsonConvert.SerializeObject(new
        {
            mapInfo.Name,
            mapInfo.Description,
            mapInfo.MapSize.RangesDeep,
            mapInfo.MapSize.RowsWide,
            MapType = mapInfo.MapType.ToString(),
        });
    }
}
