// Stands in for the SubscribeAsync extension of the maker's core library: subscribes an asynchronous handler to an observable.
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace DorneBex.Core
{
    public static class ObservableAsyncExtensions
    {
        /// <summary>
        /// Runs the handler for each value, one value after another: the next value's handler starts
        /// once the previous one has finished.
        /// </summary>
        public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> onNext)
        {
            return source
                .Select(value => Observable.FromAsync(() => onNext(value)))
                .Concat()
                .Subscribe();
        }
    }
}
