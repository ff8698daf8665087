/*
 * Base for messages that ask an overlay host to display a view and later report a result. The life
 * cycle runs through four steps. Send raises a show request through OverlayHub, and OnShowOverlay
 * is called by the host to attach the view and record itself. RequestHide stores the result and
 * raises a hide request, and OnHidden is called by the host to detach, raise Hidden and run the
 * queued hide actions. Host is the shared state guarding each step: it must be null to send and
 * must match the caller on show and hide, while Gate serialises hide-action bookkeeping.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Views;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay
{
    public abstract class OverlayMessage<T> : IOverlayMessage<T>
        where T : class
    {
        private IOverlayViewModel _viewModel;
        /// <summary>
        /// Drained by PerformHideActions, so each registration runs at most once.
        /// </summary>
        private readonly List<Action<OverlayMessage<T>>> _hideActions = new List<Action<OverlayMessage<T>>>(); 
        protected readonly object Gate = new object();
        
        protected OverlayMessage(Type viewType, Type viewModelType = null, NotificationPriority priority = NotificationPriority.Normal)
        {
            ViewType = viewType;
            ViewModelType = viewModelType;
            Priority = priority;
            ViewContext = ViewContext.CleanOnMain;
        }
        protected OverlayMessage(Type viewType, NotificationPriority priority) : this(viewType, null, priority) {}

        protected IReadOnlyList<Action<OverlayMessage<T>>> HideActions
        {
            get { return _hideActions; }
        }

        public Type ViewType { get; protected set; }

        public Type ViewModelType { get; protected set; }

        public bool IsHidden { get; protected set; }

        public NotificationPriority Priority { get; set; }
        public IOverlayViewModel ViewModel
        {
            get
            {
                if (_viewModel != null) return _viewModel;
                // An explicitly set view model wins; otherwise the view's DataContext is used if
                // it implements IOverlayViewModel.
                return View == null ? null : View.DataContext as IOverlayViewModel;
            }
            protected set { _viewModel = value; }
        }

        public IView View { get; protected set; }

        
        public IOverlayHostViewModel Host { get; protected set; }

        /// <summary>
        /// Sends a message to the overlay infrastructure that will be handled by the first compatible host.
        /// </summary>
        /// <remarks>Sends a message to the host with specified tag</remarks>
        public virtual void Send(string token = null)
        {
            // A message is shown by one host at a time; resending works only after OnHidden has
            // cleared Host.
            if (Host != null) throw new InvalidOperationException(string.Format("This message is already being hosted by {0}", GetHostDescriptor(Host)));
            // A null token selects the default host.
            if (token == null) token = "__defaultHost";

            if (IsHidden)
            {
                ViewContextHub.Logger.DebugFormatted("Resending message {0} after it was previously hidden", ViewType);
            }
            IsHidden = false;
            OverlayHub.SendShowOverlayRequest(this, token);
        }
        
        /// <summary>
        /// Called by the hosting infrastructure, performs post-hide cleanup logic and executes any hide actions.
        /// </summary>
        public virtual void OnHidden(IOverlayHostViewModel host)
        {
            if (host == null) throw new ArgumentNullException("host");
            // A null Host is accepted, so a host can report hiding a message it was never recorded
            // for.
            if (Host != null && Host != host) throw new InvalidOperationException(string.Format("Only the host {0} can call OnHidden on an overlay message. {1} is not the current host.", GetHostDescriptor(Host), GetHostDescriptor(host)));

            if (Result == null)
            {
                ViewContextHub.Logger.DebugFormatted("Lightbox was hidden and no result was provided");
            }
            // Host is cleared before the event and actions run, so a Hidden handler or hide action
            // may call Send again.
            Host = null;
            IsHidden = true;
            RaiseHidden();

            PerformHideActions();
        }

        public virtual void OnShowOverlay(IOverlayHostViewModel host, IView overlay)
        {
            if (host == null) throw new ArgumentNullException("host");
            if (overlay == null) throw new ArgumentNullException("overlay");
            if (Host != null && host != Host) throw new InvalidOperationException(string.Format("A host {0} is already handling this message.  The host {1} cannot also handle it", GetHostDescriptor(Host), GetHostDescriptor(host)));
            View = overlay;
            // View is already set here, so ViewModel returns only an explicitly set view model; an
            // existing DataContext on the view is never replaced.
            if (View.DataContext == null && ViewModel != null)
                View.DataContext = ViewModel;
            Host = host;
        }

        public event EventHandler Hidden;
        public ViewContext ViewContext { get; set; }

        public T Result { get; private set; }
        
        public event EventHandler<T> ResultReceived;

        public virtual void RequestHide(T result)
        {
            // The result is stored before the hide request, so a host handling it synchronously
            // can read Result in OnHidden.
            Result = result;
            RaiseHideRequest();
            // Raised after the hide request whether or not a host handled it.
            RaiseResultReceived(result);

            IsHideRequested = true;
            // If a host handled the hide request synchronously, IsHidden is already true;
            // otherwise only a debug message is logged.
            if(!IsHidden) ViewContextHub.Logger.DebugFormatted("Overlay message does not appear to have been handled by an overlay host after hide request");

        }

        public bool IsHideRequested { get; protected set; }

        
        /// <summary>
        /// Action is contravariant, so the interface-typed callback converts to the class-typed
        /// overload and receives this message.
        /// </summary>
        IOverlayMessage<T> IOverlayMessage<T>.WhenHidden(Action<IOverlayMessage<T>> hideAction)
        {
            return WhenHidden(hideAction);
        }

        protected static string GetHostDescriptor(IOverlayHostViewModel host)
        {
            // Type name plus hash code, used only in exception messages.
            return string.Format("{0}:{1}", host.GetType(), host.GetHashCode());
        }
        protected virtual void RaiseHidden()
        {
            var handler = Hidden;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected virtual void RaiseResultReceived(T e)
        {
            var handler = ResultReceived;
            if (handler != null) handler(this, e);
        }

        protected virtual void RaiseHideRequest()
        {
            OverlayHub.SendHideOverlayRequest(this);
        }

        public virtual OverlayMessage<T> WhenHidden(Action<OverlayMessage<T>> hideAction)
        {
            lock (Gate)
            {
                _hideActions.Add(hideAction);
                // An action added after hiding runs immediately, together with any others still
                // queued.
                if (IsHidden)
                {
                    ViewContextHub.Logger.DebugFormatted("Overlay {0} appears to have been hidden before HideActions were provided.", ViewType);
                    // PerformHideActions takes Gate again; Monitor locks are reentrant, so this
                    // does not deadlock.
                    PerformHideActions();
                }
                return this;
            }
        }

        private void PerformHideActions()
        {
            lock (Gate)
            {
                if (_hideActions == null || _hideActions.Count == 0) return;

                // The list is snapshotted and cleared before invoking, so an action that registers
                // another through WhenHidden does not alter the list being iterated. Because
                // IsHidden is true, that new action runs at once in a nested call, and all actions
                // run while Gate is held.
                var toPerform = new List<Action<OverlayMessage<T>>>(_hideActions);
                _hideActions.Clear();
                foreach (var action in toPerform)
                {
                    action(this);
                }
            }
        }
    }
}
