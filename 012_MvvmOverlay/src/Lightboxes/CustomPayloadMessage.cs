using System;

namespace Mvvm.Overlay.Lightboxes
{
    /// <summary>
    /// Lightbox message that carries a payload to the lightbox's view model.
    /// </summary>
    public class CustomPayloadMessage<T> : LightboxMessage
    {
        public CustomPayloadMessage(T payload, Type viewType) : base(viewType)
        {
            Payload = payload;
        }

        public T Payload { get; }
    }

    /// <summary>
    /// Base view model for a lightbox loaded with a <see cref="CustomPayloadMessage{T}"/>.
    /// </summary>
    public abstract class GenericLightboxViewModel<T> : LightboxViewModel<CustomPayloadMessage<T>>, DorneBex.Mvvm.ViewModel.IViewModel
    {
        /// <summary>
        /// Raised once the program's view model locator has let this view model go; the program's views listen for it.
        /// </summary>
        public event EventHandler Disposed;

        public void Dispose()
        {
            Cleanup();
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
