using DorneBex.DataSync;

namespace ELBELIA.Alta.Cloud;

/// <summary>
/// The cloud projects of map projects.
/// </summary>
public interface ICloudMapProjectManager : ICloudProjectManager
{
}
