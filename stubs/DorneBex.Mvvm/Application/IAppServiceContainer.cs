// Stands in for DorneBex.Mvvm.IAppServiceContainer of the maker's MVVM library: the application's service container.
using System;

namespace DorneBex.Mvvm
{
    public interface IAppServiceContainer
    {
        T Get<T>() where T : class;

        object Get(Type type);
    }
}
