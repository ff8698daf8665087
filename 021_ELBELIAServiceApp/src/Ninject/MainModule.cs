/*
 * Sets up log4net logging for the app and binds the app's services in Ninject. ConfigureLog4Net
 * picks a log4net configuration file path: the configured error-log folder, or
 * Locations.ErrorLogsRoot when that setting is blank or any step throws. It publishes the log file
 * path as the log4net global property "log_path", writes a default configuration file if none
 * exists, applies it, and hands the logger to App. Load then binds the logger, view factories,
 * settings, the kernel and the CAN port manager.
 */
using System;
using System.ComponentModel;
using System.IO;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using static ELBELIA.Devices.HM800.CAN.IO.CanCommunication;
using ELBELIA.ServiceApp.ViewModel;
using log4net;
using log4net.Config;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Ninject;
using Ninject.Modules;

namespace ELBELIA.ServiceApp.Ninject
{
    public class MainModule : NinjectModule
    {
        /// <summary>Configures the log4net logger for the application.</summary>
        [Localizable(false)]
        public static void ConfigureLog4Net()
        {
            // Receives a value on every path, and the catch block assigns the default, so the code
            // after the try always has a path.
            string targetFilePath;
            try
            {
                var settings = AppSettings.Load();
                if (!string.IsNullOrWhiteSpace(settings.ErrorLogFolderPath))
                {
                    if (!Directory.Exists(settings.ErrorLogFolderPath))
                    {
                        Directory.CreateDirectory(settings.ErrorLogFolderPath);
                    }

                    // The configuration file is named after the combined app name, for example
                    // "<name>.xml", inside the chosen folder.
                    targetFilePath = Path.Combine(settings.ErrorLogFolderPath, GetDefaultFileName());
                }
                else
                {
                    if (!Directory.Exists(Locations.ErrorLogsRoot))
                    {
                        Directory.CreateDirectory(Locations.ErrorLogsRoot);
                    }
                    targetFilePath = GetDefaultFilePath();
                }

                // The log folder sits under the same folder chosen above, the configured one or
                // the default when it was blank.
                var folderPath = Path.Combine(string.IsNullOrWhiteSpace(settings.ErrorLogFolderPath) ? Locations.ErrorLogsRoot : settings.ErrorLogFolderPath, Properties.Resources.AppNameCombined);
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                var fullFileName = Path.Combine(folderPath, Locations.ErrorLogFileName);
                // Set before XmlConfigurator runs, so the configuration can refer to it as a
                // global property. It is skipped when an earlier step throws.
                GlobalContext.Properties["log_path"] = fullFileName;

            }
            catch (Exception)
            {
                // Any failure above, including a settings load error, falls back to the default
                // folder. That folder is created here if it is missing.
                if (!Directory.Exists(Locations.ErrorLogsRoot))
                {
                    Directory.CreateDirectory(Locations.ErrorLogsRoot);
                }
                // Failed to create Logs folder - save elsewhere.

                targetFilePath = GetDefaultFilePath();
            }

            // The embedded release configuration is written only when no file exists, so a
            // configuration already on disk is kept.
            if (!File.Exists(targetFilePath)) File.WriteAllText(targetFilePath, Properties.Resources.ReleaseLogConfig);
            XmlConfigurator.Configure(new FileInfo(targetFilePath));

            App.SetLogger(LogManager.GetLogger(Properties.Resources.AppNameCombined));
        }

        private static string GetDefaultFilePath()
        {
            var path = Path.Combine(Locations.ErrorLogsRoot, GetDefaultFileName());
            return path;
        }

        private static string GetDefaultFileName()
        {
            return $"{Properties.Resources.AppNameCombined}.xml";
        }

        public override void Load()
        {
            Bind<ILog>().ToMethod(c => App.Logger);
            // When injected into another object, the logger is named after the requesting parent
            // service. A top-level request gets the default constructor.
            Bind<IDeviceLogger>().ToMethod(c => c.Request.ParentRequest == null ? new Log4NetDeviceLogger() : new Log4NetDeviceLogger(c.Request.ParentRequest.Service.Name));
            Bind<IViewModelLocator>().ToMethod(c => ViewModelLocator.Instance);
            Bind<IViewFactory>().ToMethod(c => new ViewFactory()).InSingletonScope();
            // Resolves to the singleton IViewFactory cast to ILightboxFactory, so both bindings
            // share one ViewFactory instance.
            Bind<ILightboxFactory>().ToMethod(c => (ILightboxFactory)c.Kernel.Get<IViewFactory>());

            // Kernel
            Bind<global::Ninject.IKernel>().ToMethod(c => c.Kernel);

            // Application Settings
            Bind<IAppSettings>().ToMethod(c => AppSettings.Load()).InSingletonScope();
            // One CanPortManager, built with the default port provider, is shared for the lifetime
            // of the kernel.
            Bind<ICanPortManager>().ToMethod(c => new CanPortManager(new DefaultCanPortProvider())).InSingletonScope();
        }
    }
}
