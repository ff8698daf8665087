using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Lightbox message that opens the activation wizard with ActivationWizardViewModel as its view
    /// model.
    /// </summary>
    public class ActivationWizardMessage : LightboxMessage<ActivationWizardViewLightbox>
    {
        public ActivationWizardMessage()
        {
            ViewModelType = typeof (ActivationWizardViewModel);
            // By default the wizard starts on license selection or entry, not on the active
            // license info.
            ShowActiveLicenseInfo = false;
        }

        /// <summary>
        /// Determines if the license information in shown in the view.
        /// </summary>
        /// <remarks>
        /// Default is set to false - license information is not shown.
        /// </remarks>
        public bool ShowActiveLicenseInfo { get; set; }
    }
}
