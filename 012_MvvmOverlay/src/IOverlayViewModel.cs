/*
 * View models shown in overlays get their message through OnLoad and take part in ICleanup; the
 * generic form narrows the message type.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay
{
    public interface IOverlayViewModel : ICleanup
    {
        void OnLoad(IOverlayMessage msg);
    }

    public interface IOverlayViewModel<in T> : IOverlayViewModel where T:IOverlayMessage
    {
        void OnLoad(T msg);
    }
}
