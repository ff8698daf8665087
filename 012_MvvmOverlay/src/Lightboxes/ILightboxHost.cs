/*
 * Overlay host that exposes the visible lightbox and accepts show requests, either by view type or
 * as a ready-made message.
 */
using Mvvm.Overlay.ViewModels;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public interface ILightboxHost : IOverlayHostViewModel
    {
        Lightbox CurrentLightbox { get; }
        LightboxMessage<T> ShowLightbox<T>() where T : IView;
        LightboxMessage ShowLightbox(LightboxMessage lightboxMessage);
    }
}
