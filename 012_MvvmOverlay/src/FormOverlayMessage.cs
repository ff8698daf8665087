/*
 * Overlay message that shows a FormOverlayData in the FormOverlay view with a FormOverlayViewModel
 * at normal priority; its hide result is a FormOverlayResult.
 */
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using Mvvm.Overlay.Views;

namespace Mvvm.Overlay
{
    public class FormOverlayMessage : OverlayMessage<FormOverlayResult>
    {
        private readonly FormOverlayData _data;

        public FormOverlayMessage(FormOverlayData data)
            : base(typeof(FormOverlay), typeof(FormOverlayViewModel), NotificationPriority.Normal)
        {
            _data = data;
            Priority = NotificationPriority.Normal;
        }

        public FormOverlayData Data
        {
            get { return _data; }
        }
    }
}
