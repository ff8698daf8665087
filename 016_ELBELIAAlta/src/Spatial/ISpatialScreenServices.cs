using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Spatial;

/// <summary>
/// The spatial screen's view of every enabled spatial service: attributes and providers from all
/// of them, the best-ranked provider winning.
/// </summary>
public interface ISpatialScreenServices
{
    IEnumerable<ISpatialScreenServiceProvider> EnabledServices { get; }

    event EventHandler<AsyncEventArgs> InvalidateSpatialAttributes;

    Task<IEnumerable<SpatialAttribute>> GetSpatialAttributes();

    Task<ISpatialProvider> GetSpatialProvider(SpatialAttribute spatialAttribute);

    void Initialize(ISpatialScreenViewModel viewModel);

    void CleanUp();
}
