/*
 * Creates the single conditional-action attachment for the plugin host and re-enables it when plot
 * collectors change. CreatePlugin must run before RegisterServices, which registers a settings
 * panel and collection awareness only once an attachment exists. DestroyPlugin disposes both and
 * unsubscribes from the host. When the active collector becomes an enabled IHMGrainGage while some
 * statement is active, the attachment is enabled again on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay.Notification;

namespace ELBELIA.ConditionalActionPlugin
{
    public class PluginCreator : IPluginCreator
    {
        private ConditionalActionAttachment _plugin;
		private ConditionalActionSettingsProvider _settingsProvider;
        private IPluginHost _pluginHost;

        public IEnableable CreatePlugin(PluginConfiguration configuration)
        {
            // Repeated calls return the same attachment and do not subscribe again; after
            // DestroyPlugin, a new attachment is created.
            if (_plugin != null)
            {
                return _plugin;
            }

            _plugin = new ConditionalActionAttachment(configuration, configuration.Logger);
            _pluginHost = configuration.ApplicationServiceProvider.GetService<IPluginHost>();
            _pluginHost.PlotCollectorPlugins.ActiveCollectorChanged += WhenActivePlotCollectorChanges;
            return _plugin;
        }

        /// <summary>
        /// Runs on every collector change. Each early return leaves the attachment as it is.
        /// </summary>
        private void WhenActivePlotCollectorChanges(object sender, EventArgs e)
        {
            {
                if (_pluginHost.PlotCollectorPlugins?.ActivePlotCollectorInterface == null || !_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.IsEnabled)
                {
                    return;
                }

                if (!(_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface is IHMGrainGage))
                {
                    return;
                }

                if (_plugin.ConditionalActions == null)
                {
                    return;
                }

                bool hasActiveCondition = false;
                // The foreach casts each element to ConditionalActionStatement, and the first
                // active statement is enough.
                foreach (ConditionalActionStatement statement in _plugin.ConditionalActions)
                {
                    if (statement.IsActive)
                    {
                        _plugin.Logger.InfoFormatted(@"There is an active conditional action '{0}'", statement.Name);
                        hasActiveCondition = true;
                        break;
                    }
                }

                if (hasActiveCondition && !_plugin.IsEnabled)
                {
                    // The task waits 250 ms and then checks the collector and the attachment
                    // again, since either may have changed in the meantime; the event handler
                    // itself returns without waiting.
                    Task.Run(() =>
                    {
                        Thread.Sleep(250);
                        if (_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface == null || !_pluginHost.PlotCollectorPlugins.ActivePlotCollectorInterface.IsEnabled)
                        {
                            return;
                        }

                        if (!_plugin.IsEnabled)
                        {
                            try
                            {
                                _plugin.Logger.InfoFormatted(@"Enabling conditional action plugin since active conditions are present");
                                _plugin.Enable();
                            }
                            catch (Exception ex)
                            {
                                // Nothing awaits this task, so a failure is logged and shown to
                                // the user as a warning notification instead of being thrown.
                                _plugin.Logger.Warn(@"Active conditions detected, but failed to automatically reconnect the conditional action plugin");
                                UserNotification.SendWarning(ex.Message,Resource.PluginCreator_WhenActivePlotCollectorChanges_Failed_to_Auto_Connect_Conditional_Actions);
                            }
                        }
                    });
                }
            }
        }

        public void DestroyPlugin()
        {
            if (_plugin != null)
            {
                _plugin.Dispose();
                _plugin = null;
            }

            if (_settingsProvider != null)
            {
                _settingsProvider.Cleanup();
                _settingsProvider = null;
            }

            if (_pluginHost != null)
            {
                // Unsubscribing lets a later CreatePlugin subscribe again without adding a second
                // handler.
                _pluginHost.PlotCollectorPlugins.ActiveCollectorChanged -= WhenActivePlotCollectorChanges;
            }
        }

        public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            // Before CreatePlugin there is nothing to register, so the call does nothing.
            if (_plugin == null)
            {
                return;
            }

            // Registration happens once per settings provider; DestroyPlugin clears the provider,
            // so the next call after a new CreatePlugin registers again.
            if (_settingsProvider == null)
            {
                _settingsProvider = new ConditionalActionSettingsProvider(_plugin);
                serviceRegistrar.RegisterService<ISettingPanelProvider>(_settingsProvider);
                serviceRegistrar.RegisterService<ICollectionAware>(_plugin);
            }
        }

        /// <summary>
        /// No configuration data is supplied.
        /// </summary>
        public IReadOnlyDictionary<string,object> ConfigurationData => null;
    }
}
