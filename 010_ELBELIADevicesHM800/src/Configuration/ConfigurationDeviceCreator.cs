using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.HM800.Configuration
{
    /// <summary>
    /// Exposes and wraps an instance of the <see cref="HM800DeviceCreator"/>, and will optionally preform configuration tasks to support
    /// enabling the device as a configuration device prior to gathering settings.
    /// </summary>
    public class ConfigurationDeviceCreator : IPluginCreator
    {
        /// <summary>
        /// Reference to the underlying creator used to create the plugin instance.
        /// </summary>
        private readonly HM800DeviceCreator _creator;

        /// <summary>
        /// Determines whether the wrapped creator instance is H2 device or not.
        /// </summary>
        private readonly Boolean _isH2Device;

        /// <summary>
        /// Keep the property extender alive, as it hooks into device property events.
        /// </summary>
        private ConfigurationDevicePropertyExtender _propertyExtendor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationDeviceCreator"/> class.
        /// </summary>
        /// <param name="creator">The <see cref="HM800DeviceCreator"/> instance to create the device.</param>
        /// <param name="isH2Device">Whether the wrapped creator creates an H2 device.</param>
        public ConfigurationDeviceCreator(HM800DeviceCreator creator, Boolean isH2Device)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }
            _creator = creator;
            _isH2Device = isH2Device;
        }

        /// <summary>
        /// Gets the configuration data the company needs from the user to activate this plugin.
        /// </summary>
        public IReadOnlyDictionary<String, Object> ConfigurationData
        {
            get
            {
                // Copies the wrapped creator's data into a new dictionary so the subgroup can be
                // replaced without touching the creator's own collection.
                var data = _creator.ConfigurationData.ToDictionary(item => item.Key, item => item.Value);
                // Remove before Add because Dictionary.Add throws on a duplicate key; Remove on an
                // absent key just returns false, so a missing "subgroup" is fine.
                data.Remove("subgroup");
                // The device is put in the H2 configurator subgroup when either this wrapper's
                // flag or the wrapped creator reports H2; otherwise it goes in the HM800
                // configurator subgroup.
                data.Add("subgroup", _isH2Device || _creator.IsH2Device ?
                    ReservedPluginSubGroups.H2Configurator : ReservedPluginSubGroups.HM800Configurator);
                return data;
            }
        }

        /// <summary>
        /// Create the plugin instance and configure it for use as a configuration HM800 device. This implies that certain settings work
        /// differently that registered company devices.
        /// </summary>
        /// <param name="configuration">
        /// The <see cref="PluginConfiguration"/> the user configured the plugin with. This contains registration
        /// information as well as user-entered configuration data.
        /// </param>
        /// <returns>A new <see cref="IEnableable"/> instance representing the device.</returns>
        public IEnableable CreatePlugin(PluginConfiguration configuration)
        {
            // Get the plugin instance.
            var device = _creator.CreatePlugin(configuration);

            // Push our property extender into the decvice if it's HM800.
            var h800 = device as HM800Device;
            // Only HM800Device instances get the weight properties, the module-reset allowance and
            // the tare on enable; any other device type is returned without them.
            if (h800 != null)
            {
                // Held in a field so DestroyPlugin can dispose it and unhook its event handlers;
                // calling CreatePlugin again replaces the reference without disposing the previous
                // extender.
                _propertyExtendor = new ConfigurationDevicePropertyExtender(h800);

                // Allow resets when we're a configuration device.
                h800.IgnoreUnexpectedModuleReset = true;

                // We want "taring" to occor when we become enabled.
                h800.Enabled += WhenDeviceIsEnabled;
            }

            // Enable our new feature "IsConfigurationDevice", which means when we
            // save settings and reconnect, the configuration device will remain enabled.
            _creator.SettingsProvider.IsConfigurationDevice = true;

            // If we're a H2 Legacy device, we need to manage certain crazy H2 settings.
            var legacy = device as H2LegacyDevice;
            // The tilt settings are registered and the tilt reset panel item is added only for
            // H2LegacyDevice; every other device type gets neither.
            if (legacy != null)
            {
                // Registered before the panel item is added, so the tilt properties are part of
                // the gathered settings when the reset item is shown.
                legacy.DspTiltSettingsModule.RegisterPropertiesAsSettings();
                _creator.SettingsProvider.PanelItems.Add(new TiltResetPanelItem(
                    legacy.DspTiltSettingsModule, configuration.ApplicationServiceProvider.GetService<IViewFactory>(),
                    configuration.ApplicationServiceProvider.GetLogger("TiltResetPanelItem")));
            }

            return device;
        }

        /// <summary>
        /// Runs on every Enabled event, so the device is tared each time it is enabled, not only
        /// the first time.
        /// </summary>
        private void WhenDeviceIsEnabled(object sender, EnabledEventArgs e)
        {
            var device = sender as HM800Device;
            if (device != null)
            {
                // The notification is marked as processing so it reads as busy while the tare call
                // blocks.
                var tareNotification = new Mvvm.Overlay.Notification.UserNotification(
                    String.Format("{0}...", ELBELIA.Devices.Properties.Resource.Taring),
                    ELBELIA.Devices.Properties.Resource.AutoTare, Mvvm.Overlay.Notification.NotificationSeverity.Information)
                    {
                        Processing = true
                    };
                // The finally block dismisses the notification even if Send or Tare throws; the
                // exception still reaches whoever raised Enabled.
                try
                {
                    tareNotification.Send();
                    device.Tare();
                }
                finally
                {
                    tareNotification.Dismiss();
                }
            }
        }

        /// <summary>
        /// Release references with the decorated device.
        /// </summary>
        public void DestroyPlugin()
        {
            // Null when CreatePlugin never ran or the device was not an HM800Device.
            if (_propertyExtendor != null)
            {
                _propertyExtendor.Dispose();
            }
            // The wrapped creator is destroyed on every path, whether or not an extender exists.
            _creator.DestroyPlugin();
        }

        /// <summary>
        /// Register any services the company device provides.
        /// </summary>
        /// <param name="serviceRegistrar">
        /// An <see cref="IPluginServiceRegistrar"/> instance the plugin may use to register one or more services.
        /// </param>
        public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            _creator.RegisterServices(serviceRegistrar);
        }
    }
}
