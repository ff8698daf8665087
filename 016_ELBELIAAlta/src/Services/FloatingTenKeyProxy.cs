/*
 * Creates the floating ten-key window lazily on the first Show and shares one ten-key view model
 * between that window and callers of ViewModel. Until Show has run, window operations do nothing,
 * WindowState reads as Normal, and BringIntoView throws. A window access from another thread is
 * passed to the window's dispatcher. The window's visibility changes are mirrored into IsVisible
 * and forwarded through IsVisibleChanged.
 */
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using DorneBex.Core;
using DorneBex.Mvvm;
using IViewModelLocator = DorneBex.Mvvm.IViewModelLocator;
using System;
using System.Windows;

namespace ELBELIA.Alta.Services
{
    /// <summary>
    /// Provides singleton access to the <see cref="TenKeyViewModel"/> and its <see cref="FloatingTenKeyWindow"/>.
    /// This is necessary since the window wants to share the same ViewModel with the control and you can't provide
    /// view models to windows through <see cref="IViewModelLocator"/> or create the window through <see cref="IServiceLocator"/>
    /// </summary>
    [Injectable<IFloatingTenKey>(InjectAs.Singleton)]
    public sealed class FloatingTenKeyProxy : IFloatingTenKey
    {
        private readonly Lazy<FloatingTenKeyWindow> _lazyFloatingTenKey;
        private readonly Lazy<TenKeyViewModel> _lazyViewModel;

        public FloatingTenKeyProxy(IViewModelLocator viewModelLocator, DorneBex.Mvvm.IDispatcher dispatcher)
        {
            _lazyViewModel = new Lazy<TenKeyViewModel>(() => viewModelLocator.GetViewModel<TenKeyViewModel>());
            // The window is built and its visibility handler attached on the dispatcher thread;
            // after binding, the view model's OnLoad also runs there. Lazy's default thread-safety
            // mode lets only one thread run this factory.
            _lazyFloatingTenKey = new Lazy<FloatingTenKeyWindow>(() =>
            {
                var window = dispatcher.Invoke(() =>
                {
                    var window = new FloatingTenKeyWindow();
                    window.IsVisibleChanged += WhenWindowVisibilityChanges;
                    return window;
                });

                window.BindViewModel(_lazyViewModel.Value);
                dispatcher.Invoke(() => _lazyViewModel.Value.OnLoad());
                return window;
            });
        }

        public bool IsVisible { get; private set; }

        /// <summary>
        /// Reading this creates the view model through the locator without calling OnLoad, which
        /// runs only when the window is first created.
        /// </summary>
        public TenKeyViewModel ViewModel => _lazyViewModel.Value;

        public WindowState WindowState
        {
            get => SafeAccessWindow(w => w.WindowState, WindowState.Normal);
            set => SafeAccessWindow(w => w.WindowState = value);
        }

        public void BringIntoView()
        {
            if (!_lazyFloatingTenKey.IsValueCreated)
            {
                throw new InvalidOperationException("The ten key hasn't been displayed yet and cannot be brought into view");
            }
            SafeAccessWindow(w => w.BringIntoView());
        }

        public void Hide()
        {
            SafeAccessWindow(w => w.Hide());
        }

        public event DependencyPropertyChangedEventHandler? IsVisibleChanged;

        public void Show()
        {
            // Forces window creation so that SafeAccessWindow, which does nothing before then, can
            // show it.
            _ = _lazyFloatingTenKey.Value;
            SafeAccessWindow(w => w.Show());
        }

        /// <summary>
        /// Returns defaultValue without creating the window; otherwise runs the action directly on
        /// the window's own thread, or through its Dispatcher.Invoke and waits for the result.
        /// </summary>
        private T SafeAccessWindow<T>(Func<FloatingTenKeyWindow, T> action, T defaultValue)
        {
            if (!_lazyFloatingTenKey.IsValueCreated)
            {
                return defaultValue;
            }
            if (_lazyFloatingTenKey.Value.CheckAccess())
            {
                return action(_lazyFloatingTenKey.Value);
            }

            return _lazyFloatingTenKey.Value.Dispatcher.Invoke(() => action(_lazyFloatingTenKey.Value));
        }

        private void SafeAccessWindow(Action<FloatingTenKeyWindow> action)
        {
            if (!_lazyFloatingTenKey.IsValueCreated)
            {
                return;
            }
            if (_lazyFloatingTenKey.Value.CheckAccess())
            {
                action(_lazyFloatingTenKey.Value);
                return;
            }

            _lazyFloatingTenKey.Value.Dispatcher.Invoke(() => action(_lazyFloatingTenKey.Value));
        }

        private void WhenWindowVisibilityChanges(object? sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not FloatingTenKeyWindow window)
            {
                return;
            }

            IsVisible = window.IsVisible;
            // IsVisible is updated before handlers run, and the window, not the proxy, is passed
            // as the sender.
            IsVisibleChanged?.Invoke(window, e);
        }
    }
}
