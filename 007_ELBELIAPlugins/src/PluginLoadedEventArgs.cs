/*
 * Event data carrying one plugin, which can still be set after construction.
 */
using System;

namespace ELBELIA.Plugins
{
    public class PluginLoadedEventArgs : EventArgs
    {
        public PluginLoadedEventArgs(IPlugin plugin)
        {
            Plugin = plugin;
        }

        public IPlugin Plugin { get; set; }
    }
}
