using System;
using System.Collections.Generic;
using ELBELIA.Alta;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Call Initialize before the other members; raise InvalidateSpatialAttributes so the host
    /// calls GetSpatialAttributes again.
    /// </summary>
    public interface ISpatialScreenServiceProvider
    {
        IEnumerable<SpatialAttribute> GetSpatialAttributes();
        void Initialize(ISpatialScreenViewModel viewModel, IApplicationServiceProvider services, IMapStorageAccess mapStorage);
        /// <summary>
        /// rank lets the host choose among several providers for the same attribute.
        /// </summary>
        ISpatialProvider GetSpatialProvider(SpatialAttribute spatialAttribute, out int rank);

        event EventHandler InvalidateSpatialAttributes;
        void CleanUp();
    }
}
