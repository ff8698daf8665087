/*
 * Runs the WPF application lifetime. It allows one running instance, installs handlers that log
 * fatal exceptions and close the app with a message, replaces a corrupt per-user settings file,
 * detaches tablet devices from WPF stylus input, and logs processor, memory and video details read
 * through WMI. UseServices must run before startup, because startup, exit and the pen and
 * exception paths use the static logger with a null-forgiving operator. The language dictionaries
 * chain: a display name from Supportedlanguages gives a stored setting name, which
 * SupportedLanguagesWithTwoLetterLanguageCodes maps to a culture name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static IHostEnvironment? _hostEnvironment;
        private static ILogger? _logger;

        public App()
        {
            // Keys match the values of Supportedlanguages. Values are culture names, for example
            // "german" gives "de-DE" and "chinese" gives "zh-Hans".
            SupportedLanguagesWithTwoLetterLanguageCodes = new Dictionary<string, string>
            {
                {"english", "en"},
                {"french", "fr"},
                {"spanish", "es"},
                {"italian", "it"},
                {"portuguese", "pt"},
                {"german", "de-DE"},
                {"chinese", "zh-Hans"}
            };
            // Turns on WPF's pointer-based touch and stylus handling. It is set in the constructor
            // so the switch is in place before any window is created.
            AppContext.SetSwitch("Switch.System.Windows.Input.Stylus.EnablePointerSupport",true);
        }

        /// <summary>
        /// Filled in OnApplicationStartup, so it stays null until startup has run.
        /// </summary>
        public static Dictionary<string, string>? Supportedlanguages { get; private set; }

        public static Dictionary<string, string>? SupportedLanguagesWithTwoLetterLanguageCodes { get; private set; }

        /// <summary>
        /// This code eliminates the pen from pen-enabled computers, to convert touch-enabled
        /// computers into regular touch screens.
        /// </summary>
        private static void DisablePenInput()
        {
            var tablets = Tablet.TabletDevices;
            if (tablets.Count > 0)
            {
                var inputManagerType = typeof(InputManager);
                // StylusLogic is a non-public property of the current InputManager, so it is
                // reached through reflection.
                var stylusLogic = inputManagerType.InvokeMember(
                    "StylusLogic", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, binder: null,
                    target: InputManager.Current, args: null);
                if (stylusLogic != null)
                {
                    var stylusLogicType = stylusLogic.GetType();
                    // Each call removes the device at index 0, repeating until the collection
                    // reports none, so every tablet is detached from WPF's stylus handling.
                    while (tablets.Count > 0)
                    {
                        stylusLogicType.InvokeMember("OnTabletRemoved",
                            BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, binder: null,
                            target: stylusLogic, args: new object[] { (uint)0 });
                    }
                }
                else
                {
                    _logger!.LogInformation("No pen inputs found.");
                }
            }
        }

        public void UseServices(IServiceProvider serviceProvider)
        {
            // Stored in static fields so the static DisablePenInput can use the logger as well.
            _hostEnvironment = serviceProvider.GetRequiredService<IHostEnvironment>();
            _logger = serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger<App>();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // When this flag is set, the current process is terminated right after the base exit
            // work instead of ending normally.
            if (SerialCanPort.RequiresProcessKill)
            {
                _logger!.LogInformation("Killing Melbevo process");

                var process = Process.GetCurrentProcess();
                process.Kill();
            }

            _logger!.LogInformation("Exited Melbevo");
        }

        private void CheckUserSettings()
        {
            try
            {
                // Verify current user configuration is valid
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                // Reading a setting forces the user settings to load, so a corrupt file raises
                // ConfigurationErrorsException here as well. The value is only traced.
                string? quadRequirements = Settings.Default.QuadSetup;
                Trace.TraceInformation(quadRequirements);
            }
            catch (ConfigurationErrorsException ex)
            {
                string? filename = string.Empty;

                // The file name comes from the exception, or from an inner
                // ConfigurationErrorsException when the outer one has none.
                if (!string.IsNullOrEmpty(ex.Filename))
                {
                    filename = ex.Filename;
                }
                else
                {
                    if (ex.InnerException is ConfigurationErrorsException inner && !string.IsNullOrEmpty(inner.Filename))
                    {
                        filename = inner.Filename;
                    }
                }

                // Deleting the file and resetting restores default settings so the app can go on
                // starting.
                File.Delete(filename);
                Settings.Default.Reset();
            }
        }

        private void DisplayErrorAndExit()
        {
            // The log is flushed first, so buffered entries are written before the blocking
            // message box and the shutdown.
            Serilog.Log.CloseAndFlush();
            MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resource.App_DisplayErrorAndExit_An_unknown_error_has_occurred___0__will_now_close_, "Melbevo"));
            // The callers may run off the UI thread, for example for unobserved task exceptions,
            // so Shutdown is marshalled to the application's dispatcher.
            Dispatcher.Invoke(() => Shutdown());
        }
        
        private string GetMemoryInfo()
        {
            // Each Win32_PhysicalMemory instance is one module. With two modules the text holds
            // "Memory 1" and "Memory 2", each followed by all its properties and two blank lines.
            var moReturn = new ManagementClass("Win32_PhysicalMemory");
            var moReturnCollection = moReturn.GetInstances();
            var sb = new StringBuilder();
            int counter = 1;
            foreach (ManagementObject mo in moReturnCollection)
            {
                sb.AppendFormat("Memory {0}", counter++);
                sb.AppendLine();
                foreach (var property in mo.Properties)
                {
                    sb.AppendFormat("{0}: {1}{2}", property.Name, property.Value, Environment.NewLine);
                }
                sb.AppendLine();
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private void GetMoreInfoFromException(object sender, Exception exception)
        {
            // Only a NullReferenceException gets its sender, source and inner exception logged
            // here. Other exceptions add nothing.
            if (exception is NullReferenceException)
            {
                _logger!.LogError("Exception sender: {0}", sender);
                _logger.LogInformation("Source: {0}", exception.Source);

                if (exception.InnerException != null)
                {
                    _logger.LogCritical(exception.InnerException, "Inner exception: {Exception}", exception.InnerException.Message);
                }
            }
        }

        private string GetProcessorInfo()
        {
            var moReturn = new ManagementClass("Win32_Processor");
            var moReturnCollection = moReturn.GetInstances();
            var sb = new StringBuilder();

            foreach (ManagementObject mo in moReturnCollection)
            {
                foreach (var property in mo.Properties)
                {
                    // SystemName is left out, and the break below means only the first processor
                    // instance is reported.
                    if (property.Name != "SystemName")
                    {
                        sb.AppendFormat("{0}: {1}{2}", property.Name, property.Value, Environment.NewLine);
                    }
                }
                break; // There's typically just one of these
            }
            return sb.ToString();
        }

        private string GetVideoControllerInfo()
        {
            var moReturn = new ManagementClass("Win32_VideoController");
            var moReturnCollection = moReturn.GetInstances();
            var sb = new StringBuilder();
            int counter = 1;
            foreach (ManagementObject mo in moReturnCollection)
            {
                sb.AppendFormat("Controller {0}", counter++);
                sb.AppendLine();
                foreach (var property in mo.Properties)
                {
                    sb.AppendFormat("{0}: {1}{2}", property.Name, property.Value, Environment.NewLine);
                }
                sb.AppendLine();
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private void OnApplicationStartup(object sender, StartupEventArgs e)
        {
            // A second instance closes at once; OnApplicationExit releases the lock only if this one holds it.
            if (!AltaInstanceManager.LockSingleInstance(0))
            {
                Shutdown();
                return;
            }

            // Both handlers log the exception and close the app through DisplayErrorAndExit. Only
            // the instance holding the lock installs them.
            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // Keys are the display names in the UI language, values the names stored in Settings.Language.
            Supportedlanguages = new Dictionary<string, string>
            {
                {Resource.SupportedLanguageEnglish, "english"},
                {Resource.SupportedLanguageFrench, "french"},
                {Resource.SupportedLanguageSpanish, "spanish"},
                {Resource.SupportedLanguageItalian, "italian"},
                {Resource.SupportedLanguagePortuguese, "portuguese"},
                {Resource.SupportedLanguageGerman, "german"},
                {Resource.SupportedLanguageChinese, "chinese"}
            };

            CheckUserSettings();
            DisablePenInput();
            // The logger must already be set here, because these lines dereference it without a
            // check.
            _logger!.LogInformation("Processor: {ProcessorInfo}", GetProcessorInfo());
            _logger.LogInformation("Memory: {MemoryInfo}", GetMemoryInfo());
            _logger.LogInformation("Video: {VideoControllerInfo}", GetVideoControllerInfo());
        }

        private void OnApplicationExit(object sender, ExitEventArgs e)
        {
            AltaInstanceManager.UnlockSingleInstance();
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // An unobserved task exception is treated as fatal: it is logged, the error message is
            // shown and the app shuts down.
            WriteExceptionToLog(e.Exception);
            GetMoreInfoFromException(sender, e.Exception);
            DisplayErrorAndExit();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WriteExceptionToLog(e.Exception);
            GetMoreInfoFromException(sender, e.Exception);
            // Marking the exception handled stops WPF's default crash, so the app shows its own
            // message and shuts down through the dispatcher instead.
            e.Handled = true;
            DisplayErrorAndExit();
        }

        private void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be any object. A value that is not an Exception is not logged,
            // but the error message and shutdown still follow.
            if (e.ExceptionObject is Exception ex)
            {
                WriteExceptionToLog(ex);
                GetMoreInfoFromException(sender, ex);
            }
            DisplayErrorAndExit();
        }

        private void WriteExceptionToLog(Exception exception)
        {
            // The null-conditional call lets this run before UseServices without throwing.
            _logger?.LogCritical(exception);
        }
    }
}
