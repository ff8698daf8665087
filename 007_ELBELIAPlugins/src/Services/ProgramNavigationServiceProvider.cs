using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    /// <summary>
    /// Base of the program's navigation services: a setup screen, a navigator made from the data it
    /// returns, and the data in string form.
    /// </summary>
    public abstract class NavigationServiceProvider : INavigationServiceProvider, IDisposable
    {
        public abstract string DisplayName { get; }

        public abstract string Name { get; }

        public abstract INavigationSetupMessage GetSetupMessage(bool isRelocation);

        public abstract NavigationData DeserializeNavigationData(string serializedNavigationData);

        public abstract Task<INavigator> CreateNavigator(NavigationData navigationData, MapProjectContext mapContext, IServiceProvider services);

        public abstract NavigationData GetCurrentNavigationData();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
