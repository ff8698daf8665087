/*
 * Event data for a newly registered service: the service object and a type supplied by the raiser.
 * ServiceType can be changed after construction.
 */
using System;

namespace ELBELIA.Plugins.Services
{
    public class PluginServiceRegistrationEventArgs : EventArgs
    {

        public PluginServiceRegistrationEventArgs(IPluginService serviceObject, Type serviceType)
        {
            ServiceObject = serviceObject;
            ServiceType = serviceType;
        }


        public IPluginService ServiceObject
        {
            get;
            private set;
        }

        public Type ServiceType
        {
            get;
            set;
        }
    }
}
