/*
 * Declares a navigation provider that turns a serialized string into NavigationData, reports its
 * current data and builds navigators from it. The generic form is typed to the provider's own
 * NavigationData subclass: it hides the deserialize and current-data members with typed versions
 * and adds a synchronous CreateNavigator over MapContext.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    public interface INavigationServiceProvider
    {
        string DisplayName { get; }
        string Name { get; }
        INavigationSetupMessage GetSetupMessage(bool isRelocation);
        NavigationData DeserializeNavigationData(string serializedNavigationData);
        Task<INavigator> CreateNavigator(NavigationData navigationData, MapProjectContext mapContext, IServiceProvider services);
        NavigationData GetCurrentNavigationData();
    }

    public interface INavigationServiceProvider<T> : INavigationServiceProvider
        where T : NavigationData
    {
        new T DeserializeNavigationData(string serializedNavigationData);
        INavigator CreateNavigator(T navigationData, MapContext mapContext, IApplicationServiceProvider applicationServices);
        new T GetCurrentNavigationData();
    }
}
