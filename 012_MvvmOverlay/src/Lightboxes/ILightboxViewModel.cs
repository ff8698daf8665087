/*
 * Lightbox view models expose a close command and the message they were loaded with; the generic
 * form types that message as T and hides the base property.
 */
using System.Windows.Input;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    public interface ILightboxViewModel : IOverlayViewModel<LightboxMessage>
    {
        ICommand CloseCommand { get; }
        LightboxMessage CurrentLightboxMessage { get; }
    }

    public interface ILightboxViewModel<T> : ILightboxViewModel where T : LightboxMessage
    {
        void OnLoad(T msg);
        new T CurrentLightboxMessage { get; }
    }
}
