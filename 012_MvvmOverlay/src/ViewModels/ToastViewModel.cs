/*
 * Wraps one ToastNotification for display in the toast panel, forwarding its Caption, Message,
 * Severity and TimeStamp. A dismissal requested by the notification itself, or through
 * RemoveCommand, calls the dismiss action with this view model; the panel passes its RemoveToast
 * there. Cleanup detaches both notification handlers and has to be called once the toast is
 * removed.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mvvm.Overlay.Notification;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.ViewModels
{
    public sealed class ToastViewModel : ViewModelBase
    {
        private readonly Action<ToastViewModel> _dismissAction;
        private readonly ToastNotification _notification;
        private ICommand _removeCommand;

        /// <summary>
        /// Both arguments are required, because the getters read the notification and Dismiss
        /// invokes the action unconditionally.
        /// </summary>
        public ToastViewModel(ToastNotification notification, Action<ToastViewModel> dismissAction)
        {
            if (notification == null)
            {
                throw new ArgumentNullException("notification");
            }
            if (dismissAction == null)
            {
                throw new ArgumentNullException("dismissAction");
            }

            _notification  = notification;
            _dismissAction = dismissAction;

            _notification.Changed          += WhenNotificationChanges;
            _notification.DismissRequested += WhenNotificationDismissRequested;
        }

        private void WhenNotificationDismissRequested(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Only Caption and Message are re-raised when the notification changes; the other
        /// forwarded properties are not announced.
        /// </summary>
        [ContractVerification(false)]
        private void WhenNotificationChanges(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => Caption);
            RaisePropertyChanged(() => Message);
        }

        public String Caption
        {
            get { return _notification.Caption; }
        }

        public ToastNotification Notification
        {
            get { return _notification; }
        }

        public String Message
        {
            get { return _notification.Message; }
        }

        public NotificationSeverity Severity
        {
            get { return _notification.Severity; }
        }

        public DateTime TimeStamp
        {
            get { return _notification.TimeStamp; }
        }

        public ICommand RemoveCommand
        {
            get { return _removeCommand ?? (_removeCommand = new RelayCommand(Dismiss)); }
        }

        /// <summary>
        /// Removes nothing itself; the owner of the action decides what dismissal does.
        /// </summary>
        private void Dismiss()
        {
            _dismissAction.Invoke(this);
        }

        public override void Cleanup()
        {
            base.Cleanup();

            _notification.Changed          -= WhenNotificationChanges;
            _notification.DismissRequested -= WhenNotificationDismissRequested;
        }
    }
}
