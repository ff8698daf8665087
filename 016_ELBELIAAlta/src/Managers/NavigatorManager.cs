/*
 * Owns the single NavigatorWrapper and tracks which navigation service and data go with the loaded
 * navigator. ActivateNavigator stores the service and data, loads the navigator into the wrapper
 * and then raises NavigatorChanged. DeactivateNavigator unloads the wrapper, disposes the service
 * if it is IDisposable and clears both properties. A harvest view-context clean triggers
 * deactivation, and Dispose unsubscribes from that static hub event.
 */
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Managers;

[Injectable(InjectAs.Singleton)]
[Injectable<INavigatorManager>(InjectAs.ForwardSingleton)]
[Injectable<INavigatorActivator>(InjectAs.ForwardSingleton)]
[Injectable<INavigatorChangeWatcher>(InjectAs.ForwardSingleton)]
public sealed partial class NavigatorManager : IDisposable, INavigatorActivator, INavigatorManager, INavigatorChangeWatcher
{
    private readonly ILogger _logger;
    private readonly NavigatorWrapper _navigatorWrapper;

    public NavigatorManager(ILoggerFactory loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(loggerFactory);

        _logger = loggerFactory.CreateLogger<NavigatorManager>();
        _navigatorWrapper = new NavigatorWrapper(loggerFactory.CreateLogger<NavigatorWrapper>());

        ViewContextHub.ViewContextCleaned += WhenViewContextCleaned;
    }

    public NavigationData ActiveNavigationData { get; private set; }

    /// <summary>
    /// Service and data are set before LoadNavigator raises its initial events, so handlers that
    /// read ActiveNavigationData during those events see the new values. A null navigationData is
    /// accepted and only logged as a warning.
    /// </summary>
    public async Task ActivateNavigator(INavigationServiceProvider navigationService, NavigationData navigationData, INavigator navigator)
    {
        if (navigationData != null)
        {
            _logger.LogInformation("Updating navigator with plot position: {0}", navigationData.CurrentPlotPosition);
        }
        else
        {
            _logger.LogWarning("Navigator was activated without navigation data");
        }
        ActiveNavigationService = navigationService;
        ActiveNavigationData = navigationData;

        await _navigatorWrapper.LoadNavigator(navigator)
            .ConfigureAwait(false);

        await RaiseNavigatorChanged()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Unsubscribing is needed because ViewContextHub's event is static and would otherwise keep
    /// referencing this instance.
    /// </summary>
    public void Dispose()
    {
        DeactivateNavigator();

        ViewContextHub.ViewContextCleaned -= WhenViewContextCleaned;
    }

    /// <summary>
    /// Repeat calls do nothing further: the wrapper already holds its no-op instance and the
    /// service is null. No NavigatorChanged event is raised here.
    /// </summary>
    public void DeactivateNavigator()
    {
        if (_navigatorWrapper.IsLoaded)
        {
            _logger.LogDebug("Deactivating navigator");
        }
        _navigatorWrapper.UnloadNavigator();

        (ActiveNavigationService as IDisposable)?.Dispose();
        ActiveNavigationData = null;
        ActiveNavigationService = null;
    }

    public event EventHandler<AsyncEventArgs> NavigatorChanged;

    /// <summary>
    /// Returns the wrapper, not the inner navigator, so callers and their event subscriptions stay
    /// valid across activations.
    /// </summary>
    public INavigator Navigator => _navigatorWrapper;

    public bool IsNavigatorActive => _navigatorWrapper.IsLoaded;

    public INavigationServiceProvider ActiveNavigationService { get; private set; }

    private async ValueTask RaiseNavigatorChanged()
    {
        await NavigatorChanged.InvokeAsync(this).ConfigureAwait(false);
    }

    private void WhenViewContextCleaned(object sender, ViewContextCleanEventArgs e)
    {
        // deactivate navigator when new harvest is started, because the new data has all the navigation information
        if (e.Context == MelbevoViewContext.Harvest)
        {
            DeactivateNavigator();
        }
    }
}
