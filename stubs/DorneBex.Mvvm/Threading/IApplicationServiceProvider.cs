// Stands in for DorneBex.Core.IApplicationServiceProvider of the maker's libraries (it hands out the MVVM dispatcher, so it lives in the MVVM stand-in): services and the UI dispatcher.
using System;
using DorneBex.Mvvm;

namespace DorneBex.Core
{
    public interface IApplicationServiceProvider
    {
        IDispatcher Dispatcher { get; }

        object GetService(Type type);

        T GetService<T>() where T : class;
    }

    public interface IAsyncApplicationServiceProvider : IApplicationServiceProvider
    {
        new IAsyncDispatcher Dispatcher { get; }
    }
}
