/*
 * Drives harvest setup as a chain of overlay callbacks: choosing a navigation service, navigation
 * setup, datasource setup, then harvest setup selection. The HarvestSetup view context is set when
 * the flow starts and cleaned whenever the user abandons it. The fields keep the chosen service,
 * the sent messages and the navigation result, so a later callback can resend an earlier message
 * to step the user back. Each step sends a message and then registers the next handler with
 * WhenHidden.
 */
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Views;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// Class managing the harvest set up view model workflow
    /// </summary>
    public class CollectionSetupManager
    {
        public CollectionSetupManager(IPluginHost pluginHost, IApplicationServiceProvider applicationServices)
        {
            _pluginHost = pluginHost;
            _applicationServices = applicationServices;
        }

        public void StartCollectionSetup()
        {
            ViewContextHub.ChangeViewContext(this, MelbevoViewContext.HarvestSetup);
            // With exactly one enabled service the selector is skipped; with none or several, the
            // selector is shown.
            if (_pluginHost.NavigationServices.EnabledServices.Count == 1)
            {
                ShowNavigationServiceSetup(_pluginHost.NavigationServices.EnabledServices[0].ServiceInterface);
                return;
            }

            NavigationServiceSelectorViewModel.Show(WhenNavigationServiceSelected);
        }

        private void ShowNavigationServiceSetup(INavigationServiceProvider service)
        {
            _setupMessage = service.GetSetupMessage(_applicationServices, false);
            _setupMessage.Send();
            _setupMessage.WhenHidden(WhenNavigationSetupHidden);
            // Kept for the payload built once datasource setup completes.
            _selectedService = service;
        }

        private void WhenNavigationServiceSelected(INavigationServiceProvider selectedService)
        {
            // A null selection means the selector was left without a choice, so the flow ends.
            if (selectedService == null)
            {
                ViewContextHub.CleanViewContext(this, MelbevoViewContext.HarvestSetup);
                return;
            }
            ShowNavigationServiceSetup(selectedService);
        }

        private void WhenNavigationSetupHidden(OverlayMessage<NavigationSetupResult> obj)
        {
            // A missing result, missing navigation data or a Closed result abandons the whole
            // flow.
            if ((obj.Result == null) || (obj.Result.NavigationData == null) || (obj.Result.Result == OverlayMessageResult.Closed))
            {
                ViewContextHub.CleanViewContext(this, MelbevoViewContext.HarvestSetup);
                return;
            }
            _navigationSetup = obj.Result;
            // The returned message is kept so WhenHarvestSetupFinishes can resend it to step back.
            _datasourceSetupMessage = DatasourceSetupViewModel.Show(WhenDatasorceSetupHides);
        }

        private void WhenDatasorceSetupHides(DatasourceSetupViewModel.DatasourceSetupMessage.DatasourceResult obj)
        {
            // A null result means going back: the same navigation setup message is resent and its
            // handler registered again.
            if (obj == null)
            {
                _setupMessage.Send();
                _setupMessage.WhenHidden(WhenNavigationSetupHidden);
                return;
            }

            // Combines the active plot collector, the stored navigation data, the selected service
            // and the custom traits flag.
            var payload = new HarvestSetupPayload(_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface, _navigationSetup.NavigationData, _selectedService, obj.CustomTraitsEnabled, false);
            // The order is copied only when navigation setup supplied one; otherwise the payload
            // keeps its own value.
            if (_navigationSetup.NoteTakingCollectionOrder.HasValue)
            {
                payload.NoteTakingCollectionOrder = _navigationSetup.NoteTakingCollectionOrder.Value;
            }
            foreach (var dataSource in obj.DataSources)
            {
                payload.EnableDataSource(dataSource);
            }

            var lightboxMessage = new HarvestSetupSelectionViewModel.HarvestSetupSelectionMessage(payload);
            LightboxMessage.ShowLightbox(lightboxMessage).WhenHidden(WhenHarvestSetupFinishes);
        }

        private void WhenHarvestSetupFinishes(OverlayMessage<LightboxResult> obj)
        {
            // Closed here means going back; any other result finishes the flow and cleans the view
            // context.
            if (obj.Result.Result == OverlayMessageResult.Closed)
            {
                // Goes back to datasource setup only when its last result says setup is required;
                // otherwise back to navigation setup.
                if ((_datasourceSetupMessage != null) && (_datasourceSetupMessage.Result.DatasourceSetupRequired))
                {
                    _datasourceSetupMessage.Send();
                    _datasourceSetupMessage.WhenHidden(m =>
                    {
                        var result = _datasourceSetupMessage.Result;
                        if (m.Result.Result == OverlayMessageResult.Closed)
                        {
                            // Closing the datasource lightbox yields null, which
                            // WhenDatasorceSetupHides treats as going back to navigation setup.
                            result = null;
                        }
                        WhenDatasorceSetupHides(result);
                    });
                    return;
                }

                _setupMessage.Send();
                _setupMessage.WhenHidden(WhenNavigationSetupHidden);
                return;
            }
            ViewContextHub.CleanViewContext(this, MelbevoViewContext.HarvestSetup);
        }

        private readonly IPluginHost _pluginHost;
        private readonly IApplicationServiceProvider _applicationServices;
        private INavigationServiceProvider _selectedService;
        private NavigationSetupMessage _setupMessage;
        private DatasourceSetupViewModel.DatasourceSetupMessage _datasourceSetupMessage;
        private NavigationSetupResult _navigationSetup;
    }
}
