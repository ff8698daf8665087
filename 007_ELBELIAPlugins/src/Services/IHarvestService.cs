using System.Collections.Generic;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Alta;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// An optional Harvest service plugin interface.  Can be used to get callback notifications when starting/ending a harvest.
    /// </summary>
    public interface IHarvestService
    {
        /// <summary>
        /// A collection of HarvestButton objects to display to the user on the Harvest screen.
        /// </summary>
        IEnumerable<HarvestButton> HarvestButtons { get; }

        /// <summary>
        /// This method is called when entering the harvest screen (Harvest mode starting).
        /// </summary>
        /// <param name="pluginHost">An IPluginHost object.</param>
        /// <param name="manager">A Harvest screen manager.</param>
        /// <param name="serviceProvider">Services for accessing harvest service.</param>
        void OnEnterHarvest(IPluginHost pluginHost, IHarvestScreenManager manager, IApplicationServiceProvider serviceProvider);

        /// <summary>
        /// This method is called when finished with the harvest.
        /// </summary>
        void OnExitHarvest();
    }
}
