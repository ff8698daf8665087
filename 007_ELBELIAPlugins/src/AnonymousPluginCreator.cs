/*
 * Presents three caller-supplied delegates as an IPluginCreator. The constructor rejects a null
 * delegate, and creation, teardown and service registration each call one of them.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Plugins
{
    public class AnonymousPluginCreator : IPluginCreator
    {
        public AnonymousPluginCreator(
            Func<PluginConfiguration, IEnableable> createFunction,
            Action destroyAction,
            Action<IPluginServiceRegistrar> registerAction)
        {
            // All three delegates are checked here, so the members below call them without null
            // checks of their own.
            if (createFunction == null)
            {
                throw new ArgumentNullException("createFunction");
            }

            if (destroyAction == null)
            {
                throw new ArgumentNullException("destroyAction");
            }

            if (registerAction == null)
            {
                throw new ArgumentNullException("registerAction");
            }

            _createFunction = createFunction;
            _destroyAction = destroyAction;
            _registerAction = registerAction;
        }

        private readonly Func<PluginConfiguration, IEnableable> _createFunction;
        private readonly Action _destroyAction;
        private readonly Action<IPluginServiceRegistrar> _registerAction;

        public IEnableable CreatePlugin(PluginConfiguration configuration)
        {
            // Whatever the delegate returns, including null, is passed through unchanged.
            return _createFunction(configuration);
        }

        public void DestroyPlugin()
        {
            _destroyAction();
        }

        public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            _registerAction(serviceRegistrar);
        }

        /// <summary>
        /// This creator exposes no configuration data, so the property always returns null.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<string, object> ConfigurationData => null;
    }
}
