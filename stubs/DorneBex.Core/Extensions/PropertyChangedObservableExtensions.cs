// Stands in for the ObservePropertyChanged helper of the maker's core library (namespace System, where every 016 caller sees it).
using System.ComponentModel;

namespace System
{
    public static class PropertyChangedObservableExtensions
    {
        /// <summary>Each PropertyChanged of <paramref name="source"/> as an observable; disposing the subscription detaches it.</summary>
        public static IObservable<PropertyChangedEventArgs> ObservePropertyChanged(this INotifyPropertyChanged source)
            => new PropertyChangedObservable(source ?? throw new ArgumentNullException(nameof(source)));

        private sealed class PropertyChangedObservable : IObservable<PropertyChangedEventArgs>
        {
            private readonly INotifyPropertyChanged _source;

            public PropertyChangedObservable(INotifyPropertyChanged source) => _source = source;

            public IDisposable Subscribe(IObserver<PropertyChangedEventArgs> observer)
            {
                PropertyChangedEventHandler handler = (_, e) => observer.OnNext(e);
                _source.PropertyChanged += handler;
                return new Subscription(() => _source.PropertyChanged -= handler);
            }
        }

        private sealed class Subscription : IDisposable
        {
            private Action? _unsubscribe;

            public Subscription(Action unsubscribe) => _unsubscribe = unsubscribe;

            public void Dispose()
            {
                _unsubscribe?.Invoke();
                _unsubscribe = null;
            }
        }
    }
}
