/*
 * Represents one installed plugin in the list. It is built from its manifest and exposes the
 * commands Repair, Uninstall, enable/disable toggle and About, plus a display image and version.
 * The constructor searches for a logo image and copies it to the temp folder for display. Repair
 * reopens the stored package and reinstalls it with user data kept. Uninstall asks for
 * confirmation under the single-instance lock, runs PluginManifestHelper.Uninstall off the UI
 * thread, then raises RefreshRequested so the owning list reloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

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
    /// Holds the manifest for its whole lifetime; Enabled reads and writes its Disabled flag
    /// directly.
    /// </summary>
    public class InstalledPluginViewModel : MainScreenViewModelBase
    {
        #region Fields

        private readonly PluginManifest _manifest;
        private ICommand _aboutPluginCommand;
        private string _imageSource;
        private IList<PluginCommandViewModel> _pluginCommands;
        private ICommand _uninstallCommand;
        private ICommand _repairCommand;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Command order is built by inserting at index 0. It ends as Repair (only when a stored
        /// package exists), Uninstall, toggle, About.
        /// </summary>
        public InstalledPluginViewModel(PluginManifest manifest)
        {
            this._manifest = manifest;
            this.FindImage(manifest);

            // The toggle command's property changes are relayed as an Enabled change, so the view
            // updates when the toggle flips the manifest.
            var toggleEnabledCommand = new TogglePluginEnabledCommand(this.Manifest);
            toggleEnabledCommand.PropertyChanged += this.OnPropertyChanged;

            this.PluginCommands = new List<PluginCommandViewModel>()
            {
                toggleEnabledCommand,
                new PluginCommandViewModel(PluginCommand.AboutPlugin)
                {
                    Command = this.AboutPluginCommand,
                    CommandName = Properties.Resources.About,
                    Icon = ButtonIcons.Info
                }
            };

            this.PluginCommands.Insert(0, new PluginCommandViewModel(PluginCommand.Uninstall)
            {
                Command = this.UninstallCommand,
                CommandName = Properties.Resources.Uninstall,
                Icon = ButtonIcons.Trash
            });

            // Used to validate of a repair can be completed - can only find an uninstalled package if the tokens match
            if (File.Exists(MelbevoPluginPackage.GetInstalledPackagePath(this.Manifest)))
            {
                this.PluginCommands.Insert(0, new PluginCommandViewModel(PluginCommand.Repair)
                {
                    Command = this.RepairCommand,
                    CommandName = Properties.Resources.Repair,
                    Icon = ButtonIcons.CircularArrows
                });
            }

            // Assigns the current value back, which leaves Disabled unchanged and raises the
            // Enabled notification.
            this.Enabled = !this.Manifest.Disabled;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised from StartUninstall's finally block, whether or not the uninstall succeeded.
        /// InstalledPluginsViewModel reloads the whole list in response.
        /// </summary>
        public event EventHandler RefreshRequested;

        #endregion Events

        #region Properties

        protected ICommand AboutPluginCommand =>
            _aboutPluginCommand ?? (_aboutPluginCommand = new RelayCommand(this.ShowAboutScreen));

        public ICommand UninstallCommand =>
            _uninstallCommand ??
                (_uninstallCommand = new RelayCommand(this.UninstallPlugin, this.CanUninstallPlugin));

        public PluginManifest Manifest => _manifest;

        /// <summary>
        /// Same fallback chain as the install screen: DisplayName, then PluginName, then
        /// PluginToken.
        /// </summary>
        public string DisplayName =>
            _manifest.DisplayName ?? _manifest.PluginName ?? _manifest.PluginToken;

        public string ImageSource
        {
            get => _imageSource;
            set
            {
                _imageSource = value;
                RaisePropertyChanged(() => ImageSource);
            }
        }

        /// <summary>
        /// Null when there is no manifest or version. Otherwise the assembly-style version is
        /// converted through JsVersion to its semantic-version string.
        /// </summary>
        public string VersionString
        {
            get
            {
                if (this.Manifest != null && this.Manifest.PluginVersion != null)
                {
                    var version = JsVersion.FromAssemblyVersion(this.Manifest.PluginVersion);
                    return version.SemanticVersion;
                }
                return null;
            }
        }

        public bool Enabled
        {
            get => !Manifest.Disabled;
            set
            {
                Manifest.Disabled = !value;
                RaisePropertyChanged(() => Enabled);
            }
        }

        public IList<PluginCommandViewModel> PluginCommands
        {
            get => _pluginCommands;
            set
            {
                _pluginCommands = value;
                RaisePropertyChanged(() => PluginCommands);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Search order: listed data files, then the top level of the install folder, then its
        /// Resources subfolder. Any stops at the first candidate GetImage accepts, and a miss is
        /// only logged.
        /// </summary>
        private void FindImage(PluginManifest manifest)
        {
            bool foundImage = false;

            // Check for image as listed in data files
            if (_manifest.PluginDataFiles != null)
            {
                foundImage = _manifest.PluginDataFiles.Any(file => GetImage(file, true));
            }

            if (!foundImage)
            {
                // Check for image in plugin directory
                var plugDir = Path.GetFullPath(Path.Combine(Locations.MelbevoPluginDirectory, _manifest.RelativeInstallPath ?? string.Empty));

                if (Directory.Exists(plugDir))
                {
                    // These are absolute paths from GetFiles. Path.Combine inside GetImage returns
                    // a rooted later argument unchanged, so they resolve to themselves.
                    foundImage = Directory.GetFiles(plugDir).Any(file => GetImage(file));

                    if (!foundImage)
                    {
                        // Look if a resources directory exists
                        var resDir = Path.Combine(plugDir, "Resources");
                        if (Directory.Exists(resDir))
                        {
                            foundImage = Directory.GetFiles(resDir).Any(file => GetImage(file));
                        }
                    }
                }
            }

            if (!foundImage)
            {
                Core.Logger.WarnFormatted("Failed to find image for plugin {0}", manifest.PluginName);
            }
        }

        /// <summary>
        /// Accepts .jpg, .jpeg, .png, .gif and .bmp in any letter case. A relative "logo.PNG" is
        /// tried as "&lt;plugin folder&gt;\logo.PNG", then as "&lt;plugin
        /// folder&gt;\Resources\logo.PNG". A found file is copied over any same-named file in the
        /// temp folder, and ImageSource points at the copy. Every candidate with an image extension
        /// overwrites ImageSource, with null when no file was found.
        /// </summary>
        private bool GetImage(string file, bool isRelative = true)
        {
            string ext = Path.GetExtension(file);
            if (!string.IsNullOrEmpty(ext))
            {
                ext = ext.ToLower();
                if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".bmp")
                {
                    string fullFileName;

                    if (isRelative)
                    {
                        fullFileName = Path.GetFullPath(Path.Combine(Locations.MelbevoPluginDirectory, this._manifest.RelativeInstallPath ?? string.Empty, file));
                    }
                    else
                    {
                        fullFileName = file;
                    }

                    if (!File.Exists(fullFileName))
                    {
                        fullFileName = Path.GetFullPath(Path.Combine(Locations.MelbevoPluginDirectory, this._manifest.RelativeInstallPath ?? string.Empty, "Resources", file));
                    }

                    // To solve the issue of having the image loaded by the XAML
                    // we copy the logo image to a temp directory
                    string tempImagePath = Path.GetTempPath();
                    string tempImageFileName = Path.GetFileName(fullFileName) ?? Guid.NewGuid().ToString().Substring(0, 4);
                    var destinationImage = Path.Combine(tempImagePath, tempImageFileName);

                    try
                    {
                        if (File.Exists(fullFileName))
                        {
                            File.Copy(fullFileName, destinationImage, true);
                        }
                        else
                        {
                            destinationImage = null;
                        }
                    }
                    catch (IOException iox)
                    {
                        Core.Logger.Debug(iox.Message, iox);
                    }

                    // Returns true only when a path was assigned, which is what ends the Any
                    // search in FindImage.
                    this.ImageSource = destinationImage;

                    if (!string.IsNullOrEmpty(this.ImageSource))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public ICommand RepairCommand =>
            _repairCommand ??
            (_repairCommand = new RelayCommand(this.RepairPlugin, this.CanRepairPlugin));

        /// <summary>
        /// Exceptions are only logged; the user sees the overlay close but gets no error
        /// notification.
        /// </summary>
        private async void RepairPlugin()
        {
            var msg = ProgressOverlayMessage.Show();
            try
            {
                await ReinstallPlugin();
            }
            catch (Exception ex)
            {
                Core.Logger.Error(ex.Message, ex);
            }
            finally
            {
                msg.RequestHide();
            }
        }

        /// <summary>
        /// Runs on the thread pool. Uninstall(false) keeps user data, and the install runs without
        /// cancellation, so a repair cannot be stopped midway.
        /// </summary>
        private Task ReinstallPlugin()
        {
            return Task.Run(() =>
            {
                var pkg = new MelbevoPluginPackage(MelbevoPluginPackage.GetInstalledPackagePath(Manifest));
                pkg.Open();

                // Uninstall without removing user data
                pkg.Uninstall(false);

                pkg.Install(CancellationToken.None);
            });
        }

        /// <summary>
        /// Also gates the command at run time, so Repair becomes unavailable if the stored package
        /// is removed after the list is built.
        /// </summary>
        private bool CanRepairPlugin()
        {
            if (File.Exists(MelbevoPluginPackage.GetInstalledPackagePath(Manifest)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes this view model as the screen payload, so the About screen shows this plugin's
        /// data.
        /// </summary>
        private void ShowAboutScreen()
        {
            var msg =
                new MainScreenMessage("AboutPlugin", this)
                {
                    AllowBack = true,
                    AddToBackStack = true
                };

            msg.Send();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => Enabled);
        }

        private bool CanUninstallPlugin()
        {
            return true;
        }

        private void UninstallPlugin()
        {
            // The single-instance lock must be held before files are deleted. It is released in
            // the finally block of StartUninstall, or when the prompt is declined.
            if (!AltaInstanceManager.LockSingleInstance())
            {
                UserNotification.SendError(Properties.Resources.Install_MelbevoNeedsToCloseMessage, Properties.Resources.Error);
                return;
            }

            // Yes hands off to StartUninstall, which releases the lock when done. No releases it
            // immediately, so every prompt outcome frees the lock.
            UserNotification.SendWarning(
                    string.Format(Properties.Resources.UninstallConfirmationFormatMessage, Manifest.PluginName),
                    Properties.Resources.AreYouSure,
                    UserNotificationAction.ForAction(this.StartUninstall, Alta.Properties.Resource.Yes),
                    UserNotificationAction.ForAction(() => AltaInstanceManager.UnlockSingleInstance(), Alta.Properties.Resource.No));
        }

        /// <summary>
        /// async void started from the prompt action. Failures are logged and shown as a
        /// notification, and the finally block always hides the overlay, requests a refresh and
        /// releases the lock.
        /// </summary>
        private async void StartUninstall()
        {
            var msg = ProgressOverlayMessage.Show();
            try
            {
                ImageSource = null;
                await Task.Run(() => PluginManifestHelper.Uninstall(Manifest));
            }
            catch (Exception ex)
            {
                Core.Logger.Error(ex.Message, ex);

                UserNotification.SendError(
                    string.Format(Properties.Resources.UninstallProblemFormatMessage, Manifest.PluginName),
                    Properties.Resources.Error);
            }
            finally
            {
                msg.RequestHide();
                RefreshRequested?.Invoke(this, EventArgs.Empty);
                AltaInstanceManager.UnlockSingleInstance();
            }
        }
        #endregion Methods
    }
}
