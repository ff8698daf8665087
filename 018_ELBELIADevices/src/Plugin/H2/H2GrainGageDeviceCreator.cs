/*
 * Creates the H2 grain gage plugin by building the device, wiring its lifecycle events, attaching
 * loggers and chamber calibration, and creating the settings, diagnostics, quad-screen and
 * harvest-setup providers. CreatePlugin must run before RegisterServices, because registration
 * passes the providers that CreatePlugin assigns, and those are null until then. DestroyPlugin
 * tears the providers down, unsubscribes the handlers and disposes the device. Enabling and saving
 * settings refresh the title bar postfix with the grain gage type on a background task, while
 * disabling clears the postfix if it still shows the current type.
 */
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Storage;
using ELBELIA.Devices.Plugin.H2;
using ELBELIA.Devices.Plugin.H2.ChamberCalibration;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;
using System.IO;
using ELBELIA.Alta.Properties;
using System.Threading.Tasks;

namespace ELBELIA.Devices.Plugin.H2
{
    public class H2GrainGageDeviceCreator : IPluginCreator
    {
        protected Dictionary<string, object> InternalConfigurationData { get; set; }

        /// <summary>
        /// Set before the background title bar refresh starts and cleared at its end, so refresh
        /// requests made while one is pending are dropped.
        /// </summary>
        private bool _invalidating;

        protected PluginConfiguration Configuration { get; set; }
        protected H2GrainGage H2Device { get; set; }

        public IEnableable CreatePlugin(PluginConfiguration configuration)
        {
            // Must be stored first, because the default CreateDevice reads the Configuration
            // property rather than its parameter.
            Configuration = configuration;

            IDeviceLoggerProvider loggerProvider = Configuration.ApplicationServiceProvider.GetService<IDeviceLoggerProvider>();

            H2Device = CreateDevice(configuration, loggerProvider);
            H2Device.DeviceImage = FindImage();
            H2Device.FieldLocationProvider = new WindowsFieldLocationProvider(Configuration.ApplicationServiceProvider.GetService<INavigatorActivator>(), Configuration.ApplicationServiceProvider.GetService<IStorageManager>());

            H2Device.Load();
            H2Device.Enabling += WhenDeviceIsEnabling;
            H2Device.Enabled += OnDeviceEnabled;
            H2Device.Disabled += OnDeviceDisabled;

            H2Device.SettingsSaved += OnSettingsSaved;

            // The moisture curve gets its own chamber calibration instance, separate from those
            // built by the calibration provider.
            H2Device.MoistureCurveConfigurable.Calibrator = new H2ChamberCalibration(H2Device, configuration);

            H2Device.DiagnosticLogger = new DiagnosticLogger("H2-Diagnostics.csv");
            H2Device.CalibrationLogger = new DiagnosticLogger("H2-Calibration.csv");

            SettingsProvider = CreateSettingsProvider(configuration);

            DiagnosticsProvider = new H2CustomDiagnosticsProvider(H2Device, null);
            QuadScreenProvider = new H2QuadScreenProvider(H2Device);
            HarvestSetup = new H2HarvestSetup(H2Device, configuration.ApplicationServiceProvider);

            return H2Device;
        }

        protected virtual H2SettingsProvider CreateSettingsProvider(PluginConfiguration configuration)
        {
            return new H2SettingsProvider(H2Device, configuration);
        }

        /// <summary>
        /// Subclasses can override this to supply a different H2GrainGage built from the same
        /// configuration roots and logger provider.
        /// </summary>
        protected virtual ELBELIA.Devices.VCG.H2GrainGage CreateDevice(PluginConfiguration configuration, IDeviceLoggerProvider loggerProvider)
        {
            ELBELIA.Devices.VCG.H2GrainGage device = new ELBELIA.Devices.VCG.H2GrainGage(Configuration.ConfigurationRoot, Configuration.PluginRoot, loggerProvider);
            return device;
        }

        private void OnDeviceDisabled(object sender, DisabledEventArgs e)
        {
            // The postfix is cleared only if it contains the type's current display value, so a
            // postfix naming another type is left in place.
            string grainGageTypeDisplayValue = H2Device.Commands.SystemSettings.GrainGageType.DisplayValue;

            if (TitleBarMessage.TitleBarPostfix != null && TitleBarMessage.TitleBarPostfix.Contains(grainGageTypeDisplayValue))
            {
                TitleBarMessage.TitleBarPostfix = null;
            }
        }

        public H2HarvestSetup HarvestSetup { get; private set; }

        public H2QuadScreenProvider QuadScreenProvider { get; private set; }

        public H2CustomDiagnosticsProvider DiagnosticsProvider { get; private set; }

