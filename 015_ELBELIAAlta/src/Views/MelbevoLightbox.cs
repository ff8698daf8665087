namespace ELBELIA.Alta.Views
{
    /// <summary>
    /// The lightboxes the program's view factory builds for a <see cref="IMelbevoLightboxMessage"/>.
    /// </summary>
    public enum MelbevoLightbox
    {
        Firmware,
        MoistureCurve,
        Calibration,
        PlotSelector
    }

    /// <summary>
    /// A lightbox message that names its lightbox instead of a view type.
    /// </summary>
    public interface IMelbevoLightboxMessage
    {
        MelbevoLightbox MelbevoLightbox { get; }
    }
}
