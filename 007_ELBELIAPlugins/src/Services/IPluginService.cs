/*
 * Ties a service object to its owning plugin; the generic form narrows ServiceInterface to T.
 */
using System;

namespace ELBELIA.Plugins.Services
{
    public interface IPluginService
    {
        IPlugin Plugin { get; }
        object ServiceInterface { get; }
        Type ServiceInterfaceType { get; }
    }

    public interface IPluginService<T> : IPluginService where T : class
    {
        new T ServiceInterface { get; }
    }
}
