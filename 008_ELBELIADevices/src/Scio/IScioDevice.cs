using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scio.Api;

namespace ELBELIA.Devices.Scio
{
    /// <summary>A grain gage with a SCiO sensor.</summary>
    public interface IScioDevice
    {
        bool ScioEnabled { get; }
        IScioApiClient ApiClient { get; }
    }

    /// <summary>A device whose constituents (protein, oil ...) are data sources.</summary>
    public interface IConstituentDataProvider
    {
        IReadOnlyList<DeviceProperty> ConstituentDataSourceProperties { get; }
    }
}
