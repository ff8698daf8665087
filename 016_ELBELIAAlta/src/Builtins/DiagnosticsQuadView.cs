/*
 * A quad view on the harvest screen that pairs the diagnostics view with its view model. It is
 * offered for a harvest configuration only when the base view accepts that configuration and at
 * least one diagnostics provider service is enabled.
 */
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Diagnostics;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Wpf;
using ButtonIcons = DorneBex.Wpf.ButtonIcons;
using System;
using ELBELIA.Plugins.Quad;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// View class required for selection and navigation through harvest screen for diagnostics.
    /// </summary>
    internal class DiagnosticsQuadView : QuadView<DiagnosticsView, DiagnosticsViewModel>
    {
        private readonly IPluginRegistryServiceFacade<IDiagnosticsProvider> _diagnosticsFacade;

        /// <summary>
        /// The base receives the diagnostics icon and titles, is told this view does not collect,
        /// and is given the Harvest and Note navigation orders.
        /// </summary>
        public DiagnosticsQuadView(IPluginRegistryServiceFacade<IDiagnosticsProvider> diagnosticsFacade) : base(icon: ButtonIcons.Diagnostics, "Diagnostics", Resource.Diagnostics, isCollecting: false, NavigationOrder.Harvest, NavigationOrder.Note)
        {
            _diagnosticsFacade = diagnosticsFacade ?? throw new ArgumentNullException(nameof(diagnosticsFacade));
        }

        #region Methods

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override bool SupportsConfiguration(HarvestConfiguration harvestConfiguration)
        {
            // The base rules are checked first, so a configuration the base rejects is never
            // accepted here, even with providers enabled.
            if (!base.SupportsConfiguration(harvestConfiguration))
                return false;

            // With zero enabled diagnostics services the view would have nothing to show, so it is
            // left out of the configuration.
            return _diagnosticsFacade.EnabledServices.Count > 0;
        }

        #endregion // Methods
    }
}
