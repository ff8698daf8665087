/*
 * Static relay between overlay messages and hosts. Messages call the internal Send methods, which
 * raise the public Show and Hide events that hosts subscribe to. Show requests carry the token
 * chosen by the sender, and hide requests carry the token of the host currently showing the
 * message.
 */
using System;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay
{
    public static class OverlayHub
    {
        public static event EventHandler<OverlayRequest> ShowOverlayRequest;
        public static event EventHandler<OverlayRequest> HideOverlayRequest;

        private static void RaiseHideOverlayRequest(OverlayRequest e)
        {
            var handler = HideOverlayRequest;
            // The sender is null for hide requests, whereas show requests pass the message as
            // sender.
            if (handler != null) handler(null, e);
        }

        internal static void SendShowOverlayRequest(IOverlayMessage overlayMessage, string token)
        {
            RaiseShowOverlayRequest(overlayMessage, token);
        }

        internal static void SendHideOverlayRequest(IOverlayMessage overlayMessage)
        {
            // If no host has shown the message, the token is null; a warning is logged, but the
            // request is still raised.
            var sourceToken = overlayMessage.Host == null ? null : overlayMessage.Host.Token;
            if (sourceToken == null)
            {
                ViewContextHub.Logger.WarnFormatted("Hide request sent for {0} and no host was set.", overlayMessage.ViewType);
            }
            RaiseHideOverlayRequest(new OverlayRequest(overlayMessage, sourceToken));
        }

        private static void RaiseShowOverlayRequest(IOverlayMessage msg, string token)
        {
            var handler = ShowOverlayRequest;
            if (handler != null) handler(msg, new OverlayRequest(msg, token));
        }
    }
}
