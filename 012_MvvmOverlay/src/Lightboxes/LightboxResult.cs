/*
 * Result of a lightbox: an OverlayMessageResult plus a BundleEventArgs payload, with
 * BundleEventArgs.Empty passed in place of a missing one. Cancelled and NoData build a new
 * instance on every access.
 */
using Mvvm.Overlay.Notification;
using Mvvm.Overlay.ViewModels;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public class LightboxResult : OverlayResult<BundleEventArgs>
    {
        public LightboxResult(OverlayMessageResult result, BundleEventArgs data) : base(result, data ?? BundleEventArgs.Empty)
        {
        }

        public LightboxResult(OverlayMessageResult result) : base(result, BundleEventArgs.Empty)
        {
        }

        public static LightboxResult Cancelled => new LightboxResult(OverlayMessageResult.Cancel);
        public static LightboxResult NoData => new LightboxResult(OverlayMessageResult.None);
    }
}
