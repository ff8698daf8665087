/*
 * Presents the registry's services of interface type T and turns registry and device changes into
 * ServiceAdded, ServiceEnabled and ServiceDisabled events for T. The constructor hooks the
 * registry's ServiceAdded event. It also subscribes to the Enabled and Disabled events of each
 * existing service's plugin interface; later services are hooked as they are added. Device events
 * are traced back through the registry, from device to plugin to T service, and dropped when
 * either lookup fails. The list properties query the registry on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{
    public class PluginRegistryServiceFacade<T> : IDisposable, IPluginRegistryServiceFacade<T> where T : class
    {
        /// <summary>
        /// Plugin interfaces whose Enabled and Disabled events this facade handles. They are kept
        /// so each is hooked once and unhooked on Dispose.
        /// </summary>
        private readonly IList<IEnableable> _attachedEnables;
        private readonly ILogger _logger;
        private readonly IPluginRegistry _pluginRegistry;


        public PluginRegistryServiceFacade(IPluginRegistry pluginRegistry, ILogger logger)
        {
            if (pluginRegistry == null)
            {
                throw new ArgumentNullException("pluginRegistry");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _pluginRegistry = pluginRegistry;
            _logger = logger;
            _attachedEnables = new List<IEnableable>();

            _pluginRegistry.ServiceAdded += WhenANewServiceIsAdded;

            // Hooks the same set of services that AllServices returns, but raises no event for
            // them; only services added later produce ServiceAdded.
            foreach (IPluginService<T> service in _pluginRegistry.GetServices<T>(false))
            {
                if (service.Plugin != null)
                {
                    AttachEnablable(service.Plugin.PluginInterface);
                }
            }
        }


        public IList<T> AllServiceInterfaces
        {
            get
            {
                // Builds a new list on each read, so callers get a snapshot of the registry at
                // that moment.
                return _pluginRegistry.GetServices<T>(false).Select(s => s.ServiceInterface).ToList();
            }
        }

        public IList<IPluginService<T>> AllServices
        {
            get
            {
                return _pluginRegistry.GetServices<T>(false);
            }
        }

        public IList<T> EnabledServiceInterfaces
        {
            get
            {
                return _pluginRegistry.GetServices<T>(true).Select(s => s.ServiceInterface).ToList();
            }
        }

        public IList<IPluginService<T>> EnabledServices
        {
            get
            {
                return _pluginRegistry.GetServices<T>(true);
            }
        }


        public event System.EventHandler<PluginServiceEventArgs<T>> ServiceAdded;
        public event System.EventHandler<PluginServiceEventArgs<T>> ServiceDisabled;
        public event System.EventHandler<PluginServiceEventArgs<T>> ServiceEnabled;



        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IPluginService<T> FindForPluginInterface(object pluginInterface)
        {
            IPlugin plugin = _pluginRegistry.FindPluginByInterface(pluginInterface);
            if (plugin == null)
            {
                return null;
            }

            // Returns null when no plugin owns the interface or the plugin has no service for T.
            return _pluginRegistry.FindServiceForPlugin<T>(plugin) as IPluginService<T>;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the device handlers, so later enable and disable events of these
                // interfaces no longer reach this facade.
                foreach (var attachedEnable in _attachedEnables)
                {
                    attachedEnable.Disabled -= WhenDeviceIsDisabled;
                    attachedEnable.Enabled -= WhenDeviceIsEnabled;
                }
            }
        }

        protected virtual void RaiseServiceAdded(PluginServiceEventArgs<T> args)
        {
            // Copies the delegate first, so an unsubscription between the null check and the call
            // cannot cause a NullReferenceException.
            var evt = ServiceAdded;
            if (evt != null)
            {
                evt(this, args);
            }
        }

        protected virtual void RaiseServiceDisabled(PluginServiceEventArgs<T> args)
        {
            var evt = ServiceDisabled;
            if (evt != null)
            {
                evt(this, args);
            }
        }

        protected virtual void RaiseServiceEnabled(PluginServiceEventArgs<T> args)
        {
            var evt = ServiceEnabled;
            if (evt != null)
            {
                evt(this, args);
            }
        }


        private void AttachEnablable(IEnableable enableable)
        {
            // The Contains check stops a plugin interface shared by several services from getting
            // its handlers twice, which would raise each event twice.
            if (!_attachedEnables.Contains(enableable))
            {
                enableable.Enabled += WhenDeviceIsEnabled;
                enableable.Disabled += WhenDeviceIsDisabled;
                _attachedEnables.Add(enableable);
            }
        }

        private void WhenANewServiceIsAdded(object sender, PluginServiceRegistrationEventArgs e)
        {
            // Matches only services registered under exactly T; a service registered under a
            // derived or implementing type is ignored.
            if (e.ServiceObject.ServiceInterfaceType != typeof(T))
            {
                return;
            }

            var service = e.ServiceObject as IPluginService<T>;
            if (service == null)
            {
                return;
            }

            // Raised before the plugin check, so listeners hear of services that have no plugin,
            // though such services never get enable or disable events.
            RaiseServiceAdded(new PluginServiceEventArgs<T>(service));

            if (service.Plugin == null)
            {
                return;
            }

            AttachEnablable(service.Plugin.PluginInterface);

            // The handlers just attached only see later changes, so an interface that is already
            // enabled is reported here.
            if (service.Plugin.PluginInterface.IsEnabled)
            {
                RaiseServiceEnabled(new PluginServiceEventArgs<T>(service));
            }
        }

        private void WhenDeviceIsDisabled(object sender, DisabledEventArgs e)
        {
            // Maps the device back to its plugin and then to that plugin's T service. A device
            // whose plugin has no service for T raises nothing.
            IPlugin plugin = _pluginRegistry.FindPluginByInterface(e.Device);
            if (plugin == null)
            {
                return;
            }

            IPluginService<T> service = _pluginRegistry.FindServiceForPlugin<T>(plugin);
            if (service == null)
            {
                return;
            }

            RaiseServiceDisabled(new PluginServiceEventArgs<T>(service));
        }

        private void WhenDeviceIsEnabled(object sender, EnabledEventArgs e)
        {
            IPlugin plugin = _pluginRegistry.FindPluginByInterface(e.Device);
            if (plugin == null)
            {
                return;
            }

            IPluginService<T> service = _pluginRegistry.FindServiceForPlugin<T>(plugin);
            if (service == null)
            {
                return;
            }

            RaiseServiceEnabled(new PluginServiceEventArgs<T>(service));
        }
    }
}
