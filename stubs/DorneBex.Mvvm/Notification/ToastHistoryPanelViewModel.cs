// Stands in for DorneBex.Mvvm.Notification.ToastHistoryPanelViewModel of the maker's MVVM library: the list of toasts shown so far.
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm.Notification
{
    public class ToastHistoryPanelViewModel : ViewModelBase
    {
        private readonly object _sync = new();

        public ToastHistoryPanelViewModel()
        {
            ClearCommand = new RelayCommand(Clear);
            NotificationHub.ToastNotificationRequest += WhenToastRequested;
        }

        public ObservableCollection<ToastNotification> Toasts { get; } = new();

        public IRelayCommand ClearCommand { get; }

        private void WhenToastRequested(object? sender, NotificationEventArgs<ToastNotification> e)
        {
            lock (_sync) Toasts.Insert(0, e.Notification);
        }

        private void Clear()
        {
            lock (_sync) Toasts.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) NotificationHub.ToastNotificationRequest -= WhenToastRequested;
            base.Dispose(disposing);
        }
    }
}
