// Stands in for the BeginInvoke helper of the maker's MVVM library: queues asynchronous work on the dispatcher and completes when it has run.
using System;
using System.Threading.Tasks;

namespace DorneBex.Mvvm
{
    public static class AsyncDispatcherExtensions
    {
        public static Task BeginInvoke(this IAsyncDispatcher dispatcher, Func<Task> func) => dispatcher.InvokeAsync(func);
    }
}