        public void DestroyPlugin()
        {
            // A call before CreatePlugin, or a second call after teardown, does nothing.
            if (H2Device == null)
            {
                return;
            }

            if (DiagnosticsProvider != null)
            {
                DiagnosticsProvider.DestroyViews();
                DiagnosticsProvider = null;
            }

            if (QuadScreenProvider != null)
            {
                QuadScreenProvider.Cleanup();
                QuadScreenProvider.Dispose();
                QuadScreenProvider = null;
            }

            // The null-conditional calls skip providers that were never created.
            HarvestSetup?.Dispose();

            SettingsProvider?.Cleanup();

            H2Device.Enabling -= WhenDeviceIsEnabling;
            H2Device.Enabled -= OnDeviceEnabled;
            H2Device.SettingsSaved -= OnSettingsSaved;

            H2Device.Disabled -= OnDeviceDisabled;
            H2Device.Dispose();
            H2Device = null;
        }

        public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            serviceRegistrar.RegisterService(DiagnosticsProvider);
            serviceRegistrar.RegisterService(SettingsProvider);
            serviceRegistrar.RegisterService(QuadScreenProvider);
            serviceRegistrar.RegisterService(HarvestSetup);
        }

        public virtual IReadOnlyDictionary<string, object> ConfigurationData
        {
            get
            {
                // Built once on first read, and a subclass that sets InternalConfigurationData
                // beforehand replaces the default subgroup entry.
                return InternalConfigurationData ?? (InternalConfigurationData = new Dictionary<string, object>
                {
                    { "subgroup", ReservedPluginSubGroups.H2 }
                });
            }
        }

        protected virtual string FindImage()
        {
            // Checks the resource roots in order and returns the first existing H2Gateway.png
            // path, or null if no root has one.
            return Configuration.ResourceRoots.Select(root => Path.Combine(root, "H2Gateway.png")).FirstOrDefault(File.Exists);
        }

        public H2SettingsProvider SettingsProvider { get; private set; }

        private void OnSettingsSaved(object sender, EventArgs e)
        {
            InvalidateGrainGageTypeForTitlebar();
        }

        /// <summary>
        /// Attempts to update the title bar with the grain gage type.
        /// This should be done after getting the sci file to ensure that all relevant calibrations have are populated.
        /// </summary>
        private void InvalidateGrainGageTypeForTitlebar()
        {
            // Because of this guard, a burst of enable and save events while a refresh is waiting
            // yields a single refresh.
            if (_invalidating)
            {
                return;
            }

            _invalidating = true;

            Task.Run(() =>
            {
                // Ensure that sci recalibrates on the gateway before sending back the new grain gage type.
                Task.Delay(200).Wait();

                // The type is read only after the delay, so it reflects the gateway's state at
                // that point.
                string grainGageTypeDisplayValue = H2Device.Commands.SystemSettings.GrainGageType.DisplayValue;

                // The log entry is written only when an existing postfix does not already contain
                // the new type.
                if (TitleBarMessage.TitleBarPostfix != null && !TitleBarMessage.TitleBarPostfix.Contains(grainGageTypeDisplayValue))
                {
                    H2Device.Logger.Debug("Changing title bar post fix from " + TitleBarMessage.TitleBarPostfix + " to " + grainGageTypeDisplayValue);
                }

                // The postfix is " - " followed by the display value, with the emulated-mode
                // resource text appended when the emulator is on.
                if (!H2Device.EnableEmulator)
                {
                    TitleBarMessage.TitleBarPostfix = " - " + grainGageTypeDisplayValue;
                }
                else
                {
                    TitleBarMessage.TitleBarPostfix = " - " + grainGageTypeDisplayValue + Resource.H2GrainGageDeviceCreator_InvalidateGrainGageTypeForTitlebar___Emulated_Mode_;
                }

                // If the device was disabled during the delay, this overrides the value just set
                // and leaves the title bar without a postfix.
                if (!H2Device.IsEnabled)
                {
                    TitleBarMessage.TitleBarPostfix = null;
                }

                _invalidating = false;
            });
        }

        protected virtual void OnDeviceEnabled(object sender, EnabledEventArgs e)
        {
            InvalidateGrainGageTypeForTitlebar();
        }

        private void WhenDeviceIsEnabling(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the presence of can.log in the configuration root is checked. The flag is set
            // to true here but never set back to false in this class.
            if (Configuration != null && File.Exists(Path.Combine(Configuration.ConfigurationRoot, "can.log")))
            {
                // If the can.log file exists in the custom settings folder, override the settings to enable logging
                SerialCanPort.CANLoggingEnabled = true;
            }
        }
    }
}
