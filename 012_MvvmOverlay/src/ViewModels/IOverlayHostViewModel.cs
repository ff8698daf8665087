/*
 * Host contract: the overlay message being shown, its settable overlay view, and the host's token.
 */
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.ViewModels
{
    public interface IOverlayHostViewModel
    {
        IOverlayMessage CurrentOverlayMessage { get; }
        IView Overlay { get; set; }
        string Token { get; }
    }
}
