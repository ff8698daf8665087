/*
 * Event data naming the T service that was added, enabled or disabled.
 */
using System;

namespace ELBELIA.Plugins.Services
{

    public class PluginServiceEventArgs<T> : AsyncEventArgs where T : class
    {

        public PluginServiceEventArgs(IPluginService<T> service)
        {
            Service = service;
        }

        public IPluginService<T> Service
        {
            get;
            private set;
        }
    }
}
