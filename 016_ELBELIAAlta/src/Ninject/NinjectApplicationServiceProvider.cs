/*
 * Resolves application services from a Ninject kernel given to the constructor, and lets callers
 * load further Ninject modules into that same kernel. It also exposes a lazily created dispatcher
 * and hands out new log4net-backed loggers on request. Because resolution goes straight to the
 * kernel, a service can be resolved only after a module binding it has been loaded.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;
using JS.Common.Logging;

namespace ELBELIA.Alta.Ninject
{
    /// <summary>
    /// Implements the <see cref="IApplicationServiceProvider"/> using the Ninject DI container.
    /// </summary>
    public class NinjectApplicationServiceProvider : IApplicationServiceProvider, ELBELIA.Devices.IDeviceLoggerProvider
    {
        private readonly IKernel _kernel;
        private IDispatcher _dispatcher;
        public NinjectApplicationServiceProvider(IKernel kernel)
        {
            // A null kernel is rejected here, so every later GetService and LoadModule call can
            // use _kernel without checks.
            if (kernel == null)
            {
                throw new ArgumentNullException("kernel");
            }
            _kernel = kernel;
        }

        public IDispatcher Dispatcher
        {
            // The dispatcher is created on first read and reused for every later read.
            get { return _dispatcher ?? (_dispatcher = new ApplicationDispatcher()); }
        }

        public T GetService<T>() where T : class
        {
            return _kernel.Get<T>();
        }

        public object GetService(Type type)
        {
            return _kernel.Get(type);
        }

        public void InvalidateCommandManager()
        {
            Application.Current.BeginInvokeOnUI(CommandManager.InvalidateRequerySuggested);
        }

        public void LoadModule(params INinjectModule[] modules)
        {
            _kernel.Load(modules);
        }

        public JS.Common.Logging.ILogger GetLogger(string name)
        {
            return new Log4NetLogger(name);
        }

        public ELBELIA.Devices.IDeviceLogger GetDeviceLogger(string name)
        {
            return new Log4NetDeviceLogger(name);
        }

        public ELBELIA.Devices.IDeviceLogger GetDeviceLogger(Type type)
        {
            // Only the type's short Name is used, so types with the same name in different
            // namespaces share one logger name.
            return new Log4NetDeviceLogger(type.Name);
        }
    }
}
