using System;
using ELBELIA.Alta.Navigation;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// The navigation services together with the navigation order they are set up for.
    /// </summary>
    public interface INavigationServicesFacade : IPluginRegistryServiceFacade<INavigationServiceProvider>
    {
        NavigationOrder NavigationOrder { get; }
    }

    /// <summary>
    /// Reads the navigation order from the host, which derives it from the active plot collector.
    /// </summary>
    public class NavigationServicesFacade : PluginRegistryServiceFacade<INavigationServiceProvider>, INavigationServicesFacade
    {
        private readonly Func<NavigationOrder> _navigationOrder;

        public NavigationServicesFacade(IPluginRegistry pluginRegistry, ILogger logger, Func<NavigationOrder> navigationOrder)
            : base(pluginRegistry, logger)
        {
            _navigationOrder = navigationOrder;
        }

        public NavigationOrder NavigationOrder => _navigationOrder();
    }
}
