using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using ELBELIA.ServiceApp.Ninject;
using ELBELIA.ServiceApp.ViewModel;
using log4net;

namespace ELBELIA.ServiceApp
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        public static ILog Logger { get; private set; }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            // Logging must be configured first. Initialize uses Logger without a null check, so
            // ConfigureLog4Net has to leave it set.
            Initialize();
        }

        private void Initialize()
        {
            MainModule.ConfigureLog4Net();
            Logger.InfoFormat("Starting Application {0}", ELBELIA.ServiceApp.Properties.Resources.AppNameCombined);
        }

        public static void Restart()
        {
            // The new instance is started before this one shuts down, so both run briefly.
            // Command-line arguments are not passed on.
            Process.Start(ResourceAssembly.Location);
            Current.Shutdown();
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            // If the Locator resource is missing or has another type, the static Cleanup runs
            // instead of Dispose.
            if (Resources["Locator"] is ViewModelLocator locator)
            {
                // Logger may still be null if exit happens before startup configured logging.
                Logger?.Debug(@"Disposing View Model Locator");
                locator.Dispose();
            }
            else ViewModelLocator.Cleanup();

            Logger?.Info(@"Application exit");
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so after logging, WPF still terminates the application.
            WriteExceptionToLog(e.Exception);
        }

        private void WriteExceptionToLog(Exception exception)
        {
            Logger?.Fatal(exception.Message, exception);
        }

        /// <summary>
        /// Sets the logger.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public static void SetLogger(ILog logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Determines whether the specified filepath meets the minimum version.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        /// <param name="majorMin">The major minimum.</param>
        /// <param name="minorMin">The minor minimum.</param>
        /// <returns>True if the provided version number is greater than the provided minimum</returns>
        public static bool MeetsMinimumRequirement(string filepath, int majorMin, int minorMin)
        {
            // A missing file counts as not meeting the requirement instead of throwing.
            if (!File.Exists(filepath))
                return false;

            var fileVersionInfo = FileVersionInfo.GetVersionInfo(filepath);

            // Only the product major and minor parts are compared; build and revision are ignored.
            // With a minimum of 2.5: 2.4 fails, while 2.5, 2.9 and 3.0 pass.
            if (fileVersionInfo.ProductMajorPart < majorMin || (fileVersionInfo.ProductMajorPart == majorMin && fileVersionInfo.ProductMinorPart < minorMin))
                return false;

            return true;
        }
    }
}
