/*
 * Base for components that must react to each enabled service of type T. Enabled services are
 * passed to the abstract UpdateService as the facade reports them, and UpdateAllServices pushes
 * every currently enabled one.
 */
using System;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{

    public abstract class ServiceManager<T> : IDisposable where T : class
    {
        private readonly IPluginRegistryServiceFacade<T> _facade;


        protected ServiceManager(IPluginRegistryServiceFacade<T> facade, ILogger logger)
        {
            if (facade == null)
            {
                throw new ArgumentNullException("facade");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            _facade = facade;
            Logger = logger;

            // Hooked in the base constructor, so an event can call UpdateService before a derived
            // constructor has finished. Services enabled before this point arrive only through
            // UpdateAllServices.
            _facade.ServiceEnabled += WhenAServiceIsEnabled;
        }



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected ILogger Logger
        {
            get;
            private set;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _facade.ServiceEnabled -= WhenAServiceIsEnabled;
            }
        }

        protected virtual void UpdateAllServices()
        {
            foreach (T serviceInterface in _facade.EnabledServiceInterfaces)
            {
                UpdateService(serviceInterface);
            }
        }

        protected abstract void UpdateService(T serviceInterface);


        private void WhenAServiceIsEnabled(object sender, PluginServiceEventArgs<T> e)
        {
            UpdateService(e.Service.ServiceInterface);
        }
    }
}
