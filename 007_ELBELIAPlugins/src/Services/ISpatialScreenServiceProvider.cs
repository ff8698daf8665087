using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Alta;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Call Initialize before the other members; raise InvalidateSpatialAttributes so the host
    /// calls GetSpatialAttributes again.
    /// </summary>
    public interface ISpatialScreenServiceProvider : IDisposable
    {
        Task<IEnumerable<SpatialAttribute>> GetSpatialAttributes();
        void Initialize(ISpatialScreenViewModel viewModel);
        /// <summary>
        /// The result's rank lets the host choose among several providers for the same attribute.
        /// </summary>
        Task<SpatialProviderResult> GetRankedSpatialProvider(SpatialAttribute spatialAttribute);

        event EventHandler<AsyncEventArgs> InvalidateSpatialAttributes;
    }
}
