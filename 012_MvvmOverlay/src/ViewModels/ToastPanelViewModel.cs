/*
 * Holds the toast popup and panel state. Notifications from NotificationHub are inserted
 * newest-first into Toasts, capped at MaxToastCount. Each insert shows the popup (IsOut) and the
 * panel and starts or restarts a one-shot auto-hide timer. When the timer fires it retracts only
 * the popup; toasts stay listed until RemoveToast or ClearWarnings removes them. One ToastCount
 * per severity watches Toasts for per-severity badges. The timer callback runs on a thread-pool
 * thread, so every access to _timer is taken under _locker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.Properties;

namespace Mvvm.Overlay.ViewModels
{
    public class ToastPanelViewModel : ViewModelBase
    {
        public const Int32 MaxToastCount = 20;
        private const Double DefaultTimeout = 5.0; // seconds

        private TimeSpan? _autoHideTimeout;
        private ICommand _clearWarningsCommand;
        private readonly Object _locker = new Object();
        private ICommand _mouseDownCommand;
        private Boolean _showPanel;
        private Timer _timer;
        private ICommand _toggleVisibilityCommand;
        private Boolean _visibility;
        private readonly ObservableCollection<ToastViewModel> _warningMessages = new ObservableCollection<ToastViewModel>();
        private IList<ToastCount> _toastCounts;

        /// <summary>
        /// Toasts is a field initialiser, so it already exists when each ToastCount subscribes to
        /// it here. One counter is made for every value of NotificationSeverity.
        /// </summary>
        public ToastPanelViewModel()
        {
            ShowPanel = false;
            IsOut = false;

            // populate toast counts
            var severities = Enum.GetValues(typeof(NotificationSeverity));
            ToastCounts = new List<ToastCount>();
            foreach (var severity in severities)
            {
                ToastCounts.Add(new ToastCount(this, (NotificationSeverity)severity));
            }
            
            NotificationHub.ToastNotificationRequest += WhenAToastNotificationIsReceived;
        }

        public ICommand ClearWarningsCommand
        {
            get { return _clearWarningsCommand ?? (_clearWarningsCommand = new RelayCommand(ClearWarnings)); }
        }

        public Boolean IsOut
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                RaisePropertyChanged(() => IsOut);
            }
        }

        /// <summary>
        /// True while an auto-hide timer is pending. DisableTimer clears it whether the timer fired
        /// or was stopped.
        /// </summary>
        public Boolean AutoHideActive
        {
            get
            {
                lock (_locker)
                {
                    return (_timer != null);
                }
            }
        }
        
        /// <summary>
        /// By default a mouse-down stops the auto-hide, so the popup stays out while the user
        /// interacts with it.
        /// </summary>
        public ICommand MouseDownCommand
        {
            get { return _mouseDownCommand ?? (_mouseDownCommand = new RelayCommand(DisableTimer)); }
            set
            {
                _mouseDownCommand = value;
                RaisePropertyChanged(() => MouseDownCommand);
            }
        }

        public Boolean ShowPanel
        {
            get { return _showPanel; }
            set
            {
                _showPanel = value; 
                RaisePropertyChanged(() => ShowPanel);
            }
        }

        public ObservableCollection<ToastViewModel> Toasts
        {
            get { return _warningMessages; }
        }

        public ICommand ToggleVisibilityCommand
        {
            get { return _toggleVisibilityCommand ?? (_toggleVisibilityCommand = new RelayCommand(ToggleVisibility, CanToggleVisibility)); }
        }

        /// <summary>
        /// When unset, the timeout is five seconds, and values of zero or below are rejected. A new
        /// value only takes effect the next time StartWarningTimer runs.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "TimeSpan isn't a reference type.")]
        public TimeSpan AutoHideTimeout
        {
            get { return _autoHideTimeout ?? TimeSpan.FromSeconds(DefaultTimeout); }
            set
            {
                if (value.TotalMilliseconds <= 0)
                {
                    throw new InvalidOperationException();
                }
                
                _autoHideTimeout = value;
            }
        }

        public IList<ToastCount> ToastCounts {
            get { return _toastCounts; }
            set {
                _toastCounts = value; 
                RaisePropertyChanged(() => ToastCounts);
            } 
        }

        /// <summary>
        /// Detaches from the hub and stops the timer, then cleans up every toast and counter so
        /// their event subscriptions are released.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            DisableTimer();

            NotificationHub.ToastNotificationRequest -= WhenAToastNotificationIsReceived;
            
            foreach (var toast in Toasts)
            {
                toast.Cleanup();
            }

            foreach (var toastCount in ToastCounts)
            {
                toastCount.Cleanup();
            }
        }

        /// <summary>
        /// Passed to each ToastViewModel as its dismiss action. Any dismissal also stops auto-hide.
        /// The toast is cleaned up at once, but it is removed from Toasts through InvokeOnUI, and
        /// the panel hides once the last toast is gone.
        /// </summary>
        public void RemoveToast(ToastViewModel notification)
        {
            if (notification == null)
            {
                return;
            }

            DisableTimer();
            notification.Cleanup();

            Application.Current.InvokeOnUI(() =>
            {
                this.Toasts.Remove(notification);

                if (this.Toasts.Count == 0)
                {
                    this.ShowPanel = false;
                }
            });
        }

        private Boolean CanToggleVisibility()
        {
            return true;
        }

        /// <summary>
        /// Works on a copy, because removing from Toasts while enumerating it would throw.
        /// Afterwards the timer is stopped and the popup and panel are both hidden.
        /// </summary>
        private void ClearWarnings()
        {
            if (Toasts == null)
            {
                return;
            }

            // we don't want to use Clear() since the Cleanup won't get called
            var toasts = new List<ToastViewModel>(Toasts);
            foreach (var toast in toasts)
            {
                toast.Cleanup(); // cleanup before removing from the observable collection
                Toasts.Remove(toast);
            }

            DisableTimer();

            IsOut      = false;
            ShowPanel = false;
        }

        private void DisableTimer()
        {
            lock (_locker)
            {
                if (_timer == null)
                {
                    return;
                }

                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// The newest toast goes to index 0 and the oldest are dropped from the end. For example,
        /// with 20 listed, a 21st insert makes 21 and one removal brings it back to 20. Each toast
        /// gets RemoveToast as its dismiss action.
        /// </summary>
        private void InsertToast(ToastNotification notification)
        {
            Toasts.Insert(0, new ToastViewModel(notification, RemoveToast));

            // Don't store too many notificagions in the list
            while (Toasts.Count > MaxToastCount)
            {
                Toasts.RemoveAt(Toasts.Count - 1); // remove the last item
            }

            IsOut = true; // show popup
            ShowPanel   = true; // show panel
            StartWarningTimer(); // restart warning timer to auto-hide the toast popup
        }

        /// <summary>
        /// An existing timer is pushed back to a full AutoHideTimeout rather than replaced, so each
        /// new toast gives the popup a fresh interval. The infinite period makes the timer fire
        /// only once.
        /// </summary>
        private void StartWarningTimer()
        {
            lock (_locker)
            {
                if (_timer != null)
                {
                    _timer.Change(AutoHideTimeout, Timeout.InfiniteTimeSpan);
                    return;
                }

                // Set a timer to prevent showing warning notifications eternally.
                // Only set this timer if it isn't already active - this way the
                // timeout will always work after the first notification appears.
                _timer = new Timer(WhenTimeoutOccurs, null, AutoHideTimeout, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Runs on the timer's thread-pool thread. Only the popup is retracted; ShowPanel and the
        /// toasts are left as they are.
        /// </summary>
        private void WhenTimeoutOccurs(Object sender)
        {
            IsOut = false;
            DisableTimer();
        }

        /// <summary>
        /// A manual toggle also ends auto-hide, so a popup the user opened stays open.
        /// </summary>
        private void ToggleVisibility()
        {
            IsOut = !IsOut;
            DisableTimer();
        }

        [ContractVerification(false)]
        private void WhenAToastNotificationIsReceived(object sender, NotificationEventArgs<ToastNotification> e)
        {
            // Inserting is deferred through BeginInvokeOnUI instead of changing Toasts directly in
            // this handler.
            Application.Current.BeginInvokeOnUI(() => InsertToast(e.Notification));
        }
    }
}
