using System;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Storage
{
    /// <summary>Holds the open map storage and the system storage; StorageChanged fires when another map is opened or closed.</summary>
    public interface IStorageManager : IDisposable
    {
        event EventHandler StorageChanged;

        bool IsStorageLoaded { get; }

        IMapStorageAccess MapAccess { get; }

        ISystemStorage SystemStorage { get; }

        IMapFactory MapFactory { get; }

        void ChangeStorage(IMapStorage storage, string subMapName);
    }
}
