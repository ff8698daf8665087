// Stands in for the navigation queries of the maker's MVVM library: dialogs and screens on a navigation stack.
using System;
using System.Linq;

namespace DorneBex.Mvvm
{
    public static class ViewNavigationExtensions
    {
        /// <summary>True while a modal screen is on the stack.</summary>
        public static bool IsDialogShowing(this IViewNavigation navigation)
            => navigation.Stack.Any(m => m.Type == ScreenRequestType.ModalScreen);

        public static bool IsScreenInStack<T>(this IViewNavigation navigation) where T : ScreenChangeMessage
            => navigation.Stack.OfType<T>().Any();

        /// <summary>The current <see cref="IsDialogShowing"/> at once, then each change of it as screens change.</summary>
        public static IObservable<bool> ObserveIsDialogShowing(this IViewNavigation navigation)
            => new DialogShowingObservable(navigation);

        private sealed class DialogShowingObservable : IObservable<bool>
        {
            private readonly IViewNavigation _navigation;

            public DialogShowingObservable(IViewNavigation navigation) => _navigation = navigation;

            public IDisposable Subscribe(IObserver<bool> observer)
            {
                var gate = new object();
                var last = _navigation.IsDialogShowing();
                observer.OnNext(last);
                EventHandler handler = (_, _) =>
                {
                    var now = _navigation.IsDialogShowing();
                    lock (gate)
                    {
                        if (now == last) return;
                        last = now;
                    }
                    observer.OnNext(now);
                };
                _navigation.ScreenChanged += handler;
                return new Unsubscriber(() => _navigation.ScreenChanged -= handler);
            }
        }

        private sealed class Unsubscriber : IDisposable
        {
            private Action? _dispose;

            public Unsubscriber(Action dispose) => _dispose = dispose;

            public void Dispose()
            {
                _dispose?.Invoke();
                _dispose = null;
            }
        }
    }
}
