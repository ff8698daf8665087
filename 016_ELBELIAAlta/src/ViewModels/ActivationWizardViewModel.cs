/*
 * Chooses and hosts the first step of the license activation wizard shown in a lightbox, and lets
 * that step veto closing. On load, the message and the loaded plugin configurations decide the
 * step: license info when requested, a selection step when a configuration's manifest token
 * matches a fixed value, otherwise a plain license step built with a null plugin host. Closing
 * asks the current step's OnClose before handing over to the base class, and cleanup is passed on
 * to the current step after the base cleanup.
 */
using JS.Common.Licensing;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using JS.Common.Logging;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    public class ActivationWizardViewModel : WizardLightboxViewModel<ActivationWizardMessage, ActivationWizardStep>
    {
        #region Private Members
        private readonly ILicenseManager _licenseManager;
        private readonly LicenseProvider<AltaLicense> _licenseProvider;
        private readonly MelbevoPluginHost _pluginHost;
        private readonly IViewFactory _viewFactory;
        private readonly ILogger _logger;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationWizardViewModel"/> class.
        /// </summary>
        /// <param name="licenseManager">The license manager.</param>
        /// <param name="licenseProvider">The license provider.</param>
        /// <param name="pluginHost">The plugin host.</param>
        /// <param name="viewFactory">The view factory.</param>
        /// <param name="logger">The logger.</param>
        public ActivationWizardViewModel(
            ILicenseManager licenseManager, 
            LicenseProvider<AltaLicense> licenseProvider,
            MelbevoPluginHost pluginHost,
            IViewFactory viewFactory,
            ILogger logger)
        {
            _licenseManager = licenseManager;
            _licenseProvider = licenseProvider;
            _pluginHost = pluginHost;
            _viewFactory = viewFactory;
            _logger = logger;
        }

        #endregion

        /// <summary>
        /// Gets the view factory of the current activation manager.
        /// </summary>
        /// <value>
        /// The activation manager view factory.
        /// </value>
        public IViewFactory ViewFactory
        {
            get { return _viewFactory; }
        }

        protected override void OnLightboxLoad(ActivationWizardMessage msg)
        {

            // This check comes first, so showing license info wins even when a matching plugin
            // configuration is loaded.
            if(msg.ShowActiveLicenseInfo)
            {
                CurrentStep = new LicenseInfoViewModel(_pluginHost, _licenseManager, _licenseProvider, this, _logger);
                return;
            }

            foreach (var conf in _pluginHost.Loader.Configurations)
            {
                // The null checks skip configurations without a manifest or token instead of
                // throwing; the first match ends the search.
                if (conf.PluginManifest != null && conf.PluginManifest.PluginToken != null && conf.PluginManifest.PluginToken.Equals("MPNT"))
                {
                    CurrentStep = new LicenseSelectionViewModel(_pluginHost, _licenseManager, _licenseProvider, this, _logger);
                    return;
                }
            }

            // Reached when no configuration matches, including when Configurations is empty.
            CurrentStep = new LicenseViewModel(null, _licenseManager, _licenseProvider, this, _logger);
        }

        protected override void CloseLightbox(ToolboxCancelledEventArgs args)
        {
            // A null args ends the call without closing the lightbox.
            if (args == null) 
                return;
            // A close already flagged StopClose is dropped before the current step is consulted.
            if (args.StopClose) 
                return;

            if (CurrentStep != null)
            {
                CurrentStep.OnClose(args);

                // Checked again because the step's OnClose may set StopClose, which keeps the
                // wizard open.
                if (args.StopClose)
                {
                    return;
                }
            }
            base.CloseLightbox(args);
        }

        public override void Cleanup()
        {
            // The base is cleaned up first, then the current step, if one is set.
            base.Cleanup();
            if (CurrentStep != null)
            {
                CurrentStep.Cleanup();
            }

        }
    }
}
