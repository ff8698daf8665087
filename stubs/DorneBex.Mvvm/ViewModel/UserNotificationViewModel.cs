// Stands in for DorneBex.Mvvm.ViewModel.UserNotificationViewModel of the maker's MVVM library: the user notification on screen and the choice of one of its actions.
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
                if (!SetProperty(ref _notification, value)) return;
                OnPropertyChanged(nameof(Caption));
                OnPropertyChanged(nameof(Message));
                OnPropertyChanged(nameof(Severity));
                OnPropertyChanged(nameof(Actions));
            }
        }

        public string Caption => _notification?.Caption ?? string.Empty;

        public string Message => _notification?.Message ?? string.Empty;

        public NotificationSeverity Severity => _notification?.Severity ?? NotificationSeverity.Normal;

        public IReadOnlyList<NotificationAction> Actions => _notification?.Actions ?? new List<NotificationAction>();

        public IAsyncRelayCommand<NotificationAction> SelectActionCommand { get; }

        private Task SelectAction(NotificationAction? action)
            => _notification == null || action == null ? Task.CompletedTask : _notification.Select(action);
    }
}
