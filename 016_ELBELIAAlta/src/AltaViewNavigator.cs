/*
 * Exposes the main window's view model as one injectable IViewNavigation, looking it up lazily
 * because it may not exist when this singleton is built. Read-only members fall back to empty or
 * false while nothing is resolved. ShowView, HideView and NavigateHome throw
 * InvalidOperationException in that case. Once found, the view model is cached for the singleton's
 * lifetime, and its ScreenChanged events are re-raised through a weak event manager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using WeakEventManager = AsyncAwaitBestPractices.WeakEventManager;
using DorneBex.Core;
using DorneBex.Mvvm;
using ELBELIA.Alta.Views;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Navigation for Alta Desktop, forwarding to the navigation of the main window.
    /// </summary>
    [Injectable(InjectAs.Singleton)]
    [Injectable<IViewNavigation>(InjectAs.ForwardSingleton)]
    public sealed class AltaViewNavigator : IViewNavigation
    {
        private readonly object _navLock = new();
        private readonly WeakEventManager _weakEventManager = new();
        /// <summary>
        /// Written at most once, inside _navLock, and never cleared. Null means the main window or
        /// its view model was not ready at the last lookup.
        /// </summary>
        private IViewNavigation? _mainNavigation;

        /// <summary>
        /// Each access calls GetNavigation, which becomes a plain field read once a lookup has
        /// succeeded.
        /// </summary>
        private IViewNavigation? ViewNavigation => GetNavigation();

        public ScreenChangeMessage? CurrentScreen => ViewNavigation?.CurrentScreen;

        public bool IsNavigatingHome => ViewNavigation?.IsNavigatingHome ?? false;

        public ICommand? NavigateBackCommand => ViewNavigation?.NavigateBackCommand;

        public IReadOnlyList<ScreenChangeMessage> Stack => ViewNavigation?.Stack ?? Array.Empty<ScreenChangeMessage>();

        public bool CanNavigateBack()
            => ViewNavigation?.CanNavigateBack() ?? false;

        public Task HideView(ScreenRequest request)
        {
            ThrowIfNavigationNotAvailable();
            // The null-forgiving operator holds because the check above left a non-null value
            // cached, and the cache is never reset.
            return ViewNavigation!.HideView(request);
        }

        public Task<bool> NavigateHome()
        {
            ThrowIfNavigationNotAvailable();
            return ViewNavigation!.NavigateHome();
        }

        public event EventHandler? ScreenChanged
        {
            // Handlers are held weakly, so a subscriber can still be collected without
            // unsubscribing.
            add => _weakEventManager.AddEventHandler(value, nameof(ScreenChanged));
            remove => _weakEventManager.RemoveEventHandler(value, nameof(ScreenChanged));
        }

        public Task ShowView(ScreenRequest request)
        {
            ThrowIfNavigationNotAvailable();
            return ViewNavigation!.ShowView(request);
        }

        private IViewNavigation? GetNavigation()
        {
            var navigation = _mainNavigation;
            if (navigation != null)
            {
                return navigation;
            }

            if (Application.Current?.Dispatcher == null)
            {
                return null;
            }

            MainWindow? mainWindow;
            // Application.MainWindow belongs to the UI thread, so a call from another thread
            // reads it through a synchronous Dispatcher.Invoke. The window and its view model are
            // read before taking the lock, which the UI thread may be waiting for.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                mainWindow = Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow) as MainWindow;
            }
            else
            {
                mainWindow = Application.Current.MainWindow as MainWindow;
            }
            var mainViewModel = mainWindow?.ViewModel;

            lock (_navLock)
            {
                // Another caller may have resolved the view model while this one was reading the
                // window. Checking again under the lock means the handler is subscribed to
                // ScreenChanged only once.
                if (_mainNavigation != null)
                {
                    return _mainNavigation;
                }

                _mainNavigation = mainViewModel;
                if (_mainNavigation != null)
                {
                    _mainNavigation.ScreenChanged += WhenMainNavigationScreenChanged;
                }

                return _mainNavigation;
            }
        }

        private void WhenMainNavigationScreenChanged(object? sender, EventArgs e)
        {
            // The sender passed on is the main navigation, not this forwarder.
            _weakEventManager.RaiseEvent(sender, e, nameof(ScreenChanged));
        }

        private void ThrowIfNavigationNotAvailable()
        {
            if (ViewNavigation == null)
            {
                throw new InvalidOperationException("Navigation is not available yet.");
            }
        }
    }
}
