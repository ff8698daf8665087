using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// What the plugin host's current collecting is called.
    /// </summary>
    public static class PluginHostExtensions
    {
        /// <summary>
        /// The active collector's own word for it when it has one, else "Harvest" in the harvest order
        /// and "Note Taking" in the others.
        /// </summary>
        public static string GetDataCollectionName(this IPluginHost pluginHost)
        {
            if (pluginHost.PlotCollectorPlugins?.ActivePlotCollectorInterface is ICollectionInfo info && !string.IsNullOrEmpty(info.CollectionVerbage))
            {
                return info.CollectionVerbage;
            }

            return pluginHost.NavigationOrder == NavigationOrder.Harvest ? Resource.Harvest : Resource.NoteTaking;
        }
    }
}
