using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Gives the traits device properties are saved to; listeners may customize a trait before it is made.
    /// </summary>
    public interface ITraitProvider
    {
        event EventHandler<DevicePropertyTraitCustomizationEventArgs> CustomizeTrait;

        IReadOnlyList<Trait> CustomTraits { get; }

        IReadOnlyList<Trait> HarvestTraits { get; }

        ValueTask<Trait> GetTraitForDataSource(IDeviceProperty property);

        ValueTask<Trait> GetTraitForDependency(IDeviceProperty property);
    }
}
