/*
 * Contract for a request to show a view as an overlay. It names the view and view model types,
 * carries a priority and a ViewContext, is sent to a host by token, and is told by the host when
 * it is shown and when it is hidden. The generic form adds a typed result: RequestHide supplies
 * it, ResultReceived reports it and WhenHidden registers a callback for the hide.
 */
using System;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay
{
    public interface IOverlayMessage
    {
        Type ViewType { get; }
        Type ViewModelType { get; }
        NotificationPriority Priority { get; set; }
        IOverlayViewModel ViewModel { get; }
        IView View { get; }
        IOverlayHostViewModel Host { get; }
        bool IsHidden { get; }

        void Send(string token = null);
        void OnHidden(IOverlayHostViewModel host);
        void OnShowOverlay(IOverlayHostViewModel host, IView overlay);
        event EventHandler Hidden;
        ViewContext ViewContext { get; set; }
    }


    public interface IOverlayMessage<T>:IOverlayMessage
    {
        void RequestHide(T result);
        bool IsHideRequested { get; }
        T Result { get; }
        event EventHandler<T> ResultReceived;
        IOverlayMessage<T> WhenHidden(Action<IOverlayMessage<T>> hideAction);
    }
}
