/*
 * Overlay message for a progress display in ProgressOverlay with ProgressOverlayViewModel. Status
 * and Progress raise StatusChanged and ProgressChanged on every assignment, even when the value is
 * unchanged, so a view model can mirror them while the overlay is up. Show builds a high-priority
 * message, sends it to the default host and returns it, so the caller can update it and later call
 * RequestHide.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using Mvvm.Overlay.Views;

namespace Mvvm.Overlay
{
    public class ProgressOverlayMessage : OverlayMessage<OverlayResult>
    {
        private int _progress;
        private string _status;

        public ProgressOverlayMessage(string status = null,
                                   bool indeterminant = true,
                                   NotificationPriority priority = NotificationPriority.High) :
                                       base(typeof(ProgressOverlay),
                                       typeof(ProgressOverlayViewModel),
                                       NotificationPriority.Normal)
        {
            // The base constructor is given Normal, but it is overwritten here with the requested
            // priority, which defaults to High.
            Priority = priority;
            Indeterminant = indeterminant;
            Status = status;
            // HasStatus is set only here, so a status assigned after construction does not change
            // it.
            if (!string.IsNullOrEmpty(Status)) HasStatus = true;
        }

        public bool AllowsCancellation
        {
            // Cancellation is offered only when a command has been supplied.
            get { return CancelCommand != null; }
        }
        public bool HasStatus { get; private set; }

        /// <summary>
        /// User defined status message to display to the user.  Whenever this value is set
        /// a <see cref="StatusChanged"/> event will be raised.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaiseStatusChanged();
            }
        }
        public bool Indeterminant { get; private set; }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler StatusChanged;

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            var handler = ProgressChanged;
            if (handler != null) handler(this, e);
        }

        protected virtual void RaiseStatusChanged()
        {
            var handler = StatusChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                // The value is not clamped, so any int, including values outside 0 to 100, is
                // reported as the percentage.
                OnProgressChanged(new ProgressChangedEventArgs(_progress, null));
            }
        }

        public ICommand CancelCommand { get; set; }

        public static ProgressOverlayMessage Show(string status = null, bool indeterminant = true)
        {
            var message = new ProgressOverlayMessage(status, indeterminant, NotificationPriority.High);
            message.Send();
            return message;
        }

        public void RequestHide(OverlayMessageResult result = OverlayMessageResult.None)
        {
            // Wraps the enum in an OverlayResult with no data, defaulting to None.
            RequestHide(new OverlayResult(result));
        }
    }
}
