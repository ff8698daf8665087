/*
 * Backs the install screen for a single .mpb package. The package arrives either through the
 * constructor or as a Messenger message. CheckPlugin then labels the action as Install, Upgrade,
 * Downgrade or Reinstall by comparing versions with any installed manifest. Starting the install
 * takes the application's single-instance lock and shows a progress overlay. An existing install
 * is removed with user data kept, then the package is installed, and the lock is released when it
 * finishes. The outcome is reported as a notification, and success offers to jump to the
 * installed-plugins screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.Messaging;
using ELBELIA.Plugins;
using JS.Common;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.PluginManager.ViewModels
{
    /// <summary>
    /// Runs only one install at a time per instance: _installStarted disables the start command
    /// until CleanupAfterInstall resets it.
    /// </summary>
    public class InstallPluginViewModel : MainScreenViewModelBase
    {
        #region Fields

        /// <summary>
        /// Label shown for the pending action. It is set only by CheckPlugin.
        /// </summary>
        private string _installAction;
        private bool _installStarted;
        private MelbevoPluginPackage _pluginPackage;
        private ICommand _showInstalledPlugins;
        private ICommand _startInstallationCommand;
        /// <summary>
        /// Created per install run so that Cancel on the overlay reaches the running
        /// Uninstall/Install calls. It is null outside a run.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private ProgressOverlayMessage _progressMessage;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Message-driven mode: the package is null until WhenMelbevoPluginPackageReceived runs, so
        /// CanStartInstallation stays false until then.
        /// </summary>
        public InstallPluginViewModel()
        {
            Messenger.Default.Register<MelbevoPluginPackage>(this, this.WhenMelbevoPluginPackageReceived);

            this.Buttons = new List<MainScreenButton>()
            {
                 new MainScreenButton{ Command = this.ShowInstalledPluginsCommand, Icon = ButtonIcons.Arrow }
            };
        }

        /// <summary>
        /// Direct mode, used when a file is picked on the installed-plugins screen. It does not
        /// register for messages and leaves Buttons as the base class's empty list.
        /// </summary>
        public InstallPluginViewModel(MelbevoPluginPackage package)
        {
            _pluginPackage = package;
            AllowsBack = true;
            CheckPlugin();
        }

        #endregion Constructors

        #region Properties

        public string InstallAction
        {
            get => _installAction;
            set
            {
                _installAction = value;
                RaisePropertyChanged(() => InstallAction);
            }
        }

        /// <summary>
        /// Multi-plugin bundles show a fixed resource label. Otherwise the name falls back from
        /// DisplayName to PluginName to PluginToken, and it is null if there is no manifest.
        /// </summary>
        public string PluginName
        {
            get
            {
                string pluginName = null;
                if (_pluginPackage.Type == MelbevoPluginPackage.BundleType.Multi)
                {
                    return Properties.Resources.MultiPlugin;
                }
                if (_pluginPackage.Manifest != null)
                {
                    pluginName = _pluginPackage.Manifest.DisplayName ??
                                 _pluginPackage.Manifest.PluginName ??
                                 _pluginPackage.Manifest.PluginToken;
                }
                return pluginName;
            }
        }

        public ICommand ShowInstalledPluginsCommand =>
            _showInstalledPlugins ??
            (_showInstalledPlugins = new RelayCommand(this.ShowInstalledPlugins, this.CanShowInstalledPlugins));

        public ICommand StartInstallationCommand =>
            _startInstallationCommand ?? (_startInstallationCommand =
                new RelayCommand(this.StartInstallation, this.CanStartInstallation));

        #endregion Properties

        #region Methods

        private bool CanShowInstalledPlugins()
        {
            return true;
        }

        /// <summary>
        /// False while no package is loaded or while an install is running, which blocks double
        /// starts from the UI.
        /// </summary>
        private bool CanStartInstallation()
        {
            if (_pluginPackage == null)
                return false;
            if (_installStarted)
                return false;

            return true;
        }

        private void CheckPlugin()
        {
            var installPath = PluginManifestHelper.GetInstallPath(_pluginPackage.Manifest);

            if (File.Exists(installPath))
            {
                var manifest = PluginManifest.FromFile(installPath);
                if (manifest.PluginVersion < _pluginPackage.Manifest.PluginVersion)
                {
                    InstallAction = Properties.Resources.Upgrade;
                }
                else if (manifest.PluginVersion > _pluginPackage.Manifest.PluginVersion)
                {
                    InstallAction = Properties.Resources.Downgrade;
                }
                else
                {
                    InstallAction = Properties.Resources.Reinstall;
                }
            }
            else
            {
                InstallAction = Properties.Resources.Install;
            }
        }

        /// <summary>
        /// Must run after every install attempt; otherwise the single-instance lock stays held and
        /// the start command stays disabled.
        /// </summary>
        private void CleanupAfterInstall()
        {
            _tokenSource = null;
            _installStarted = false;
            AltaInstanceManager.UnlockSingleInstance();
        }

        /// <summary>
        /// async void, so exceptions after the first await cannot reach StartInstallation. They are
        /// handled inside, and the finally block releases the lock on every path.
        /// </summary>
        private async void InstallPlugin()
        {
            _installStarted = true;

            // Hookup token source
            _tokenSource = new CancellationTokenSource();

            // Show progress
            _progressMessage = new ProgressOverlayMessage($"{Properties.Resources.Installing} {PluginName}", false)
            {
                CancelCommand = new RelayCommand(this.OnCancelInstallation)
            };

            // Hook up install progress
            _pluginPackage.InstallProgressChanged += this.OnInstallProgressChanged;

            // Stays null when an exception other than the dependency one is caught, which routes
            // that case to the generic failure message below.
            RunWorkerCompletedEventArgs result = null;
            try
            {
                // Attempt to uninstall any previous packages
                // Leaving behind user data
                if (File.Exists(PluginManifestHelper.GetInstallPath(_pluginPackage.Manifest)))
                {
                    // The installed check uses the new package's token, so only a previous install
                    // of the same plugin is removed first.
                    await _pluginPackage.UninstallAsync(_tokenSource.Token, false);
                }

                result = await _pluginPackage.InstallAsync(_tokenSource.Token);
            }
            catch (DependencyNotInstalledException dnix)
            {
                Core.Logger.Error("Dependency not installed. " + dnix.Message, dnix);
                UserNotification.SendError(dnix.Message, Properties.Resources.InstallFailureMessage);
                return;
            }
            catch (Exception ex)
            {
                Core.Logger.Error(ex.Message, ex);
            }
            finally
            {
                _progressMessage.RequestHide(OverlayResult.NoData);
                CleanupAfterInstall();
            }

            // Covers exceptions (null result), user cancellation and errors reported by the
            // installer. When the result is null, the appended error text is empty.
            if (result == null || result.Cancelled || result.Error != null)
            {
                UserNotification.SendError(Properties.Resources.InstallFailureMessage + Environment.NewLine + result?.Error?.Message, Properties.Resources.Error);
                return;
            }

            // The success action opens the installed-plugins screen and drops this install screen
            // from the back stack, so Back does not return to a finished install.
            UserNotification.SendSuccess(string.Format(Properties.Resources.InstallationSuccessfulFormatMessage, PluginName),
                Properties.Resources.InstallCompleteCaption,
                UserNotificationAction.ForAction(() =>
                {
                    var message = new MainScreenMessage("InstalledPlugins")
                    {
                        RemoveCurrentFromBackStack = true
                    };
                    message.Send();


                }, Alta.Properties.Resource.Ok));
        }

        /// <summary>
        /// Only signals the token; the running Uninstall/Install calls decide when to stop, and the
        /// outcome shows up as a cancelled result.
        /// </summary>
        private void OnCancelInstallation()
        {
            _tokenSource.Cancel();
        }

        /// <summary>
        /// Forwards the package's percentage to the overlay created in InstallPlugin.
        /// </summary>
        private void OnInstallProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _progressMessage.Progress = e.ProgressPercentage;
        }

        private void ShowInstalledPlugins()
        {
            var message = new MainScreenMessage("InstalledPlugins")
            {
                AllowBack = true
            };
            message.Send();
        }

        /// <summary>
        /// The lock check comes first so nothing is touched while another instance is running.
        /// </summary>
        private void StartInstallation()
        {
            if (!AltaInstanceManager.LockSingleInstance())
            {
                UserNotification.SendError(Properties.Resources.Install_MelbevoNeedsToCloseMessage, Properties.Resources.Error);
                return;
            }

            try
            {
                // InstallPlugin is async void and returns at its first await. The lock is
                // released by CleanupAfterInstall once the install has finished.
                InstallPlugin();
            }
            catch
            {
                // Only a synchronous throw before InstallPlugin's first await reaches here. The
                // lock is released and the exception is rethrown.
                AltaInstanceManager.UnlockSingleInstance();
                throw;
            }

        }

        /// <summary>
        /// Replaces any previous package and recomputes the action label. Only PluginName gets an
        /// explicit change notification; InstallAction notifies through its own setter.
        /// </summary>
        private void WhenMelbevoPluginPackageReceived(MelbevoPluginPackage pkg)
        {
            _pluginPackage = pkg;
            RaisePropertyChanged(() => PluginName);
            CheckPlugin();
        }

        #endregion Methods
    }
}
