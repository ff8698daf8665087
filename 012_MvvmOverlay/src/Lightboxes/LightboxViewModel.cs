/*
 * Base view model for a lightbox whose message type is T. The untyped OnLoad calls cast to T and
 * lead to OnLoad, which stores the message, hooks its Hidden and PreviewHide events and then calls
 * the subclass's OnLightboxLoad. Closing and the HideLightbox helpers ask the stored message for a
 * hide. Its events come back through WhenLightboxHidden and OnPreviewLightboxHide.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.Lightboxes
{
    public abstract class LightboxViewModel<T> : ViewModelBase, ILightboxViewModel<T> where T : LightboxMessage
    {
        private ICommand _closeCommand;
        private T _lightboxMessage;

        protected abstract void OnLightboxLoad(T msg);
        public void OnLoad(T msg)
        {
            // Stored before OnLightboxLoad, so the subclass can already read or hide the message
            // during load.
            CurrentLightboxMessage = msg;
            OnLightboxLoad(msg);
        }

        void IOverlayViewModel<LightboxMessage>.OnLoad(LightboxMessage msg)
        {
            // The cast throws InvalidCastException when the message is not a T.
            OnLoad((T)msg);
        }

        void IOverlayViewModel.OnLoad(IOverlayMessage msg)
        {
            OnLoad((T)msg);
        }

        public ICommand CloseCommand
        {
            // Created on first access and then reused; it takes a ToolboxCancelledEventArgs
            // parameter and CanCloseLightbox gates it.
            get { return _closeCommand ?? (_closeCommand = new RelayCommand<ToolboxCancelledEventArgs>(CloseLightbox, CanCloseLightbox)); }
        }

        LightboxMessage ILightboxViewModel.CurrentLightboxMessage { get { return CurrentLightboxMessage; } }
        public T CurrentLightboxMessage
        {
            get { return _lightboxMessage; }
            protected set
            {
                // Handlers move from the previous message to the new one, so only one message
                // drives this view model. They stay attached after a hide until the property is
                // set again.
                if (CurrentLightboxMessage != null)
                {
                    CurrentLightboxMessage.Hidden -= WhenHidden;
                    CurrentLightboxMessage.PreviewHide -= OnPreviewLightboxHide;
                    
                }
                _lightboxMessage = value;
                if (CurrentLightboxMessage != null)
                {
                    CurrentLightboxMessage.Hidden += WhenHidden;
                    CurrentLightboxMessage.PreviewHide += OnPreviewLightboxHide;
                }
                RaisePropertyChanged(()=>CurrentLightboxMessage);
            }
        }

        private void OnPreviewLightboxHide(object sender, LightboxHostViewModel.PreviewLightboxHideArgs e)
        {
            OnPreviewLightboxHide(e);
        }

        protected virtual void OnPreviewLightboxHide(LightboxHostViewModel.PreviewLightboxHideArgs e)
        {
        }

        private void WhenHidden(object sender, EventArgs e)
        {
            // The sender is the message raising Hidden; the as-cast gives null if it is not a T.
            WhenLightboxHidden(sender as T);
        }

        protected virtual bool CanCloseLightbox(ToolboxCancelledEventArgs arg)
        {
            return true;
        }

        protected virtual void CloseLightbox(ToolboxCancelledEventArgs obj)
        {
            // Closing counts as a cancel.
            HideLightbox(LightboxResult.Cancelled);
        }

        protected virtual void WhenLightboxHidden(T lightboxMessage)
        {
        }

        protected void HideLightbox(OverlayMessageResult resultMessage = OverlayMessageResult.None, BundleEventArgs bundle=null)
        {
            HideLightbox(new LightboxResult(resultMessage, bundle));
        }

        protected void HideLightbox(LightboxResult result)
        {
            // Without a loaded message there is nothing to hide, so the request is only logged.
            if (CurrentLightboxMessage != null)
            {
                CurrentLightboxMessage.RequestHide(result);
            }
            else
            {
                ViewContextHub.Logger.WarnFormatted("No lightbox message available to hide {0}", this);
            }
        }
    }
}
