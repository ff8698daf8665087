/*
 * Adds a console printer to the HM800 creator. The printer is created with the settings manager,
 * registered as a map-data consumer and as a collection-aware service, and disposed when the
 * plugin is destroyed.
 */
using System;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Devices.HM800
{
    public abstract class HM800DeviceCreator : HM800DeviceCreatorBase
    {
        private ConsolePrinter _consolePrinter;

        protected HM800DeviceCreator(string imageFileName, bool isH2Device, params Tuple<string, string, string>[] calibratorConfigs)
            : base(imageFileName, isH2Device, calibratorConfigs)
        {}

        protected override HM800SettingsManager GetSettingsManager(PluginConfiguration configuration)
        {
            // GrainGage must be an HM800Device, or the cast throws. RegisterServices uses the
            // printer created here, so it relies on this method having run first; otherwise the
            // field is still null.
            _consolePrinter = new ConsolePrinter((HM800Device)GrainGage);
            return new HM800SettingsManager(new HM800DeviceLoader((HM800Device)GrainGage, configuration.PluginRoot, configuration.ConfigurationRoot, configuration.Logger, new DiagnosticLogger()), MoistureCurveConfigurable);
        }

        public override void DestroyPlugin()
        {
            base.DestroyPlugin();
            if (_consolePrinter != null)
            {
                // Nulling after Dispose means a second DestroyPlugin call skips disposal.
                _consolePrinter.Dispose();
                _consolePrinter = null;
            }
        }

        public override void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            base.RegisterServices(serviceRegistrar);
            // The same printer instance is registered under both interfaces.
            serviceRegistrar.RegisterService((IMapDataConsumer)_consolePrinter);
            serviceRegistrar.RegisterService((ICollectionAware)_consolePrinter);
        }
    }
}
