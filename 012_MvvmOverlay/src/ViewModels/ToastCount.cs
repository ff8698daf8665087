/*
 * Keeps a live count of the panel's toasts that share one severity. It listens to the panel's
 * Toasts collection and, on any change, raises Count and HasNotifications so that bindings re-read
 * them. Cleanup must run to detach that handler from the panel's collection.
 */
using System.Collections.Specialized;
using System.Linq;
using GalaSoft.MvvmLight;
using Mvvm.Overlay.Notification;

namespace Mvvm.Overlay.ViewModels
{
    public class ToastCount : ViewModelBase
    {
        private readonly ToastPanelViewModel _vm;
        private readonly NotificationSeverity _severity; 

        public ToastCount(ToastPanelViewModel vm, NotificationSeverity severity) 
        {
            _vm = vm;
            _severity = severity;
            _vm.Toasts.CollectionChanged += WhenToastCollectionChanges;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _vm.Toasts.CollectionChanged -= WhenToastCollectionChanges;
        }

        private void WhenToastCollectionChanges(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => Count);
            RaisePropertyChanged(() => HasNotifications);
        }

        public NotificationSeverity Severity {
            get { return _severity; } 
        }

        /// <summary>
        /// Recounted on every read by scanning all toasts, so it is correct whatever kind of
        /// collection change occurred.
        /// </summary>
        public int Count {
            get {
                if (_vm == null || _vm.Toasts == null)
                {
                    return 0;
                }

                return _vm.Toasts.Count(toast => toast.Severity == _severity);
            }
        }

        public bool HasNotifications
        {
            get { return (Count > 0); }
        }
    }
}
