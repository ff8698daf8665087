/*
 * A lightbox request that is sent to a host by token. It carries its view type, an optional view
 * model and the Lightbox it was shown in, and lets handlers veto its hiding. The static
 * ShowLightbox helpers reset the hidden flag and send the message, using the default host token
 * unless a recipient is given. The host then calls OnShowLightbox, and later OnPreviewHide and
 * OnHidden. IsSameType decides which requests the host treats as duplicates.
 */
using System;
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public abstract class LightboxMessage : OverlayMessage<LightboxResult>
    {
        /// <summary>
        /// True only while OnShowLightbox makes its base OnShowOverlay call. The OnShowOverlay
        /// override warns when it runs with this flag false.
        /// </summary>
        private bool _showLightboxCalled;
        protected LightboxMessage(Type viewType) : base(viewType)
        {
        }

        /// <summary>
        /// The view model's runtime type becomes the message's view model type; a null view model
        /// gives a null type.
        /// </summary>
        protected LightboxMessage(Type viewType, ILightboxViewModel viewModel) : base(viewType, viewModel?.GetType())
        {
            LightboxViewModel = viewModel;
        }

        public bool AllowMultiple { get; set; }

        public ILightboxViewModel LightboxViewModel
        {
            // Backed by the base ViewModel; reads as null when that object is not an
            // ILightboxViewModel.
            get { return ViewModel as ILightboxViewModel; }
            protected set { ViewModel = value; }
        }

        /// <summary>
        /// Set by OnShowLightbox; the host reuses it instead of calling the factory when the
        /// message is shown again.
        /// </summary>
        public Lightbox Lightbox { get; protected set; }

        /// <summary>
        /// Hides the base Host with a cast; null when there is no host or the host is not an
        /// ILightboxHost.
        /// </summary>
        public ILightboxHost Host => base.Host as ILightboxHost;

        public void Show()
        {
            ShowLightbox(this);
        }

        public void RequestHide(OverlayMessageResult result, BundleEventArgs bundleEventArgs)
        {
            RequestHide(new LightboxResult(result, bundleEventArgs));
        }

        public static LightboxMessage ShowLightbox(LightboxMessage message, string recipient)
        {
            // Clearing IsHidden lets a message hidden before be sent again, since the host ignores
            // hide requests for messages still marked hidden.
            message.IsHidden = false;
            message.Send(recipient);
            return message;
        }
        public static LightboxMessage ShowLightbox(LightboxMessage message)
        {
            return ShowLightbox(message, "__defaultHost");
        }

        public static LightboxMessage<T> ShowLightbox<T>() where T:IView
        {
            var msg = new LightboxMessage<T>();
            // Binds to the generic overload below, which keeps the LightboxMessage<T> return type.
            return ShowLightbox(msg);
        }
        public static LightboxMessage<T> ShowLightbox<T>(LightboxMessage<T> msg) where T : IView
        {
            // The cast selects the non-generic overload; without it the call would resolve to this
            // same method and recurse.
            ShowLightbox((LightboxMessage)msg);
            return msg;
        }

        public static LightboxMessage<T> ShowLightbox<T>(string recipient) where T:IView
        {
            var msg = new LightboxMessage<T>();
            ShowLightbox(msg, recipient);
            return msg;
        }

        public event EventHandler<LightboxHostViewModel.PreviewLightboxHideArgs> PreviewHide;

        protected virtual void RaisePreviewHide(LightboxHostViewModel.PreviewLightboxHideArgs e)
        {
            PreviewHide?.Invoke(this, e);
        }

        public void OnPreviewHide(ILightboxHost lightboxHost, LightboxHostViewModel.PreviewLightboxHideArgs args)
        {
            // Only the host holding the message may raise its preview; a message with no host yet
            // accepts any caller.
            if (Host != null && Host != lightboxHost)
            {
                throw new InvalidOperationException($"Preview hide can only be raised by the lightbox host {GetHostDescriptor(Host)}.  {GetHostDescriptor(lightboxHost)} is not the current host");
            }
            RaisePreviewHide(args);
            if (args.PreventHide)
            {
                // A vetoed hide no longer counts as requested on the message.
                IsHideRequested = false;
            }
        }

        public virtual void OnShowLightbox(ILightboxHost host, Lightbox lightbox)
        {
            _showLightboxCalled = true;
            base.OnShowOverlay(host, lightbox.View);
            _showLightboxCalled = false;
            Lightbox = lightbox;
            // A message that came without a view model adopts the lightbox's. If both exist and
            // differ, the message keeps its own and a warning is logged.
            if (LightboxViewModel != lightbox.ViewModel)
            {
                if (LightboxViewModel == null)
                {
                    LightboxViewModel = lightbox.ViewModel;
                }
                else
                {
                    ViewContextHub.Logger.WarnFormatted("The displayed lightbox {0} is using a viewmodel that is different from the one specified in the original message", lightbox.View);
                }
            }
        }

        public override void OnShowOverlay(IOverlayHostViewModel host, IView overlay)
        {
            base.OnShowOverlay(host, overlay);
            if (!_showLightboxCalled)
            {
                ViewContextHub.Logger.WarnFormatted("WARNING: you probably should be using OnShowLightbox instead of calling OnShowOverlay when using a lightbox message");
            }
        }

        /// <summary>
        /// Requires equal ViewType. When both messages have views, only their concrete view types
        /// decide. Otherwise they match if this view's type is msg.ViewType, if msg's view type is
        /// this ViewType, or if both messages are of the same class. Example: two plain
        /// LightboxMessage&lt;V&gt; without views match through the class check, but a subclass of
        /// LightboxMessage&lt;V&gt; compared with a plain one does not.
        /// </summary>
        public virtual bool IsSameType(LightboxMessage msg)
        {
            if (msg.ViewType != ViewType)
            {
                return false;
            }
            if (View != null)
            {
                if (msg.View != null)
                {
                    return View.GetType() == msg.View.GetType();
                }

                if (View.GetType() == msg.ViewType)
                {
                    return true;
                }
            }
            if (msg.View != null && msg.View.GetType() == ViewType)
            {
                return true;
            }
            if (GetType() == msg.GetType() && ViewType == msg.ViewType)
            {
                return true;
            }

            return false;
        }
    }
    public class LightboxMessage<T> : LightboxMessage where T:IView
    {
        /// <summary>
        /// T is the view type, and no view model is given.
        /// </summary>
        public LightboxMessage() : base(typeof(T), null)
        {
        }

        public LightboxMessage(ILightboxViewModel viewModel) : base(typeof(T), viewModel)
        {
        }

        public static LightboxMessage<T> Show(LightboxMessage<T> msg)
        {
            return ShowLightbox(msg);
        }
    }
}
