/*
 * Base bootstrapper application that drives a whole bundle session from Run. It loads the
 * application data XML next to the assembly into a Bundle, lets the subclass initialize, runs
 * detection and preselects optional features. It then either shows the subclass's WPF application
 * or runs an unattended installer. Subclasses supply the log folder, application, detector and
 * unattended installer. At the end of Run, and on an unhandled exception in the UI path, the
 * engine's logs are copied into LogFolder before Engine.Quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Application=System.Windows.Application;

namespace SELVEREN.Installation
{
    public abstract class InstallationBootstrapper : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication
    {
        /// <summary>
        /// Read from the directory holding the executing assembly, not from the current directory.
        /// </summary>
        private const string ApplicationDataFileName = "BootstrapperApplicationData.xml";

        protected abstract string LogFolder { get; }

        protected abstract Application GetApplication();

        protected abstract Detector GetDetector();

        protected abstract UnattendedInstaller GetUnattendedInstaller();

        protected abstract void Initialize();

        /// <summary>
        /// Set in Run to the dispatcher of the thread that runs it, so other code can reach that
        /// thread.
        /// </summary>
        public static Dispatcher Dispatcher { get; private set; }

        public static string RunningDirectory { get; private set; }

        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication Bootstrapper { get; private set; }

        public Bundle Bundle { get; private set; }

        /// <summary>
        /// Run sets this to NotExecuted at the start and passes it to Engine.Quit as the exit code.
        /// In the UI path only code outside Run can change it before then.
        /// </summary>
        public Microsoft.Deployment.WindowsInstaller.ActionResult InstallResult { get; set; }

        public void LogToEngine(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel level, string message)
        {
            this.Bootstrapper.Engine.Log(level, message);
        }

        public void StartInstallation(Planner planner, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {
            // EnsureHandle creates the main window's handle if it does not exist yet, so the
            // engine gets an owner window. This requires Application.Current.MainWindow to be set.
            this.Bootstrapper.PlanAndApply(planner, action, new WindowInteropHelper(Application.Current.MainWindow).EnsureHandle());
        }

        public void StartInstallation(Planner planner)
        {
            // Same steps, using the action given on the command line.
            this.Bootstrapper.PlanAndApply(planner, this.Bootstrapper.Command.Action, new WindowInteropHelper(Application.Current.MainWindow).EnsureHandle());
        }

        protected override void Run()
        {
            this.InstallResult = Microsoft.Deployment.WindowsInstaller.ActionResult.NotExecuted;

            // Bootstrapper is this instance, and CopyLogs and the installation calls go through
            // it.
            this.Bootstrapper = this;
            RunningDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // GetDirectoryName gives null or empty for an empty or root location. Run then logs
            // and quits with Failure before anything else is set up.
            if (string.IsNullOrEmpty(RunningDirectory))
            {
                this.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "The application data file could not be found.");
                this.Engine.Quit((int)Microsoft.Deployment.WindowsInstaller.ActionResult.Failure);
                return;
            }

            Dispatcher = Dispatcher.CurrentDispatcher;

            this.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Parsing bootstrapper application data.");
            // ReSharper disable PossibleNullReferenceException
            using (var appDataReader = File.OpenText(Path.Combine(RunningDirectory, ApplicationDataFileName)))
            {
                var applicationData = appDataReader.ReadToEnd();
                // Only the version lookup and Bundle parsing are inside the try. A failure there
                // is logged with its message and ends the session with Failure.
                try
                {
                    Version bundleVersion;
                    if (!this.Bootstrapper.Engine.TryGetVersionVariable("WixBundleVersion", out bundleVersion))
                    {
                        // Without a WixBundleVersion variable the bundle gets Version 0.0.
                        bundleVersion = new Version();
                    }
                    this.Bundle = new Bundle(applicationData, bundleVersion);
                }
                catch (Exception ex)
                {
                    this.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, ex.Message);
                    this.Engine.Quit((int)Microsoft.Deployment.WindowsInstaller.ActionResult.Failure);
                    return;
                }
            }
            // ReSharper restore PossibleNullReferenceException

            this.Initialize();

            this.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Starting the detector.");
            // Blocks until detection completes, so feature states and Installed are filled in
            // before the checks below.
            this.GetDetector().Detect();

            // Requests Local only for an absent feature under Install, or a present feature under
            // Modify. Example: an absent feature during Install is requested, while a present
            // feature during Install is skipped, as is an absent feature during Modify.
            foreach (var feature in this.Bundle.OptionalFeatures)
            {
                if (feature.CurrentState != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState.Local &&
                    this.Command.Action != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Install)
                {
                    continue;
                }
                if (feature.CurrentState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState.Local
                    && this.Command.Action != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Modify)
                {
                    continue;
                }

                feature.RequestedInstallState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState.Local;
            }

            // Full and Passive show the WPF application, and any other display mode runs the
            // unattended installer.
            if (this.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full ||
                this.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive)
            {
                this.Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Launching the user interface.");

                var application = this.GetApplication();
                // Both hooks are added before the application runs, so exceptions on the UI thread
                // or any other thread still copy logs and quit with Failure.
                application.DispatcherUnhandledException += this.WhenDispatcherUnhandledExceptionOccurs;
                AppDomain.CurrentDomain.UnhandledException += this.WhenUnhandledExceptionOccurs;
                // Blocks until the application shuts down.
                application.Run();
            }
            else
            {
                var installer = this.GetUnattendedInstaller();
                // This is the only path where Run itself sets InstallResult.
                this.InstallResult = installer.PlanAndApply(this.Command.Action);
            }

            this.CopyLogs();
            this.Engine.Quit((int)this.InstallResult);
        }

        private void CopyLogs()
        {
            // Any failure, such as an unreadable log or folder, silently stops copying the
            // remaining logs.
            try
            {
                if (!Directory.Exists(LogFolder))
                {
                    Directory.CreateDirectory(LogFolder);
                }

                // Example: a package Core adds WixBundleLog_Core and WixBundleRollbackLog_Core.
                // Names the engine does not define are skipped below.
                var logVariables = new List<string> { "WixBundleLog" };

                foreach (var package in this.Bundle.AllPackages)
                {
                    logVariables.Add("WixBundleLog_" + package.Id);
                    logVariables.Add("WixBundleRollbackLog_" + package.Id);
                }

                foreach (var variable in logVariables)
                {
                    if (this.Bootstrapper.Engine.StringVariables.Contains(variable))
                    {
                        var logPath = this.Bootstrapper.Engine.StringVariables[variable];

                        if (File.Exists(logPath))
                        {
                            var logFile = new FileInfo(logPath);
                            // Copies under the original file name, overwriting an earlier copy in
                            // LogFolder.
                            logFile.CopyTo(Path.Combine(LogFolder, logFile.Name), true);
                        }
                    }
                }
            }
            catch
            {
                // best effort logging
            }
        }

        protected virtual void WhenDispatcherUnhandledExceptionOccurs(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            this.CopyLogs();
            this.Bootstrapper.Engine.Quit((int)Microsoft.Deployment.WindowsInstaller.ActionResult.Failure);
        }

        protected virtual void WhenUnhandledExceptionOccurs(object sender, UnhandledExceptionEventArgs e)
        {
            this.CopyLogs();
            this.Bootstrapper.Engine.Quit((int)Microsoft.Deployment.WindowsInstaller.ActionResult.Failure);
        }
    }
}
