/*
 * Supplies the settings panel for an H2 grain gage. It builds the setup panel items on first use,
 * forwards settings-change subscriptions to the device, and offers two toolbar buttons. The Load
 * button copies a chosen settings file over the device's active file, or over its temp file when
 * the device is disabled, then reloads the device on a background task. The Save As button copies
 * whichever file is currently active to a path the user picks. Cleanup releases the cached items,
 * and the next read of PanelItems rebuilds them. Both file actions refuse the device's own
 * SettingsFilepath as the chosen path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins;
using JS.Common.Logging;
using Microsoft.Win32;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.Plugin.H2
{
    public class H2SettingsProvider : IOrderedSettingPanelProvider
    {
        private readonly H2GatewayCalibrationProvider _calibrationProvider;
        /// <summary>
        /// Wrapped in Lazy so the settings service is looked up only when CreatePanelItems first
        /// reads Value, not during construction.
        /// </summary>
        private readonly Lazy<IApplicationSettingsProvider> _applicationSettingsProvider;

		// Our list of concrete implmentations
        private IList<ISettingPanelItem> _items;
        /// <summary>
        /// Both commands are created on first access and then reused, so every Buttons list binds
        /// the same command instances.
        /// </summary>
        private ICommand _loadSettingsCommand;
        private ICommand _showSaveAsCommand;
		
		public H2SettingsProvider(H2GrainGage device, PluginConfiguration configuration)
        {
            H2 = device;
            _calibrationProvider = new H2GatewayCalibrationProvider(device, configuration);
            _applicationSettingsProvider = new Lazy<IApplicationSettingsProvider>( () => configuration.ApplicationServiceProvider.GetService<IApplicationSettingsProvider>());
            ViewFactory = configuration.ApplicationServiceProvider.GetService<IViewFactory>();
            Logger = configuration.ApplicationServiceProvider.GetLogger("H2Plugin");
        }

        public H2GrainGage H2 { get; }
        protected IViewFactory ViewFactory { get; }
        protected ILogger Logger { get; }

        public string DisplayName => H2.DisplayName;
		public string ImagePath => H2.ImagePath;
        public ISettingsProvider SettingsProvider => H2;
        public DeviceProperties.IInfoProvider InfoProvider => H2;

        /// <summary>
        /// Built on first read and cached; once Cleanup sets the cache to null, the next read
        /// creates a fresh set of items.
        /// </summary>
        public virtual IList<ISettingPanelItem> PanelItems => _items ?? ( _items = CreatePanelItems());

        /// <summary>
        /// The list order is the order the panel items are created and handed to the panel.
        /// </summary>
        protected virtual List<ISettingPanelItem> CreatePanelItems()
        {
			return new List<ISettingPanelItem>
			{
				new CalibrationSetupGroup(_calibrationProvider, H2, H2.DescriptionProvider, ViewFactory, Logger, _applicationSettingsProvider.Value),
				new FirmwareListItem(H2, H2, ViewFactory, Logger),
				new MoistureCurveSetupItem(H2.MoistureCurveConfigurable, H2, ViewFactory, Logger),

				// This has to be last so that it forces users to re-validate their calibration settings.
				new FactoryResetPanelItem(H2, ViewFactory, Logger)
			};
        }

        /// <summary>
        /// Subscribers are stored on the device's own event, not on this provider, so removal must
        /// go through the same device.
        /// </summary>
        public event EventHandler SettingsChanged
        {
            add { H2.SettingsChanged += value; }
            remove { H2.SettingsChanged -= value; }
        }
        
        /// <summary>
        /// Each cached item is cleaned up before the cache is dropped; a second call, or a call
        /// before any item was built, does nothing.
        /// </summary>
        public void Cleanup()
        {
            if (_items != null)
            {
                foreach (var viewModel in _items)
                {
                    viewModel.Cleanup();
                }
                _items = null;
            }
        }

	    public int Order => 0;
	    public object Icon => null;

        public bool IsVisible => true;

        /// <summary>
        /// A new list is built on every read, but it holds the cached commands.
        /// </summary>
        public IEnumerable<IconButtonViewModel> Buttons => new List<IconButtonViewModel>
        {
            new IconButtonViewModel {Command = ShowSaveAsCommand, Icon = ButtonIcons.SaveAs},
            new IconButtonViewModel {Command = LoadSettingsCommand, Icon = ButtonIcons.Load}
        };

        #region Load Settings Commands

        public ICommand LoadSettingsCommand => _loadSettingsCommand ?? (_loadSettingsCommand = new RelayCommand(ShowLoadSettings));

        /// <summary>
        /// Used as the RelayCommand action, which takes no return value, hence async void.
        /// </summary>
        private async void ShowLoadSettings()
        {
            var loadSettings = new OpenFileDialog
            {
                Filter = Resource.SettingsFileFilter,
                DefaultExt = Resource.XmlExtension,
                InitialDirectory = H2.SettingsRoot,
                Title = Resource.LoadGrainGageSettings
            };

            // ShowDialog returns a nullable bool; only an explicit true continues, so Cancel and a
            // closed dialog both do nothing.
            if (loadSettings.ShowDialog() == true)
            {
                await PushSettings(loadSettings.FileName);
            }
        }

        /// <summary>
        /// The guard compares path strings exactly, ordinally and case-sensitively, against the
        /// device's active settings path before any file is touched.
        /// </summary>
        private async Task PushSettings(string filepath)
        {
            var filename = Path.GetFileName(filepath);
            if (filepath == H2.SettingsFilepath)
            {
                UserNotification.SendWarning(Resource.SettingsAlreadyActiveMessage, Resource.SettingsAlreadyActive);
                return;
            }

            // Show a busy indicator
            var msg = ProgressOverlayMessage.Show();

            // The copy and reload run off the UI thread. Every exception is caught inside the
            // task, so the await always completes and the busy overlay is always hidden.
            await Task.Run(() =>
            {
                try
                {
                    // An enabled device gets its main settings file replaced and saved. A disabled
                    // one only gets the temp file, which GetActiveSettingsFile then prefers.
                    if (H2.IsEnabled)
                    {
                        // If the device is enabled, we'll overwrite the default settings file
                        string localLocation = H2.SettingsFilepath;
                        // The true argument allows an existing settings file to be overwritten.
                        File.Copy(filepath, localLocation, true);

                        // Load up the new settings
                        H2.LoadSettingsFromDisk();

                        // Save our settings since the cache was emptied
                        H2.SaveSettings();
                    }
                    else
                    {
                        // If the device is not enabled we'll load up the settings file as a temp
                        string localLocation = H2.TempSettingsFilepath;
                        File.Copy(filepath, localLocation, true);

                        // Load up the new settings
                        H2.LoadSettingsFromDisk();
                    }

                    // Reached after either branch, so the success toast names the imported file in
                    // both cases.
                    ToastNotification.SendSuccess(string.Format(Resource.LoadedSettingsFileFormat, filename), Resource.SettingsLoaded);
                }
                catch (Exception ex)
                {
                    // The failure is logged and shown to the user rather than rethrown.
                    Logger.Error(ex.Message, ex);
                    UserNotification.SendError(ex.Message, Resource.FailedToLoad);
                }

            });
            msg.RequestHide();
        }
        #endregion

        #region SaveSettingsAs

        public ICommand ShowSaveAsCommand => _showSaveAsCommand ?? (_showSaveAsCommand = new RelayCommand(ShowSaveAsDialog));

        /// <summary>
        /// Exports the active settings file. The source comes from GetActiveSettingsFile, so a
        /// disabled device exports its imported temp file when one exists.
        /// </summary>
        private void ShowSaveAsDialog()
        {
            var save = new SaveFileDialog
            {
                Filter = Resource.SettingsFileFilter,
                DefaultExt = Resource.XmlExtension,
                InitialDirectory = H2.SettingsRoot,
                OverwritePrompt = true,
                Title = Resource.H2SettingsProvider_ShowSaveAsDialog_Export_Current_GrainGage_Settings
            };

            if (save.ShowDialog() == true)
            {
                string filepath = save.FileName;
                string filename = Path.GetFileName(filepath);

                if (filepath == H2.SettingsFilepath)
                {
                    UserNotification.SendWarning(Resource.SettingsAlreadyActiveMessage, Resource.SettingsAlreadyActive);
                    return;
                }

                try
                {
                    // Overwrite is allowed here because the dialog has already asked the user to
                    // confirm replacing an existing file.
                    File.Copy(GetActiveSettingsFile(), filepath, true);
                    ToastNotification.SendSuccess(string.Format(Resource.SavedSettingsFileFormat, filename), Resource.SettingsSaved);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    UserNotification.SendError(ex.Message, Resource.FailedToSave);
                }
            }
        }

	    /// <summary>
	    /// The temp file wins only when the device is disabled and the temp file exists. For
	    /// example, a disabled device with no imported file still returns SettingsFilepath.
	    /// </summary>
	    private string GetActiveSettingsFile()
	    {
		    if (!H2.IsEnabled && File.Exists(H2.TempSettingsFilepath))
		    {
			    return H2.TempSettingsFilepath;
		    }

		    return H2.SettingsFilepath;
	    }

        #endregion
    }
}
