/*
 * Wraps a payload in a lightbox message targeted at IView and tagged with the MelbevoLightbox
 * value it shows. ShowLightbox creates and shows one, then returns it to the caller.
 */
using System;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.Views
{
  /// <summary>
  /// Lightbox message keyed by which MelbevoLightbox it shows.
  /// </summary>
  public sealed class MelbevoLightboxMessage<T> : CustomPayloadMessage<T>, IMelbevoLightboxMessage
  {
    private readonly MelbevoLightbox _melbevoLightbox;

    public MelbevoLightboxMessage(MelbevoLightbox lightbox, T payload)
      : base(payload, typeof(IView))
    {
      _melbevoLightbox = lightbox;
    }

    public MelbevoLightbox MelbevoLightbox => _melbevoLightbox;

    public static MelbevoLightboxMessage<T> ShowLightbox(MelbevoLightbox lightbox, T payload)
    {
      var lightboxMessage = new MelbevoLightboxMessage<T>(lightbox, payload);
      LightboxMessage.ShowLightbox(lightboxMessage);
      return lightboxMessage;
    }

    public override bool IsSameType(LightboxMessage msg)
    {
      var other = msg as MelbevoLightboxMessage<T>;
      if (other == null)
        return false;

      // Matches only a message with the same payload type and an equal lightbox value.
      return MelbevoLightbox.Equals(other.MelbevoLightbox);
    }
  }
}
