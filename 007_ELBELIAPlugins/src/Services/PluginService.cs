/*
 * Pairs a service object with the plugin that registered it, keyed by the interface type T.
 */
using System;

namespace ELBELIA.Plugins.Services
{
    public class PluginService<T> : IPluginService<T> where T : class
    {
        public PluginService(IPlugin plugin, T serviceInterface)
        {

            this.Plugin = plugin;
            ServiceInterface = serviceInterface;
        }

        public IPlugin Plugin
        {
            get;
            private set;
        }

        /// <summary>
        /// Gives the declared T, not the runtime type of ServiceInterface; registry listeners match
        /// against this value.
        /// </summary>
        public Type ServiceInterfaceType
        {
            get
            {
                return typeof(T);
            }
        }

        public T ServiceInterface
        {
            get;
            private set;
        }

        object IPluginService.ServiceInterface
        {
            get
            {
                return ServiceInterface;
            }
        }
    }
}
