/*
 * Acts as the application's main window. It binds the main view model, saves the window's
 * placement, passes raw Win32 messages to subscribers and exposes its own members through the view
 * interfaces. The constructor merges size and location changes and throttles them, so placement is
 * saved only once moving stops. OnSourceInitialized hooks the window procedure, registers USB
 * device notifications and restores the saved placement. Every window message becomes a
 * WindowsMessageReceivedEventArgs, which raises MessageReceived and, for device changes,
 * DeviceChanged. BindViewModel sets DataContext on the UI thread and installs a drag-drop target
 * that is torn down again when the view model is unbound or disposed.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Dapplo.Microsoft.Extensions.Hosting.Wpf;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using DorneBex.Wpf;
using DorneBex.Wpf.Views;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using ELBELIA.Devices;
using AsyncAwaitBestPractices;
using GongSolutions.Wpf.DragDrop;
using ELBELIA.Alta.Properties;
using System.Windows.Automation.Peers;
using System.Windows.Input;

namespace ELBELIA.Alta.Views
{
    [AutoView(typeof(MainWindowViewModel))]
    [Injectable(InjectAs.Singleton)]
    [Injectable<IWindowView>(InjectAs.ForwardSingleton)]
    [Injectable<IWindowMessageHandler>(InjectAs.ForwardSingleton)]
    [Injectable<IDeviceChangeNotifier>(InjectAs.ForwardSingleton)]
    public partial class MainWindow : MelbevoWindow, IWindowMessageHandler, IDeviceChangeNotifier, IWpfShell, IView<MainWindowViewModel>, IView, IWindowView, IWinView, IWinView<MainWindowViewModel>
    {
        /// <summary>
        /// Built with this window and Clean as its cleanup callback; the field keeps the helper
        /// referenced for the window's lifetime.
        /// </summary>
        private readonly MainWindowCloseHelper _closeHelper;

        /// <summary>
        /// Set only by BindViewModel; the ViewModel property prefers it and falls back to casting
        /// DataContext while it is null.
        /// </summary>
        private MainWindowViewModel? _boundViewModel;

        public MainWindow()
        {
            InitializeComponent();

            // Loading of view model data is deferred until the window has been loaded; see
            // WhenLoaded.
            this.Loaded += WhenLoaded;
            // Both event kinds are mapped to Unit so a move and a resize feed one stream and
            // restart the same 2-second throttle. A drag lasting 5 seconds therefore saves once, 2
            // seconds after the last move. ObserveOnDispatcher brings the callback back to the UI
            // thread, because the throttle fires on ReactiveSchedulers.ThrottleScheduler and
            // SavePlacement reads window state.
            Observable.Merge(
                    Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
                        h => this.SizeChanged += h,
                        h => this.SizeChanged -= h)
                        .Select(_ => Unit.Default),
                    Observable.FromEventPattern(
                        h => this.LocationChanged += h,
                        h => this.LocationChanged -= h)
                        .Select(_ => Unit.Default)
                )
                .Throttle(TimeSpan.FromSeconds(2), ReactiveSchedulers.ThrottleScheduler)
                .ObserveOnDispatcher()
                .Subscribe(_ => SavePlacement());

            _closeHelper = new MainWindowCloseHelper(this, Clean);
        }

        public event EventHandler<DeviceChangedEventArgs>? DeviceChanged;

        public event EventHandler<WindowsMessageReceivedEventArgs>? MessageReceived;

        /// <summary>
        /// Cleanup handed to the close helper: it sends a "CloseFloatingButton" notification to any
        /// WeakReferenceMessenger recipients and undoes the USB registration made in
        /// OnSourceInitialized. It completes synchronously.
        /// </summary>
        private Task Clean()
        {
            WeakReferenceMessenger.Default.Send<NotificationMessage>(new NotificationMessage("CloseFloatingButton"));

            UsbNotification.UnregisterUsbDeviceNotification();
            return Task.CompletedTask;
        }

        /// <summary>
        /// When the EnableAccessibility setting is off, automation clients get a peer that reports
        /// no children, so the window's element tree is hidden from them.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return Properties.Settings.Default.EnableAccessibility
                ? base.OnCreateAutomationPeer()
                : new FakeWindowsPeer(this);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle only exists from OnSourceInitialized onward, so the hook and the
            // USB registration cannot move into the constructor.
            var hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (hwndSource != null)
            {
                hwndSource.AddHook(WhenWindowMessageReceived);

                UsbNotification.RegisterUsbDeviceNotification(hwndSource.Handle);
            }

            // If the saved placement cannot be applied, the window opens maximized instead.
            if (!WindowPlacement.SetPlacement(this, Settings.Default.MainWindowPlacement))
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        protected virtual void RaiseDeviceChanged(DeviceChangedEventArgs e)
        {
            this.DeviceChanged?.Invoke(this, e);
        }

        /// <summary>
        /// MessageReceived subscribers see the raw message before any DeviceChanged subscriber
        /// runs.
        /// </summary>
        protected virtual void RaiseWindowsMessageReceived(WindowsMessageReceivedEventArgs e)
        {
            this.MessageReceived?.Invoke(this, e);

            // Auto-raise DeviceChanged for device connection/disconnection messages
            if (e.DeviceChange)
            {
                // The original message args are passed along so device handlers can still inspect
                // the raw message.
                RaiseDeviceChanged(new DeviceChangedEventArgs(e.UsbDeviceAdded, e.UsbDeviceRemoved, e));
            }
        }

        private void CloseWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles between maximized and restored; any non-maximized state, minimized included,
        /// maximizes.
        /// </summary>
        private void MaximizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                SystemCommands.RestoreWindow(this);
            }
            else
            {
                SystemCommands.MaximizeWindow(this);
            }
        }

        private void MinimizeWindowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        /// <summary>
        /// Runs after each throttled burst of moves or resizes, storing the placement in settings
        /// and persisting it right away.
        /// </summary>
        private void SavePlacement()
        {
            Properties.Settings.Default.MainWindowPlacement = WindowPlacement.GetPlacement(this);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// BeginInvoke at Background priority lets pending higher-priority dispatcher work such as
        /// layout run first. Task.Run then moves loading off the UI thread. The "Loading..."
        /// message is disposed by await using when the try block exits, so it is gone before an
        /// error toast appears. Any exception, including one from a null ViewModel, is traced and
        /// shown as a "Load Failed" toast.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await using var msg = await ProgressMessage.ShowAsync("Loading...");
                        await ViewModel.OnAppeared();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.ToString());
                        await ToastNotification.ShowError(ex.Message, "Load Failed");
                    }
                }).SafeFireAndForget();
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Runs for every message the window procedure receives. Handled is copied back from the
        /// args, so a subscriber that sets it marks the message as handled for WPF. The return
        /// value is always IntPtr.Zero.
        /// </summary>
        private IntPtr WhenWindowMessageReceived(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // Create event args with all relevant information
            var args = new WindowsMessageReceivedEventArgs(hwnd, msg, wparam, lparam, handled, this);
            
            // Let derived classes or subscribers handle the message
            RaiseWindowsMessageReceived(args);
            
            // Use the handled flag from the args in case it was modified by an event handler
            handled = args.Handled;

            return IntPtr.Zero;
        }

        /// <summary>
        /// Created in OnViewModelBound for each binding and set back to null in OnViewModelUnbound.
        /// </summary>
        private AppDropTarget? _dropHandler;

        /// <summary>
        /// Binds the specified ViewModel to this View.
        /// </summary>
        /// <param name="viewModel">ViewModel to bind.</param>
        public void BindViewModel(MainWindowViewModel viewModel)
        {
            // The previous view model, which may come from the DataContext fallback, is
            // unsubscribed and unbound first. Rebinding therefore leaves no duplicate handlers and
            // no second drop target.
            if (ViewModel != null)
            {
                ViewModel.Disposed -= WhenViewModelDisposed;
                ViewModel.PropertyChanged -= WhenViewModelPropertyChanged;
                OnViewModelUnbound(ViewModel);
            }
            // DataContext is a dependency property, so it is set on the UI thread; callers on
            // other threads block in Dispatcher.Invoke until binding finishes. A null view model
            // clears the binding without subscribing to anything.
            if (Dispatcher.CheckAccess())
            {
                _boundViewModel = viewModel;
                this.DataContext = viewModel;
                if (viewModel != null)
                {
                    viewModel.Disposed += WhenViewModelDisposed;
                    viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                    OnViewModelBound(viewModel);
                }
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    _boundViewModel = viewModel;
                    this.DataContext = viewModel;
                    if (viewModel != null)
                    {
                        viewModel.Disposed += WhenViewModelDisposed;
                        viewModel.PropertyChanged += WhenViewModelPropertyChanged;
                        OnViewModelBound(viewModel);
                    }
                });
            }
        }

        /// <summary>
        /// Returns null when DataContext is not a MainWindowViewModel. It marshals to the UI thread
        /// so ViewModel can be read from WhenLoaded's thread-pool task.
        /// </summary>
        private MainWindowViewModel? SafeCastDataContext()
        {
            if (Dispatcher.CheckAccess())
            {
                return this.DataContext as MainWindowViewModel;
            }
            else
            {
                return Dispatcher.Invoke(() => this.DataContext as MainWindowViewModel);
            }
        }

        /// <summary>
        /// Binds the specified ViewModel to this View.
        /// </summary>
        /// <param name="viewModel">ViewModel to bind.</param>
        void DorneBex.Mvvm.IView.BindViewModel(IViewModel viewModel) => BindViewModel((MainWindowViewModel)viewModel);

        /// <summary>
        /// Gets the bound ViewModel.
        /// </summary>
        public new MainWindowViewModel? ViewModel => _boundViewModel ?? SafeCastDataContext();

        /// <summary>
        /// Gets the bound ViewModel.
        /// </summary>
        IViewModel? DorneBex.Mvvm.IView.ViewModel => this.ViewModel;

        /// <summary>
        /// Only Disposed is unsubscribed and the drop target removed; _boundViewModel, DataContext
        /// and the PropertyChanged subscription stay as they are.
        /// </summary>
        private void WhenViewModelDisposed(object? sender, EventArgs e)
        {
            if (sender is not MainWindowViewModel viewModel) return;
            viewModel.Disposed -= WhenViewModelDisposed;
            OnViewModelUnbound(viewModel);
        }

        private void WhenViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is not MainWindowViewModel viewModel) return;
        }

        /// <summary>
        /// The drop target combines the view model with the navigation control's presenter.
        /// Dispatcher.Invoke is used because binding may have started off the UI thread; on the UI
        /// thread it runs the call directly.
        /// </summary>
        private void OnViewModelBound(MainWindowViewModel viewModel)
        {
            _dropHandler = new AppDropTarget(viewModel, NavigationViewControl.Presenter);
            Dispatcher.Invoke(() =>
            {
                GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(this, _dropHandler);
            });
        }

        /// <summary>
        /// Disposes the drop target before detaching it. Detaching is skipped once dispatcher
        /// shutdown has begun, because Invoke can no longer run there, and any error while
        /// detaching is swallowed.
        /// </summary>
        private void OnViewModelUnbound(MainWindowViewModel viewModel)
        {
            _dropHandler.TryDispose();
            _dropHandler = null;
            if (!Dispatcher.HasShutdownStarted && !Dispatcher.HasShutdownFinished)
            {
                try
                {
                    Dispatcher.Invoke(() =>
                    {
                        GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(this, null!);
                    });
                }
                catch
                {
                    // Ignore errors unhooking the drop handler during shutdown.
                }
            }
        }

        /// <summary>
        /// These explicit interface events forward to the window's own events, so interface
        /// subscribers attach directly to the real Window events.
        /// </summary>
        event EventHandler IWindowView.Activated
        {
            add
            {
                this.Activated += value;
            }
            remove
            {
                this.Activated -= value;
            }
        }

        void IWindowView.Close() => this.Close();

        event EventHandler IWindowView.Closed
        {
            add
            {
                this.Closed += value;
            }
            remove
            {
                this.Closed -= value;
            }
        }

        event System.ComponentModel.CancelEventHandler IWindowView.Closing
        {
            add
            {
                this.Closing += value;
            }
            remove
            {
                this.Closing -= value;
            }
        }

        event EventHandler IWindowView.Deactivated
        {
            add
            {
                this.Deactivated += value;
            }
            remove
            {
                this.Deactivated -= value;
            }
        }

        void IWindowView.Show() => this.Show();

        bool? IWindowView.ShowDialog() => this.ShowDialog();

        /// <summary>
        /// Each IWinView member reads or writes the matching property of the window itself, with no
        /// state of its own.
        /// </summary>
        double IWinView.ActualHeight => this.ActualHeight;

        double IWinView.ActualWidth => this.ActualWidth;

        double IWinView.Height { get => this.Height; set => this.Height = value; }

        HorizontalAlignment IWinView.HorizontalAlignment { get => this.HorizontalAlignment; set => this.HorizontalAlignment = value; }

        bool IWinView.IsFocused => this.IsFocused;

        bool IWinView.IsVisible => this.IsVisible;

        Thickness IWinView.Margin { get => this.Margin; set => this.Margin = value; }

        double IWinView.MaxHeight { get => this.MaxHeight; set => this.MaxHeight = value; }

        double IWinView.MaxWidth { get => this.MaxWidth; set => this.MaxWidth = value; }

        double IWinView.MinHeight { get => this.MinHeight; set => this.MinHeight = value; }

        double IWinView.MinWidth { get => this.MinWidth; set => this.MinWidth = value; }

        object? IWinView.Tag { get => this.Tag; set => this.Tag = value; }

        VerticalAlignment IWinView.VerticalAlignment { get => this.VerticalAlignment; set => this.VerticalAlignment = value; }

        Visibility IWinView.Visibility { get => this.Visibility; set => this.Visibility = value; }

        double IWinView.Width { get => this.Width; set => this.Width = value; }

        bool IWinView.IsLoaded => this.IsLoaded;

        event DependencyPropertyChangedEventHandler IWinView.DataContextChanged
        {
            add
            {
                this.DataContextChanged += value;
            }
            remove
            {
                this.DataContextChanged -= value;
            }
        }

        event DependencyPropertyChangedEventHandler IWinView.IsVisibleChanged
        {
            add
            {
                this.IsVisibleChanged += value;
            }
            remove
            {
                this.IsVisibleChanged -= value;
            }
        }

        event MouseButtonEventHandler IWinView.MouseDown
        {
            add
            {
                this.MouseDown += value;
            }
            remove
            {
                this.MouseDown -= value;
            }
        }

        event MouseButtonEventHandler IWinView.MouseUp
        {
            add
            {
                this.MouseUp += value;
            }
            remove
            {
                this.MouseUp -= value;
            }
        }

        event RoutedEventHandler IWinView.Loaded
        {
            add
            {
                this.Loaded += value;
            }
            remove
            {
                this.Loaded -= value;
            }
        }

        /// <summary>
        /// Used when accessibility is disabled. Returning null from GetChildrenCore exposes no
        /// child peers below the window.
        /// </summary>
        private class FakeWindowsPeer : WindowAutomationPeer
        {
            public FakeWindowsPeer(Window window) : base(window)
            {
                
            }

            protected override List<AutomationPeer>? GetChildrenCore() => null;
        }
    }
}
