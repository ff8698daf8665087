/*
 * Sets up log4net from a config file and registers the application's dependency bindings with
 * Ninject. ConfigureLog4Net picks a log folder from the loaded app settings. It falls back to the
 * default error-log root when the setting is blank or when anything in the setup throws. It writes
 * the embedded release config there if no file exists yet, then configures log4net and hands the
 * resulting logger to App. Load binds ILog to App.Logger, which is read when ILog is resolved.
 */
using System;
using System.ComponentModel;
using System.IO;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.CAN;
using ELBELIA.Devices.HM800.CAN.IO.CanCommunication;
using ELBELIA.Samples;
using ELBELIA.Samples.Properties;
using ELBELIA.Samples.ViewModel;
using ELBELIA.Alta.Views;
using log4net;
using log4net.Config;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Ninject;
using Ninject.Activation;
using Ninject.Modules;

namespace ELBELIA.Samples.Ninject {
    /// <summary>
    /// The main module for the application we can put dependency injection
    /// bindings in.
    /// </summary>
    public partial class MainModule : NinjectModule {
        /// <summary>
        /// Load any configuration log4net might have for this application.
        /// </summary>
        [Localizable(false)]
        public static void ConfigureLog4Net() {
            string filePath;

            // Any exception while loading settings or creating folders jumps to the catch, which
            // uses the default config path; on that route the log_path property is never set.
            try {
                AppSettings appSettings = AppSettings.Load();
                if (!string.IsNullOrWhiteSpace(appSettings.ErrorLogFolderPath)) {
                    if (!Directory.Exists(appSettings.ErrorLogFolderPath)) {
                        Directory.CreateDirectory(appSettings.ErrorLogFolderPath);
                    }
                    // The config file sits directly in the configured folder and is named after
                    // the application with an .xml extension.
                    filePath = Path.Combine(appSettings.ErrorLogFolderPath, GetDefaultFileName());
                }
                else {
                    if (!Directory.Exists(Locations.ErrorLogsRoot)) {
                        Directory.CreateDirectory(Locations.ErrorLogsRoot);
                    }
                    filePath = GetDefaultFilePath();
                }

                // This combines the same folder chosen above, the configured one or the default
                // when it was blank, with a folder named after the application.
                string companyFolder = Path.Combine(string.IsNullOrWhiteSpace(appSettings.ErrorLogFolderPath) ? Locations.ErrorLogsRoot : appSettings.ErrorLogFolderPath, Resources.AppNameCombined);
                if (!Directory.Exists(companyFolder)) {
                    Directory.CreateDirectory(companyFolder);
                }

                string appFolder = Path.Combine(companyFolder, Locations.ErrorLogFileName);
                // log4net config files can read this global context property, for example as a
                // file path, so it must be set before XmlConfigurator.Configure runs below.
                GlobalContext.Properties["log_path"] = appFolder;
            }
            catch (Exception) {
                if (!Directory.Exists(Locations.ErrorLogsRoot)) {
                    Directory.CreateDirectory(Locations.ErrorLogsRoot);
                }
                filePath = GetDefaultFilePath();
            }

            // An existing config file is never overwritten, so local edits to it survive later
            // runs.
            if (!File.Exists(filePath)) {
                File.WriteAllText(filePath, Resources.ReleaseLogConfig);
            }

            XmlConfigurator.Configure(new FileInfo(filePath));

            App.SetLogger(LogManager.GetLogger(Resources.AppNameCombined));
        }

        private static string GetDefaultFilePath() {
            return Path.Combine(Locations.ErrorLogsRoot, GetDefaultFileName());
        }

        private static string GetDefaultFileName() {
            return string.Format("{0}.xml", Resources.AppNameCombined);
        }

        /// <summary>
        /// Load the module with the various bindings.
        /// </summary>
        public override void Load() {
            // The lambda reads App.Logger on every resolution rather than capturing it now, so it
            // returns whatever logger ConfigureLog4Net set.
            this.Bind<ILog>().ToMethod(c => App.Logger);

            // log4NetDeviceLogger
            this.Bind<IDeviceLogger>().ToMethod<Log4NetDeviceLogger>(c => c.Request.ParentRequest == null ? new Log4NetDeviceLogger() : new Log4NetDeviceLogger(c.Request.ParentRequest.Service.Name));
            // viewModelLocator
            this.Bind<IViewModelLocator>().ToMethod<ViewModelLocator>(c => ViewModelLocator.Instance);
            // viewFactory
            this.Bind<IViewFactory>().ToMethod<ViewFactory>(c => new ViewFactory()).InSingletonScope();
            // With no scope given, Ninject calls CreateLightboxFactory again for each resolution.
            this.Bind<ILightboxFactory>().ToMethod(CreateLightboxFactory);
            // Resolves to the kernel that is serving the request, so components can resolve
            // further services themselves.
            this.Bind<IKernel>().ToMethod(c => c.Kernel);

            // Register the app settings.
            this.Bind<IAppSettings>().ToMethod<AppSettings>(c => AppSettings.Load()).InSingletonScope();

            // Can port manager
            this.Bind<ICanPortManager>().ToMethod<CanPortManager>(c => new CanPortManager(new DefaultCanPortProvider())).InSingletonScope();
        }
    }
}
