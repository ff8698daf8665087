/*
 * Resolves services by type, loads Ninject modules, and gives the dispatcher and named loggers,
 * besides the device logger provider's members.
 */
using System;
using ELBELIA.Devices;
using JS.Common.Logging;
using Ninject;
using Ninject.Modules;

namespace ELBELIA.Alta
{
    public interface IApplicationServiceProvider : IDeviceLoggerProvider
    {
        IDispatcher Dispatcher { get; }
        T GetService<T>() where T : class;
        object GetService(Type type);
        void InvalidateCommandManager();
        void LoadModule(params INinjectModule[] modules);
        ILogger GetLogger(string name);
    }
}
