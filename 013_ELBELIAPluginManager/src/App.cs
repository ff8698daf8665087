/*
 * Starts the application: it sets up log4net and shares the resulting logger with Core. It then
 * shows the main window modally, or, when a "-s" or "-S" argument is present, passes all arguments
 * to Core.HandleSilentAppStart without showing any UI. Either path ends in Shutdown with the exit
 * code it produced. Unhandled dispatcher exceptions are logged as fatal, and logging is set up
 * first if it is not ready yet.
 */
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.Properties;
using ELBELIA.PluginManager.Views;
using JS.Common.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using log4net.Config;

namespace ELBELIA.PluginManager
{
    public partial class App : Application
    {
        public static IViewModelLocator Locator
        {
            // This looks up the "Locator" application resource on every access. FindResource
            // throws if no such resource exists.
            get { return (IViewModelLocator) Current.FindResource("Locator"); }
        }

        public static ILogger Logger { get; private set; }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            // Logger stays null until ConfigureLog4Net assigns it, so this call must come before
            // any logging.
            ConfigureLog4Net();
            Logger.Info("Application Startup");

            Core.Logger = Logger;

            // The match is exact, so forms like "/s" or "-silent" still open the window.
            var silentMode = e.Args.Any(arg => arg == "-s" || arg == "-S");

            var returnCode = 0;
        
            if (silentMode == false)
            {
                try
                {
                    var mainWindow = new MainWindow();
                    // ShowDialog blocks until the window closes, so Shutdown below runs only after
                    // the user is done.
                    mainWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    Core.Logger.Fatal(ex.Message, ex);
                    // A failure in the window path is logged as Fatal and gives exit code 4.
                    returnCode = 4;
                }
            }
            else
            {
                try
                {
                    returnCode = Core.HandleSilentAppStart(e.Args);
                }
                catch (Exception ex)
                {
                    Core.Logger.Error(ex.Message, ex);
                    // The silent path logs failures only as Error but returns the same code 4.
                    returnCode = 4;
                }
            }
        
            // returnCode becomes the process exit code: 0 unless one of the branches above changed
            // it.
            this.Shutdown(returnCode);
        }

        private static void ConfigureLog4Net()
        {
            if(Directory.Exists(Locations.ErrorLogsRoot) == false)
            {
                Directory.CreateDirectory(Locations.ErrorLogsRoot);
            }

            // This gives a path like ErrorLogsRoot\Melbevo-debug.xml.
            var fileName = Path.Combine(Locations.ErrorLogsRoot, string.Format(CultureInfo.InvariantCulture, "{0}-debug.xml", "Melbevo"));
            // The embedded configuration overwrites the file on every run, so hand edits to it on
            // disk do not survive a restart.
            File.WriteAllText(fileName, ELBELIA.PluginManager.Properties.Resources.DebugLogConfig);

            XmlConfigurator.Configure(new FileInfo(fileName));

            Logger = new Log4NetLogger("Melbevo");
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            Logger.Info("Application exit");
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WriteExceptionToLog(e.Exception);
            GetMoreInfoFromException(sender, e.Exception);
        }

        private void WriteExceptionToLog(Exception exception)
        {
            // The handler can fire before startup has configured logging, so it configures logging
            // here if needed.
            if (Logger == null)
                ConfigureLog4Net();
            if (Logger != null)
                Logger.Fatal(exception.Message, exception);
        }

        private void GetMoreInfoFromException(object sender, Exception exception)
        {
            // Only NullReferenceException gets the extra sender, source and inner-exception
            // entries; other exceptions get just the fatal entry.
            if (exception is NullReferenceException)
            {
                Logger.ErrorFormatted("Exception sender: {0}", sender);
                Logger.InfoFormatted("Source: {0}", exception.Source);

                if (exception.InnerException != null)
                    Logger.Fatal("Inner exception: " + exception.InnerException.Message, exception.InnerException);
            }
        }
    }
}
