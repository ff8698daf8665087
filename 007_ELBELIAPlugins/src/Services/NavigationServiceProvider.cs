/*
 * Base for navigation service providers that work with one NavigationData type T. Subclasses
 * implement the typed members, and the explicit non-generic interface members forward to them,
 * narrowing or widening the data type on the way.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Plugins.Services
{
    public abstract class NavigationServiceProvider<T> : INavigationServiceProvider<T>, INavigationServiceProvider where T : NavigationData
    {

        #region INavigationService Members

        public abstract string DisplayName
        {
            get;
        }

        public abstract string Name
        {
            get;
        }

        public abstract NavigationSetupMessage GetSetupMessage(IApplicationServiceProvider applicationServices, bool isRelocation);

        public abstract T DeserializeNavigationData(string serializedNavigationData);

        public abstract INavigator CreateNavigator(T navigationData, MapContext mapContext, IApplicationServiceProvider applicationServices);

        public abstract T GetCurrentNavigationData();

        public abstract void Cleanup();

        /// <summary>
        /// Returns the typed result as its base NavigationData type.
        /// </summary>
        NavigationData INavigationServiceProvider.DeserializeNavigationData(string serializedNavigationData)
        {
            return DeserializeNavigationData(serializedNavigationData);
        }

        INavigator INavigationServiceProvider.CreateNavigator(NavigationData navigationData, MapContext mapContext, IApplicationServiceProvider applicationServices)
        {
            // Accepts only data whose runtime type is exactly T. A subclass of T is rejected too,
            // with an InvalidOperationException whose message names T.
            if (navigationData.GetType() != typeof(T))
            {
                throw new System.InvalidOperationException(string.Format(Resource.NavigationServiceProvider_CreateNavigator_Navigation_Data_of_type__0__expected, typeof(T)));
            }

            return CreateNavigator((T)navigationData, mapContext, applicationServices);
        }

        NavigationData INavigationServiceProvider.GetCurrentNavigationData()
        {
            return GetCurrentNavigationData();
        }


        #endregion
    }
}
