/*
 * Tracks the active navigation provider and data and switches the active navigator, combining
 * navigator management with change watching.
 */
using System.Threading.Tasks;
using ELBELIA.Alta.Navigation;

namespace ELBELIA.Plugins.Services
{
    public interface INavigatorActivator : INavigatorManager, INavigatorChangeWatcher
    {
        INavigationServiceProvider ActiveNavigationService { get; }
        NavigationData ActiveNavigationData { get; }

        Task ActivateNavigator(INavigationServiceProvider navigationService, NavigationData currentNavigationData, INavigator navigator);
        void DeactivateNavigator();
    }
}
