/*
 * View model for a progress overlay that mirrors one ProgressOverlayMessage at a time. OnLoad
 * swaps in a message, subscribes to its StatusChanged and ProgressChanged events, and raises
 * change notices for every bound property. Detach removes those handlers, both when a new message
 * replaces the old one and on Cleanup. Before any message is loaded, every property returns a
 * default.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Mvvm.Overlay.ViewModels
{
    /// <summary>
    /// Shows the status and progress of the ProgressOverlayMessage it was loaded with, following
    /// the message's changes.
    /// </summary>
    public class ProgressOverlayViewModel : OverlayViewModel<ProgressOverlayMessage>
    {
        private ProgressOverlayMessage _message;

        public string Status
        {
            get { return _message == null ? null : _message.Status; }
        }

        public bool HasStatus
        {
            get { return _message != null && _message.HasStatus; }
        }

        public int Progress
        {
            get { return _message == null ? 0 : _message.Progress; }
        }

        /// <summary>
        /// With no message loaded, the overlay reads as indeterminate, unlike the other flags,
        /// which default to false.
        /// </summary>
        public bool Indeterminant
        {
            get { return _message == null || _message.Indeterminant; }
        }

        public bool AllowsCancellation
        {
            get { return _message != null && _message.AllowsCancellation; }
        }

        public ICommand CancelCommand
        {
            get { return _message == null ? null : _message.CancelCommand; }
        }

        public override void OnLoad(ProgressOverlayMessage msg)
        {
            // Unsubscribes from the previous message first, so that message's events stop reaching
            // this view model.
            Detach();
            _message = msg;
            _message.StatusChanged += WhenStatusChanges;
            _message.ProgressChanged += WhenProgressChanges;
            RaisePropertyChanged(() => Status);
            RaisePropertyChanged(() => HasStatus);
            RaisePropertyChanged(() => Progress);
            RaisePropertyChanged(() => Indeterminant);
            RaisePropertyChanged(() => AllowsCancellation);
            RaisePropertyChanged(() => CancelCommand);
        }

        public override void Cleanup()
        {
            Detach();
            base.Cleanup();
        }

        private void Detach()
        {
            if (_message == null) return;
            _message.StatusChanged -= WhenStatusChanges;
            _message.ProgressChanged -= WhenProgressChanges;
        }

        private void WhenStatusChanges(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => Status);
        }

        /// <summary>
        /// Only Progress is refreshed here. Indeterminant, HasStatus, AllowsCancellation and
        /// CancelCommand are re-read only when OnLoad runs.
        /// </summary>
        private void WhenProgressChanges(object sender, ProgressChangedEventArgs e)
        {
            RaisePropertyChanged(() => Progress);
        }
    }
}
