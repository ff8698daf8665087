using System;
using ELBELIA.Alta.Views;

namespace Mvvm.Overlay.Lightboxes
{
    /// <summary>
    /// A lightbox as a host shows it: the view, its view model and the message that asked for it.
    /// </summary>
    public class Lightbox
    {
        public Lightbox(IView view, ILightboxViewModel viewModel, LightboxMessage originator)
        {
            View = view;
            ViewModel = viewModel;
            Originator = originator;
        }

        public IView View { get; private set; }

        public ILightboxViewModel ViewModel { get; private set; }

        public LightboxMessage Originator { get; private set; }

        /// <summary>
        /// The type of the element shown, looking through a ViewWrapper to the element it wraps.
        /// </summary>
        public Type LightboxType
        {
            get
            {
                var wrapper = View as ViewWrapper;
                return wrapper != null ? wrapper.Element.GetType() : View?.GetType();
            }
        }
    }
}
