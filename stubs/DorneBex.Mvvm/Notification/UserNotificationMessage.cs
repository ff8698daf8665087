// Stands in for the screen message of the maker's MVVM library that puts a user notification on screen until it is answered.
using System;
using DorneBex.Mvvm.ViewModel;

namespace DorneBex.Mvvm.Notification
{
    public sealed class UserNotificationMessage : ScreenChangeMessage<UserNotificationViewModel>
    {
        public UserNotificationMessage(UserNotification notification)
            : base(ViewContext.Application)
        {
            Notification = notification;
            Type = ScreenRequestType.UserInterface;
            EventHandler? once = null;
            once = (_, _) =>
            {
                notification.Completed -= once;
                _ = TryHide();
            };
            notification.Completed += once;
        }

        public UserNotification Notification { get; }

        /// <summary>A notification answered before its screen appeared hides again at once.</summary>
        protected internal override async System.Threading.Tasks.Task OnAppeared(IViewNavigation viewHost, IViewModel viewModel, bool isReshow)
        {
            await base.OnAppeared(viewHost, viewModel, isReshow).ConfigureAwait(false);
            if (Notification.IsCompleted) _ = Hide();
        }

        protected override void OnSetViewModel(UserNotificationViewModel value) => value.Notification = Notification;
    }
}
