/*
 * Backs the installed-plugins screen. It lists one InstalledPluginViewModel per manifest returned
 * by an IManifestHelper and offers a Plus button to pick an .mpb file. A chosen file is opened off
 * the UI thread and handed to a new install screen through a MainScreenMessage. Each listed
 * plugin's RefreshRequested triggers a full reload with the same helper.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

using ELBELIA.Alta.Views;
using ELBELIA.PluginManager.Messaging;
using ELBELIA.Plugins;

using Mvvm.Overlay;

namespace ELBELIA.PluginManager.ViewModels
{
    public class InstalledPluginsViewModel : MainScreenViewModelBase
    {
        #region Fields

        private ICommand _browseInstallCommand;
        private IList<InstalledPluginViewModel> _installedPlugins;

        #endregion Fields

        #region Constructors

        public InstalledPluginsViewModel()
        {
            this.Buttons = new List<MainScreenButton>()
            {
                 new MainScreenButton{ Command = this.BrowseInstallCommand, Icon = ButtonIcons.Plus }
            };
        }

        #endregion Constructors

        #region Properties

        public ICommand BrowseInstallCommand =>
                    _browseInstallCommand ?? (_browseInstallCommand = new RelayCommand(this.BrowseInstallFile));

        public IList<InstalledPluginViewModel> InstalledPlugins
        {
            get => _installedPlugins;
            set
            {
                _installedPlugins = value;
                RaisePropertyChanged(() => InstalledPlugins);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// async void: the overlay is shown before the load and hidden after InstalledPlugins is
        /// replaced. The list is swapped as a whole, not updated in place.
        /// </summary>
        public async void Refresh(IManifestHelper helper)
        {
            var msg = ProgressOverlayMessage.Show();

            InstalledPlugins = await this.FindInstalledPluginsAsync(helper);
            msg.RequestHide();
        }

        private void BrowseInstallFile()
        {
            var dlgMessage = new OpenFileDialogMsg()
            {
                Filter = $"{Properties.Resources.PluginFiles}|*.mpb"
            };

            dlgMessage.Result += OnOpenFileDialogResult;
            dlgMessage.Send();
        }

        /// <summary>
        /// Proceeds only when the dialog result is true and the file exists; cancel (false) or no
        /// result (null) does nothing.
        /// </summary>
        private async void OnOpenFileDialogResult(object sender, OpenFileDialogResult e)
        {
            if (e.Result.HasValue && e.Result.Value && File.Exists(e.FileName))
            {
                var msg = ProgressOverlayMessage.Show();

                // The package is opened off the UI thread, because opening may read the whole
                // archive. If this throws, the overlay is hidden and nothing is installed.
                MelbevoPluginPackage pkg;
                try
                {
                    pkg = await Task.Run(() =>
                    {
                        var package = new MelbevoPluginPackage(e.FileName);
                        package.Open();
                        return package;
                    });
                }
                catch (Exception ex)
                {
                    Core.Logger.Error(ex.Message, ex);
                    return;
                }
                finally
                {
                    msg.RequestHide();
                }

                // The install view model's constructor runs CheckPlugin on the opened package
                // before the screen is shown.
                var mssg = new MainScreenMessage("InstallPlugin", new InstallPluginViewModel(pkg));
                mssg.Send();
            }
        }

        /// <summary>
        /// Runs the build on the thread pool because each item's constructor searches for and
        /// copies an image file.
        /// </summary>
        private Task<IList<InstalledPluginViewModel>> FindInstalledPluginsAsync(IManifestHelper helper)
        {
            return Task.Run(() => this.FindInstalledPlugins(helper));
        }

        /// <summary>
        /// Each handler captures the same helper, so an uninstall in any item reloads the whole
        /// list from disk.
        /// </summary>
        public IList<InstalledPluginViewModel> FindInstalledPlugins(IManifestHelper helper)
        {
            var manifests = helper.GetInstalledManifests();

            List<InstalledPluginViewModel> plugins = new List<InstalledPluginViewModel>();

            foreach (var manifest in manifests)
            {
                var plugin = new InstalledPluginViewModel(manifest);
                plugin.RefreshRequested += (sender, args) => this.Refresh(helper);
                plugins.Add(plugin);
            }

            return plugins;
        }

        #endregion Methods
    }
}
