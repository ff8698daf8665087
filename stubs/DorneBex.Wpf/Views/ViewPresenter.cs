// Stands in for the view presenter of DorneBex.Wpf.Views.NavigationViewControl in the maker's WPF library: puts views into the control's three layers on the UI thread.
using System;
using System.Windows.Controls;
using DorneBex.Mvvm;

namespace DorneBex.Wpf.Views
{
    public sealed class ViewPresenter : IViewPresenter
    {
        private readonly ContentControl _content;
        private readonly ContentControl _dialog;
        private readonly ContentControl _notification;

        internal ViewPresenter(ContentControl content, ContentControl dialog, ContentControl notification)
        {
            _content = content;
            _dialog = dialog;
            _notification = notification;
        }

        public object? Content => Read(_content);

        public object? DialogContent => Read(_dialog);

        public object? NotificationContent => Read(_notification);

        public void Present(IView? view, PresenterSlot slot)
        {
            var target = slot switch
            {
                PresenterSlot.Dialog => _dialog,
                PresenterSlot.Notification => _notification,
                _ => _content,
            };
            if (target.Dispatcher.CheckAccess()) target.Content = view;
            else target.Dispatcher.Invoke(() => target.Content = view);
        }

        private static object? Read(ContentControl control)
            => control.Dispatcher.CheckAccess() ? control.Content : control.Dispatcher.Invoke(() => control.Content);
    }
}
