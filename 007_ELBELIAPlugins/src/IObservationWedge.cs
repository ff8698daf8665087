using System.Collections.Generic;
using ELBELIA.Alta.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines what an Observation Wedge must do.
    /// </summary>
    public interface IObservationWedge : IDevice, IEnableable, IComponentContainer, ISettingsProvider, 
        IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider
    {
        /// <summary>
        /// Gets the observer count.
        /// </summary>
        /// <value>
        /// The observer count.
        /// </value>
        int? ObserverCount { get; }

        /// <summary>
        /// Gets the traits that this wedge provides.
        /// </summary>
        /// <value>
        /// The traits.
        /// </value>
        IList<Trait> Traits { get; }

        /// <summary>
        /// Fetches the data from the wedge.
        /// </summary>
        void FetchData();

        /// <summary>
        /// Wedges the data.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="trait">The trait.</param>
        /// <param name="existingData">The existing data.</param>
        /// <returns></returns>
        WedgeResponse WedgeData(DataPosition position, Trait trait, object existingData);
    }
}
