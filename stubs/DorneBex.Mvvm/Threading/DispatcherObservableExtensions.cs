// Stands in for the ObserveOnUI extension of the maker's MVVM library (DorneBex.Mvvm): hands an observable's notifications to the UI dispatcher.
using System;

namespace DorneBex.Mvvm
{
    public static class DispatcherObservableExtensions
    {
        /// <summary>
        /// Each notification is passed on through the dispatcher, in order, before the next one is taken.
        /// </summary>
        public static IObservable<T> ObserveOnUI<T>(this IObservable<T> source, IDispatcher dispatcher)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (dispatcher == null) throw new ArgumentNullException(nameof(dispatcher));
            return new DispatchedObservable<T>(source, dispatcher);
        }

        private sealed class DispatchedObservable<T>(IObservable<T> source, IDispatcher dispatcher) : IObservable<T>
        {
            public IDisposable Subscribe(IObserver<T> observer) => source.Subscribe(new DispatchedObserver(observer, dispatcher));

            private sealed class DispatchedObserver(IObserver<T> observer, IDispatcher dispatcher) : IObserver<T>
            {
                public void OnNext(T value) => dispatcher.Invoke(() => observer.OnNext(value));

                public void OnError(Exception error) => dispatcher.Invoke(() => observer.OnError(error));

                public void OnCompleted() => dispatcher.Invoke(observer.OnCompleted);
            }
        }
    }
}
