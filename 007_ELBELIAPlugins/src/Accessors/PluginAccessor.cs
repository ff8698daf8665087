/*
 * Gives the application one view of a plugin host. The facades are built once in the constructor,
 * while the enabled devices are read through from the host.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;

namespace ELBELIA.Alta.Plugins
{
    /// <summary>
    /// Reads everything from the plugin host it was made for.
    /// </summary>
    public class PluginAccessor : IPluginAccessor
    {
        private readonly IPluginHost _host;

        public PluginAccessor(IPluginHost host)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            Plugins = new PluginFacades(host);
        }

        public PluginFacades Plugins { get; }

        /// <summary>
        /// Each access asks the host again, so this class keeps no copy of the list.
        /// </summary>
        public IList<IDevice> AllEnabledDeviceInterfaces => _host.AllEnabledDeviceInterfaces;
    }
}
