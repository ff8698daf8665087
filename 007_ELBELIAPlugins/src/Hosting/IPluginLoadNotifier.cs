/*
 * Raises PluginLoaded so observers can react when a plugin loads.
 */
using System;

namespace ELBELIA.Plugins.Hosting
{
    public interface IPluginLoadNotifier
    {
        event EventHandler<PluginLoadedEventArgs> PluginLoaded;
    }
}
