/*
 * A typed view of one service kind across plugins: all or only enabled services and their
 * interfaces, lookup by plugin interface, and events for added, enabled or disabled services.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Plugins.Services
{
    public interface IPluginRegistryServiceFacade<T> where T : class
    {
        IList<T> AllServiceInterfaces { get; }
        IList<T> EnabledServiceInterfaces { get; }
        IList<IPluginService<T>> AllServices { get; }
        IList<IPluginService<T>> EnabledServices { get; }
        IPluginService<T> FindForPluginInterface(object pluginInterface);

        event EventHandler<PluginServiceEventArgs<T>> ServiceAdded;
        event EventHandler<PluginServiceEventArgs<T>> ServiceDisabled;
        event EventHandler<PluginServiceEventArgs<T>> ServiceEnabled;
    }
}
