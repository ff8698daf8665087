/*
 * Handles the application's lifecycle: startup configures logging and writes a start message,
 * unhandled dispatcher exceptions are logged as fatal, and exit releases the view model locator
 * kept in the application resources. Other code sets the shared static logger through SetLogger.
 * Most log calls go through null-conditional access, so they are skipped while the logger is
 * unset. The class also offers a process restart and a check of a file's version against a minimum
 * major.minor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using ELBELIA.Samples.Ninject;
using ELBELIA.Samples.ViewModel;
using JS.Common;
using log4net;

namespace ELBELIA.Samples
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Logging is configured first so that the start message below has somewhere to go.
            MainModule.ConfigureLog4Net();
            Logger.InfoFormat("Starting Application {0}", ELBELIA.Samples.Properties.Resources.AppNameCombined);
        }

        public static void Restart()
        {
            // Starts a new instance of the same executable before shutting this one down, so both
            // processes briefly run side by side.
            Process.Start(ResourceAssembly.Location);
            Application.Current.Shutdown();
        }


        void OnApplicationExit(object sender, ExitEventArgs args)
        {
            // Looks up the locator in application resources under the key "Locator". If it is
            // missing or of another type, the static Cleanup runs instead of Dispose.
            var locator = Resources["Locator"] as ViewModelLocator;

            if (locator != null)
            {
                Logger?.Debug("Disposing View Model Locator");
                locator.Dispose();
            }
            else
            {
                ViewModelLocator.Cleanup();
            }

            Logger?.Info("Application exit");
        }

        void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WriteExceptionToLog(e.Exception);
        }

        public static ILog Logger { get; private set; }

        private void WriteExceptionToLog(Exception exception)
        {
            // Logs the exception text as the message and attaches the exception itself so its
            // details reach the log.
            Logger?.Fatal(exception.Message, exception);
        }

        public static void SetLogger(ILog logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Returns false when the file does not exist or its product version is below
        /// majorMin.minorMin. For example, with a minimum of 7.3, version 7.2 fails while 7.3 and
        /// 8.0 pass. Only the major and minor parts are compared.
        /// </summary>
        public static bool MeetsMinimumRequirement(string filepath, int majorMin, int minorMin)
        {

            if (!File.Exists(filepath))
            {
                return false;
            }

            var version = FileVersionInfo.GetVersionInfo(filepath);

            if (version.ProductMajorPart < majorMin || 
                (version.ProductMajorPart == majorMin && version.ProductMinorPart < minorMin))

            {
                return false;
            }
            return true;

        }

    }
}
