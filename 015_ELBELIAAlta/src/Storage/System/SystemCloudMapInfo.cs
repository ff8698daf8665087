using System;

namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// A map project that lives in the cloud; IsDownloaded tells whether this device has its copy.
    /// </summary>
    public class SystemCloudMapInfo : SystemMapInfo
    {
        public SystemCloudMapInfo(MapProjectIdentifier mapProjectIdentifier, bool isDownloaded, string description, DateTime? creationDate)
            : base(mapProjectIdentifier, description, creationDate)
        {
            IsDownloaded = isDownloaded;
        }

        public bool IsDownloaded { get; }
    }
}
