/*
 * Event arguments pairing an overlay message with a host token. For show requests the token picks
 * the host; for hide requests it is the current host's token, possibly null.
 */
using System;

namespace Mvvm.Overlay
{
    public class OverlayRequest : EventArgs
    {
        private readonly IOverlayMessage _overlayMessage;
        private readonly string _token;

        public OverlayRequest(IOverlayMessage overlayMessage, string token)
        {
            _overlayMessage = overlayMessage;
            _token = token;
        }

        public IOverlayMessage OverlayMessage
        {
            get { return _overlayMessage; }
        }

        public string Token
        {
            get { return _token; }
        }
    }
}
