/*
 * View factory that can also build a Lightbox for a given lightbox message.
 */
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public interface ILightboxFactory : IViewFactory
    {
        Lightbox GetLightbox(LightboxMessage message);
    }
}
