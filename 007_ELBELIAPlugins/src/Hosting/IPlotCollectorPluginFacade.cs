using System;
using ELBELIA.Devices;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// Defines the interface of a type that provides access to plot collector plugins.
    /// </summary>
    public interface IPlotCollectorPluginFacade : IDevicePluginProviderFacade<IPlotCollector>
    {
        /// <summary>
        /// Occurs when the active device changes.
        /// </summary>
        event EventHandler<AsyncEventArgs> ActiveCollectorChanged;

        /// <summary>
        /// Gets the active plot collector device interface.
        /// </summary>
        /// <value>
        /// The active plot collector device interface.
        /// </value>
        IPlotCollector ActivePlotCollectorInterface { get; }

        /// <summary>
        /// Gets the active plot collector as a device plugin.
        /// </summary>
        /// <value>
        /// The active plot collector as a device plugin.
        /// </value>
        IPlugin<IPlotCollector> ActivePlotCollectorPlugin { get; }
    }
}
