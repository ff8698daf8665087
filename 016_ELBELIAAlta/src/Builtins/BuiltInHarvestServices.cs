/*
 * Builds the buttons shown while a harvest runs and disposes them when it ends. Entering a harvest
 * first disposes any earlier list and then builds a fresh one. A diagnostics button is added only
 * when some diagnostics provider is enabled, and graph and cycle-settings buttons only under free
 * navigation order; relocation, combine-observation, quad-screen, plot, list and ten-key buttons
 * are always added. Most buttons come from the view model locator, but the three screen buttons
 * are built here. The plugin-facing interface members block on the task-based ones.
 */
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Mvvm;
using DorneBex.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ButtonIcons = DorneBex.Wpf.ButtonIcons;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

public class BuiltInHarvestServices : IHarvestService
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly DorneBex.Mvvm.IViewFactory _viewFactory;
    private readonly DorneBex.Mvvm.IViewModelLocator _viewModelLocator;
    private readonly IPluginRegistryServiceFacade<IDiagnosticsProvider> _diagnosticProvidersFacade;
    /// <summary>
    /// Null before the first harvest and after each exit, and HarvestButtons exposes it directly,
    /// so callers see null outside a harvest.
    /// </summary>
    private List<HarvestButton>? _harvestButtons;

    public BuiltInHarvestServices(
        DorneBex.Mvvm.IViewFactory viewFactory,
        DorneBex.Mvvm.IViewModelLocator viewModelLocator,
        IPluginRegistryServiceFacade<IDiagnosticsProvider> diagnosticProvidersFacade,
        ILoggerFactory loggerFactory)
    {
        _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));
        _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        _diagnosticProvidersFacade = diagnosticProvidersFacade ?? throw new ArgumentNullException(nameof(diagnosticProvidersFacade));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    }

    public IEnumerable<HarvestButton>? HarvestButtons => _harvestButtons;

    public Task OnEnterHarvest(HarvestConfiguration harvestConfiguration)
    {
        // It should be guaranteed that OnEnterHarvest can't be called on a harvest service before OnExitHarvest is called
        // for the existing harvest service. This dispose call is just belt and suspenders, to ensure that we don't leak
        // disposables in the event we break that contract.
        DisposeButtons();

        // The buttons appear in the list in the order of the Add calls below.
        _harvestButtons = new List<HarvestButton>();
        if (_diagnosticProvidersFacade.EnabledServices.Count > 0)
        {
            _harvestButtons.Add(_viewModelLocator.GetViewModel<DiagnosticsHarvestButton>(MelbevoViewContext.Harvest));
        }

        _harvestButtons.Add(_viewModelLocator.GetViewModel<NavigationRelocationButton>(MelbevoViewContext.Harvest));
        _harvestButtons.Add(_viewModelLocator.GetViewModel<CombineObservationButton>(MelbevoViewContext.Harvest));
       
        if (harvestConfiguration.NavigationOrder == NavigationOrder.Free)
        {
            _harvestButtons.Add(new HarvestScreenButton<GraphContainerView, GraphContainerViewModel>("Graph", 5, ButtonIcons.ViewsInGraph1, _viewFactory, _viewModelLocator, _loggerFactory));
            _harvestButtons.Add(_viewModelLocator.GetViewModel<CycleSettingsButton>(MelbevoViewContext.Harvest));
        }

        _harvestButtons.Add(_viewModelLocator.GetViewModel<QuadScreenButton>(MelbevoViewContext.Harvest));

        _harvestButtons.Add(new HarvestScreenButton<MainSpatialView, ViewModels.Spatial.SpatialScreenViewModel>("Plot", 15, ButtonIcons.ViewsTile, _viewFactory, _viewModelLocator, _loggerFactory));
        _harvestButtons.Add(new HarvestScreenButton<HarvestListView, ListViewViewModel>("List", 20, ButtonIcons.Lists, _viewFactory, _viewModelLocator, _loggerFactory));
  
        _harvestButtons.Add(_viewModelLocator.GetViewModel<TenKeyHarvestButton>(MelbevoViewContext.Harvest));

        return Task.CompletedTask;
    }

    public Task OnExitHarvest()
    {
        DisposeButtons();
        return Task.CompletedTask;
    }

    // The harvest screen calls the plugin form of IHarvestService.
    void IHarvestService.OnEnterHarvest(IPluginHost pluginHost, IHarvestScreenManager manager, IApplicationServiceProvider serviceProvider) =>
        OnEnterHarvest(new HarvestConfiguration(pluginHost.NavigationOrder)).GetAwaiter().GetResult();

    /// <summary>
    /// Blocks until the exit task completes; since that task is already complete, the buttons are
    /// disposed by the time this returns.
    /// </summary>
    void IHarvestService.OnExitHarvest() => OnExitHarvest().GetAwaiter().GetResult();

    /// <summary>
    /// Disposes every button in the current list and then clears the field, so a second call, or an
    /// exit without an enter, does nothing.
    /// </summary>
    private void DisposeButtons()
    {
        if (_harvestButtons is null)
        {
            return;
        }

        foreach (var button in _harvestButtons)
        {
            button.Dispose();
        }

        _harvestButtons = null;
    }
}
