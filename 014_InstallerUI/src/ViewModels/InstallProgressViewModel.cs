/*
 * Drives the progress screen of a bootstrapper engine run. The constructor hooks the engine events
 * this screen uses, then starts the installation with a planner built from the installer's
 * bootstrapper, bundle and logger. Cache events feed AcquireMessage and AcquirePercent, execute
 * events feed ProgressMessage and ProgressPercent, and progress events can only raise either
 * percentage. A busy flag is set while work runs and is given back as the answer to shutdown
 * confirmation requests. When apply succeeds, .mpb bundles in a bundles folder are installed, and
 * the screen then closes, navigates on or shows an error, depending on display mode and the
 * recorded result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.PluginManager;
using InstallerUI.Properties;
using SELVEREN.Installation;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.ViewModels
{
    public class InstallProgressViewModel : InstallViewModelBase
    {
        /// <summary>
        /// Only files in the bundles folder that match this pattern are installed after apply.
        /// </summary>
        private const string BundleSearchPattern = "*.mpb";
        /// <summary>
        /// The ellipsis formats give '{action text}...' and, with the package display name as the
        /// second argument, '{action text} {name}...'.
        /// </summary>
        private const string EllipsesFormat = "{0}...";
        private const string EllipsesFormatWithPackage = "{0} {1}...";
        private readonly MelbevoInstaller _installer;
        private string _acquireMessage;
        private double _acquirePercent;
        /// <summary>
        /// True from the start of the installation until apply completes or starting throws; this
        /// is the value sent back to shutdown confirmation requests.
        /// </summary>
        private bool _busy;
        private string _progressMessage;
        private double _progressPercent;

        public InstallProgressViewModel(MelbevoInstaller installer)
            : base("Progress")
        {
            if (installer == null)
            {
                throw new ArgumentNullException(nameof(installer));
            }

            // Shutdown confirmation requests sent through the default messenger are answered by
            // HandleNotificationMessageAction.
            Messenger.Default.Register<NotificationMessageAction<bool>>(this, HandleNotificationMessageAction);

            _installer = installer;

            // Every handler is attached before StartInstallation below, so events the engine
            // raises as soon as it starts are not missed.
            installer.Bootstrapper.ExecuteMsiMessage += WhenExecuteMsiMessage;
            installer.Bootstrapper.ExecutePackageBegin += WhenExecutionOfPackageBegins;
            installer.Bootstrapper.ExecutePackageComplete += WhenExecutionOfPackageCompletes;
            installer.Bootstrapper.ApplyBegin += WhenApplyBegins;
            installer.Bootstrapper.ApplyComplete += WhenApplyCompletes;
            installer.Bootstrapper.Error += WhenErrorOccurs;
            installer.Bootstrapper.ExecuteComplete += WhenExecuteComplete;
            installer.Bootstrapper.ExecuteProgress += WhenExecuteProgressChanges;
            installer.Bootstrapper.CacheAcquireBegin += WhenCacheAcquireBegins;
            installer.Bootstrapper.CacheAcquireComplete += WhenCacheAcquireIsComplete;
            installer.Bootstrapper.CacheBegin += WhenCacheBegins;
            installer.Bootstrapper.CachePackageBegin += WhenCachePackageBegins;
            installer.Bootstrapper.CachePackageComplete += WhenCachePackageIsComplete;
            installer.Bootstrapper.CacheAcquireProgress += WhenCacheProgressChanges;
            installer.Bootstrapper.CacheComplete += WhenCacheIsComplete;
            installer.Bootstrapper.ExecuteFilesInUse += WhenFilesAreInUse;
            installer.Bootstrapper.PlanComplete += WhenPlanningIsComplete;
            installer.Bootstrapper.ResolveSource += BootstrapperOnResolveSource;

            // An empty package id yields the plain preparing text as the first acquire message.
            SetPrepareMessage(string.Empty);

            try
            {
                // Set before starting, so a shutdown confirmation that arrives during planning
                // already sees work in progress. If starting throws, the catch resets the flag,
                // and RaiseError logs the exception and shows its message.
                _busy = true;
                var melbevoPlanner = new MelbevoPlanner(_installer.Bootstrapper, _installer.Bundle, MelbevoInstaller.Logger);
                installer.StartInstallation(melbevoPlanner, installer.Action);
            }
            catch (Exception ex)
            {
                _busy = false;
                RaiseError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handles a package or container whose source the engine cannot find. It points the
        /// payload at the path in the WixBundleOriginalSource engine variable and answers Retry, so
        /// the engine tries again from there. It also forces the launch action to Install, which
        /// makes SetPackageApplyMessage and InstallDeviceBundles take their install paths later on.
        /// </summary>
        private void BootstrapperOnResolveSource(object sender, ResolveSourceEventArgs e)
        {
            MelbevoInstaller.Logger.InfoFormatted("Resolving source for package {0} (payload {1}).", e.PackageOrContainerId, e.PayloadId);
            MelbevoInstaller.Logger.InfoFormatted("Download Source: {0}", e.DownloadSource);
            MelbevoInstaller.Logger.InfoFormatted("Current Source: {0}", e.LocalSource);
            MelbevoInstaller.Logger.InfoFormatted("Result: {0}", e.Result);
            var sourcePath = _installer.Bootstrapper.Engine.StringVariables["WixBundleOriginalSource"];
            _installer.Bootstrapper.Engine.Log(LogLevel.Verbose, "Setting local source for " + e.PackageOrContainerId + " to '" + sourcePath + "' (WixBundleOriginalSource)");
            _installer.Bootstrapper.Engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, sourcePath);
            _installer.Bootstrapper.Engine.Log(LogLevel.Verbose, "Retry to resolve source for " + e.PackageOrContainerId);
            e.Result = Result.Retry;
            _installer.Action = LaunchAction.Install;
        }

        public string AcquireMessage
        {
            get { return _acquireMessage; }
            set
            {
                _acquireMessage = value;
                RaisePropertyChanged(() => AcquireMessage);
            }
        }

        public double AcquirePercent
        {
            get { return _acquirePercent; }
            set
            {
                _acquirePercent = value;
                RaisePropertyChanged(() => AcquirePercent);
            }
        }

        public string ProgressMessage
        {
            get { return _progressMessage; }
            set
            {
                _progressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }

        public double ProgressPercent
        {
            get { return _progressPercent; }
            set
            {
                _progressPercent = value;
                RaisePropertyChanged(() => ProgressPercent);
            }
        }

        /// <summary>
        /// This screen never enables Next; it is left from WhenApplyCompletes, through GoNext or
        /// RaiseError.
        /// </summary>
        protected override bool CanGoNext()
        {
            return false;
        }

        /// <summary>
        /// Answers the 'ConfirmSutdown' notification with the busy flag, so the sender receives
        /// true while installation work is still running. Any other notification is ignored.
        /// </summary>
        private void HandleNotificationMessageAction(NotificationMessageAction<bool> message)
        {
            if (message.Notification == "ConfirmSutdown")
            {
                bool result;

                result = _busy;

                message.Execute(result);
            }
        }

        /// <summary>
        /// Runs after a successful apply, and only for the Install action. Each .mpb file in the
        /// bundles folder is opened and installed in turn. A bundle that throws
        /// DependencyNotInstalledException is queued and tried once more after all the others, so a
        /// bundle that depends on one later in the listing still gets installed. Any other failure
        /// is logged and the loop moves on, so one bad bundle does not stop the rest.
        /// </summary>
        private void InstallDeviceBundles()
        {
            if (_installer.Action != LaunchAction.Install)
            {
                _installer.LogToEngine(LogLevel.Standard, "Skipping bundle install. Launch action is not install.");
                MelbevoInstaller.Logger.Info("Skipping bundle install. Launch action is not install.");
                return;
            }

            var searchDir = Path.Combine(InstallationBootstrapper.RunningDirectory, "bundles");

            MelbevoInstaller.Logger.InfoFormatted("searching for bundles in {0}", searchDir);

            if (!Directory.Exists(searchDir))
            {
                _installer.LogToEngine(LogLevel.Standard, "Skipping bundle install. No bundles to install.");
                return;
            }

            var bundlePaths = Directory.GetFiles(searchDir, BundleSearchPattern).ToList();

            if (bundlePaths.Count > 0)
            {
                // Hands the installer logger to the plugin core before any package is opened.
                Core.Logger = MelbevoInstaller.Logger;

                var dependentBundleInstalls = new List<string>();

                foreach (var bundlePath in bundlePaths)
                {
                    try
                    {
                        var package = new MelbevoPluginPackage(bundlePath);
                        MelbevoInstaller.Logger.InfoFormatted("Created package from bundle {0}", bundlePath);
                        package.Open();
                        MelbevoInstaller.Logger.InfoFormatted("Opened package in preparation for install");
                        // With a non-empty Manifests array the file name is shown, e.g.
                        // bundles\Foo.mpb shows Foo. Otherwise the display name from Manifest is
                        // used.
                        if (package.Manifests != null && package.Manifests.Length > 0)
                        {
                            var bundleName = Path.GetFileNameWithoutExtension(bundlePath);
                            SetBundleInstallMessage(!string.IsNullOrEmpty(bundleName) ? bundleName : string.Empty);
                        }
                        else
                        {
                            SetBundleInstallMessage(package.Manifest.DisplayName);
                        }
                        try
                        {
                            package.Install(CancellationToken.None);
                            MelbevoInstaller.Logger.InfoFormatted("Installation of bundle at {0} completed successfully.", bundlePath);
                        }
                        catch (DependencyNotInstalledException)
                        {
                            // The path is kept for the second pass, which runs after every bundle
                            // without a missing dependency has been handled.
                            MelbevoInstaller.Logger.InfoFormatted("Skipping bundle until later.");
                            dependentBundleInstalls.Add(bundlePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Open, manifest and install failures all land here; such a bundle is
                        // skipped for good and is not queued for the second pass.
                        MelbevoInstaller.Logger.ErrorFormatted("Installation of bundle at {0} failed.", bundlePath);
                        MelbevoInstaller.Logger.Error(ex.Message, ex);
                    }
            }


                // Second and final pass, in the order the bundles were deferred. A bundle whose
                // dependency is still missing here ends in the catch below and is only logged.
                foreach (var bundlePath in dependentBundleInstalls)
                {
                    try
                    {
                        var package = new MelbevoPluginPackage(bundlePath);
                        package.Open(); 
                        if (package.Manifests != null && package.Manifests.Length > 0)
                        {
                            var bundleName = Path.GetFileNameWithoutExtension(bundlePath);
                            SetBundleInstallMessage(!string.IsNullOrEmpty(bundleName)
                                ? bundleName
                                : string.Empty);
                        }
                        else
                        {
                            SetBundleInstallMessage(package.Manifest.DisplayName);
                        }
                        package.Install(CancellationToken.None);
                        MelbevoInstaller.Logger.ErrorFormatted("Installation of bundle at {0} completed successfully.",
                            bundlePath);
                    }
                    catch (Exception ex)
                    {
                        MelbevoInstaller.Logger.ErrorFormatted("Installation of bundle at {0} failed.", bundlePath);
                        MelbevoInstaller.Logger.Error(ex.Message, ex);
                    }
                }

                // Replaces the last bundle text with the plain action text for the current launch
                // action.
                SetPackageApplyMessage(string.Empty);
            }
        }

        /// <summary>
        /// With a package the bundle knows, the display name is added, e.g. '{acquiring text}
        /// Core...'. With an unknown or empty id, the final assignment falls back to the plain
        /// '{acquiring text}...'.
        /// </summary>
        private void SetAcquireMessage(string packageId)
        {
            if (string.IsNullOrEmpty(packageId))
            {
                AcquireMessage = string.Format(EllipsesFormat, Resource.Acquiring);
            }

            var package = _installer.Bundle.FindPackage(packageId);
            AcquireMessage = package != null
                ? string.Format(EllipsesFormatWithPackage, Resource.Acquiring, package.DisplayName)
                : string.Format(EllipsesFormat, Resource.Acquiring);
        }

        /// <summary>
        /// Works like SetAcquireMessage but with the preparing text. Both write AcquireMessage, so
        /// cache-package events and acquire events share one line of text.
        /// </summary>
        private void SetPrepareMessage(string packageId)
        {
            if (string.IsNullOrEmpty(packageId))
            {
                AcquireMessage = string.Format(EllipsesFormat, Resource.Preparing);
            }

            var package = _installer.Bundle.FindPackage(packageId);
            AcquireMessage = package != null
                ? string.Format(EllipsesFormatWithPackage, Resource.Preparing, package.DisplayName)
                : string.Format(EllipsesFormat, Resource.Preparing);
        }

        /// <summary>
        /// A name gives '{installing text} Foo {Plugin}...'; an empty name falls back to the plural
        /// Plugins form.
        /// </summary>
        private void SetBundleInstallMessage(string bundleName)
        {
            ProgressMessage = string.IsNullOrEmpty(bundleName)
                ? $"{Resources.InstallingApplyMessage} {Resource.Plugins}..."
                : $"{Resources.InstallingApplyMessage} {bundleName} {Resource.Plugin}...";
        }

        /// <summary>
        /// Picks the verb from the launch action. For a known package the display name goes
        /// straight into the format: DisplayName 'Core' gives '{0} Core...', which Uninstall turns
        /// into '{uninstalling text} Core...'. With no id, or an id the bundle does not know, the
        /// format stays '{0}...'.
        /// </summary>
        private void SetPackageApplyMessage(string packageId)
        {
            var format = EllipsesFormat;

            if (!string.IsNullOrEmpty(packageId))
            {
                var package = _installer.Bundle.FindPackage(packageId);
                format = package != null ? "{0} " + package.DisplayName + "..." : EllipsesFormat;
            }

            switch (_installer.Action)
            {
                case LaunchAction.Uninstall:
                    ProgressMessage = string.Format(format, Resources.UninstallingApplyMessage);
                    break;
                case LaunchAction.Install:
                    // Install counts as an upgrade when the bundle is already installed or the
                    // related-bundle operation is a major upgrade.
                    if (_installer.Bundle.Installed || _installer.Bundle.Operation == RelatedOperation.MajorUpgrade)
                    {
                        ProgressMessage = string.Format(format, Resources.UpgradingApplyMessage);
                    }
                    else
                    {
                        ProgressMessage = string.Format(format, Resources.InstallingApplyMessage);
                    }
                    break;
                case LaunchAction.Modify:
                    ProgressMessage = string.Format(format, Resources.ModifyingApplyMessage);
                    break;
                case LaunchAction.Repair:
                    ProgressMessage = string.Format(format, Resources.ReparingApplyMessage);
                    break;
                default:
                    ProgressMessage = string.Format(format, Resources.DefaultApplyMessage);
                    break;
            }
        }

        private void WhenApplyBegins(object sender, ApplyBeginEventArgs e)
        {
            MelbevoInstaller.Logger.Info("Beginning apply of packages.");
            _busy = true;
        }

        /// <summary>
        /// Ends the run. A non-negative Status means apply succeeded, and only then are plugin
        /// bundles installed, while the busy flag is still true. After that the flag is cleared, so
        /// later shutdown confirmations are answered with false.
        /// </summary>
        private void WhenApplyCompletes(object sender, ApplyCompleteEventArgs e)
        {
            MelbevoInstaller.Logger.Info("Apply complete.");
            MelbevoInstaller.Logger.InfoFormatted("Status: {0}", e.Status);
            MelbevoInstaller.Logger.InfoFormatted("Result: {0}", e.Result);
            MelbevoInstaller.Logger.InfoFormatted("Restart Requested: {0}", e.Restart);
            if (e.Status >= 0)
            {
                InstallDeviceBundles();
            }

            _busy = false;

            // Without full UI, passive mode only writes a log line, and every other display mode
            // shuts down the UI dispatcher right away.
            if (_installer.Bootstrapper.Command.Display != Display.Full)
            {
                if (_installer.Bootstrapper.Command.Display == Display.Passive)
                {
                    _installer.LogToEngine(LogLevel.Verbose, "Automatically closing the window for non-interactive install");
                }
                else
                {
                    InstallationBootstrapper.Dispatcher.InvokeShutdown();
                }
            }
            else
            {
                ProgressPercent = 100D;

                // A result that WhenErrorOccurs already set to UserExit or Failure is kept, since
                // its error has already been shown. Otherwise the status decides: Success leads to
                // the next section, Failure to the generic error.
                if (_installer.InstallResult != ActionResult.UserExit && _installer.InstallResult != ActionResult.Failure)
                {
                    _installer.InstallResult = e.Status >= 0 ? ActionResult.Success : ActionResult.Failure;

                    if (_installer.InstallResult == ActionResult.Failure)
                    {
                        RaiseError(Resources.UnknownErrorExitMessage, null);
                    }
                    else
                    {
                        GoNext();
                    }
                }
            }
        }

        private void WhenCacheAcquireBegins(object sender, CacheAcquireBeginEventArgs e)
        {
            SetAcquireMessage(e.PackageOrContainerId);
            MelbevoInstaller.Logger.Info("Cache acquire beginning.");
            MelbevoInstaller.Logger.InfoFormatted("Package Container ID: {0}.", e.PackageOrContainerId);
            MelbevoInstaller.Logger.InfoFormatted("Operation: {0}.", e.Operation);
            MelbevoInstaller.Logger.InfoFormatted("Payload ID: {0}.", e.PayloadId);
            MelbevoInstaller.Logger.InfoFormatted("Source: {0}.", e.Source);
            MelbevoInstaller.Logger.InfoFormatted("Results: {0}.", e.Result);
        }

        private void WhenCacheAcquireIsComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            SetAcquireMessage(string.Empty);
            MelbevoInstaller.Logger.Info("Cache acquire complete.");
            MelbevoInstaller.Logger.InfoFormatted("Package Container ID: {0}.", e.PackageOrContainerId);
            MelbevoInstaller.Logger.InfoFormatted("Payload ID: {0}.", e.PayloadId);
            MelbevoInstaller.Logger.InfoFormatted("Status: {0}.", e.Status);
            MelbevoInstaller.Logger.InfoFormatted("Results: {0}.", e.Result);
        }

        private void WhenCacheBegins(object sender, CacheBeginEventArgs e)
        {
            MelbevoInstaller.Logger.Info("Cache beginning.");
        }

        /// <summary>
        /// Fills the acquire bar even if the last progress event reported less.
        /// </summary>
        private void WhenCacheIsComplete(object sender, CacheCompleteEventArgs e)
        {
            MelbevoInstaller.Logger.Info("Cache complete.");
            AcquirePercent = 100D;
        }

        private void WhenCachePackageBegins(object sender, CachePackageBeginEventArgs e)
        {
            SetPrepareMessage(e.PackageId);
            MelbevoInstaller.Logger.InfoFormatted("Caching Package: {0}.", e.PackageId);
            MelbevoInstaller.Logger.InfoFormatted("Number Of Payloads To Cache: {0}.", e.CachePayloads);
            MelbevoInstaller.Logger.InfoFormatted("Package Cache Size: {0}.", e.PackageCacheSize);
            MelbevoInstaller.Logger.InfoFormatted("Result: {0}.", e.Result);
        }

        private void WhenCachePackageIsComplete(object sender, CachePackageCompleteEventArgs e)
        {
            SetPrepareMessage(string.Empty);
            MelbevoInstaller.Logger.InfoFormatted("Finished Caching Package: {0}.", e.PackageId);
            MelbevoInstaller.Logger.InfoFormatted("Status: {0}.", e.Status);
            MelbevoInstaller.Logger.InfoFormatted("Result: {0}.", e.Result);
        }

        /// <summary>
        /// Only raises the bar: a report of 40 after 55 is ignored, while a second 55 is assigned
        /// and notified again.
        /// </summary>
        private void WhenCacheProgressChanges(object sender, CacheAcquireProgressEventArgs e)
        {
            if (e.OverallPercentage >= AcquirePercent)
            {
                AcquirePercent = e.OverallPercentage;
            }
        }

        /// <summary>
        /// Logs every detail of an engine error and shows a message chosen by error type, using the
        /// generic text for types not listed. It then records the install result, and a result
        /// recorded here is kept by WhenApplyCompletes instead of being derived from the apply
        /// status.
        /// </summary>
        private void WhenErrorOccurs(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            MelbevoInstaller.Logger.Error("An error occurred.");
            MelbevoInstaller.Logger.ErrorFormatted("Error Message: {0}", e.ErrorMessage);
            MelbevoInstaller.Logger.ErrorFormatted("Error Type: {0}.", e.ErrorType);
            MelbevoInstaller.Logger.ErrorFormatted("Error Code: {0}.", e.ErrorCode);
            MelbevoInstaller.Logger.ErrorFormatted("Package With Error: {0}.", e.PackageId);

            if (e.Data.Count > 0)
            {
                MelbevoInstaller.Logger.Info("Data from e:");

                foreach (var datum in e.Data)
                {
                    MelbevoInstaller.Logger.Info(datum.ToString());
                }
            }

            MelbevoInstaller.Logger.ErrorFormatted("UIHint: {0}.", e.UIHint);
            MelbevoInstaller.Logger.ErrorFormatted("Result: {0}.", e.Result);

            var errorMessage = Resources.UnknownErrorExitMessage;

            switch (e.ErrorType)
            {
                case ErrorType.Elevation:
                    errorMessage = Resources.ElevationErrorExitMessage;
                    break;
                case ErrorType.Msi:
                    // The Msi and Exe message formats receive a line break as the first argument
                    // and the engine's message as the second.
                    errorMessage = string.Format(Resources.WindowsInstallerErrorExitMessageFormat, Environment.NewLine, e.ErrorMessage);
                    break;
                case ErrorType.Exe:
                    errorMessage = string.Format(Resources.ExePackageErrorExitMessageFormat, Environment.NewLine, e.ErrorMessage);
                    break;
                case ErrorType.HttpServerAuthentication:
                    errorMessage = Resources.HttpServerAuthenticationErrorExitMessage;
                    break;
                case ErrorType.HttpProxyAuthentication:
                    errorMessage = Resources.HttpProxyAuthenticationErrorExitMessage;
                    break;
            }

            RaiseError(errorMessage, null);

            // The error code is compared with the numeric value of ActionResult.UserExit; any
            // other code is recorded as Failure.
            _installer.InstallResult = e.ErrorCode == (int)ActionResult.UserExit ? ActionResult.UserExit : ActionResult.Failure;
        }

        private void WhenExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            MelbevoInstaller.Logger.Info("Execution complete.");
            // Fills the execute bar when execution ends, whatever percentage was last reported.
            ProgressPercent = 100D;
        }

        private void WhenExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            MelbevoInstaller.Logger.Info("Executing MSI.");
            MelbevoInstaller.Logger.InfoFormatted("Message: {0}", e.Message);
            MelbevoInstaller.Logger.InfoFormatted("Message Type: {0}", e.MessageType);
            MelbevoInstaller.Logger.Info("Data");

            foreach (var datum in e.Data)
            {
                MelbevoInstaller.Logger.Info(datum.ToString());
            }

            MelbevoInstaller.Logger.InfoFormatted("Display Parameters: {0}", e.DisplayParameters);
            MelbevoInstaller.Logger.InfoFormatted("Package Id: {0}", e.PackageId);
            MelbevoInstaller.Logger.InfoFormatted("Result: {0}", e.Result);
        }

        /// <summary>
        /// Follows the same upward-only rule as WhenCacheProgressChanges, for the execute bar.
        /// </summary>
        private void WhenExecuteProgressChanges(object sender, ExecuteProgressEventArgs e)
        {
            if (e.OverallPercentage >= ProgressPercent)
            {
                ProgressPercent = e.OverallPercentage;
            }
        }

        private void WhenExecutionOfPackageBegins(object sender, ExecutePackageBeginEventArgs e)
        {
            // Names the package now executing; the completion handler below returns to the plain
            // action text.
            SetPackageApplyMessage(e.PackageId);
        }

        private void WhenExecutionOfPackageCompletes(object sender, ExecutePackageCompleteEventArgs e)
        {
            SetPackageApplyMessage(string.Empty);
        }

        private void WhenFilesAreInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            // Answers Ignore, so the engine carries on without a prompt about the files in use.
            e.Result = Result.Ignore;
        }

        private void WhenPlanningIsComplete(object sender, PlanCompleteEventArgs e)
        {
            // Sets the first apply text as soon as planning finishes, before any package executes.
            SetPackageApplyMessage(string.Empty);
        }
    }
}
