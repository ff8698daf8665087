// Stands in for DorneBex.Mvvm.IAsyncDispatcher of the maker's MVVM library: a dispatcher that can also be awaited.
using System;
using System.Threading.Tasks;

namespace DorneBex.Mvvm
{
    public interface IAsyncDispatcher : IDispatcher
    {
        Task InvokeAsync(Action action);

        Task<T> InvokeAsync<T>(Func<T> func);

        Task InvokeAsync(Func<Task> func);
    }
}
