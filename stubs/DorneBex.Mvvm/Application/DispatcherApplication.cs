// Stands in for DorneBex.Mvvm.DispatcherApplication of the maker's MVVM library: an application over a service container and a dispatcher.
using System;
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using DorneBex.Core;

namespace DorneBex.Mvvm
{
    public abstract class DispatcherApplication : IApplication
    {
        protected DispatcherApplication(IAppServiceContainer container, IAsyncDispatcher dispatcher)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
            Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            Info = new ApplicationInfo(Assembly.GetEntryAssembly() ?? GetType().Assembly);
            Utility = new ApplicationUtility(WeakReferenceMessenger.Default);
        }

        public IAppServiceContainer Container { get; }

        public IAsyncDispatcher Dispatcher { get; }

        public ApplicationInfo Info { get; }

        public ApplicationUtility Utility { get; }
    }
}
