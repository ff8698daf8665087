// Stands in for DorneBex.Mvvm.ViewModel.UserNotificationViewModel of the maker's MVVM library: the user notification on screen and the choice of one of its actions.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using DorneBex.Mvvm.Notification;

namespace DorneBex.Mvvm.ViewModel
{
    public class UserNotificationViewModel : ViewModelBase
    {
        private UserNotification? _notification;

        public UserNotificationViewModel()
        {
            SelectActionCommand = new AsyncRelayCommand<NotificationAction>(SelectAction);
        }

        public UserNotification? Notification
        {
            get => _notification;
            internal set
            {
                if (_notification != null) _notification.Changed -= WhenNotificationChanged;
                if (!SetProperty(ref _notification, value)) return;
                if (value != null) value.Changed += WhenNotificationChanged;
                WhenNotificationChanged(this, EventArgs.Empty);
            }
        }

        public string Caption => _notification?.Caption ?? string.Empty;

        public string Message => _notification?.Message ?? string.Empty;

        public NotificationSeverity Severity => _notification?.Severity ?? NotificationSeverity.Normal;

        public IReadOnlyList<NotificationAction> Actions => _notification?.Actions ?? new List<NotificationAction>();

        public bool Processing => _notification?.Processing ?? false;

        public IAsyncRelayCommand<NotificationAction> SelectActionCommand { get; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _notification != null) _notification.Changed -= WhenNotificationChanged;
            base.Dispose(disposing);
        }

        private void WhenNotificationChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(Caption));
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(Severity));
            OnPropertyChanged(nameof(Actions));
            OnPropertyChanged(nameof(Processing));
        }

        private Task SelectAction(NotificationAction? action)
            => _notification == null || action == null ? Task.CompletedTask : _notification.Select(action);
    }
}
