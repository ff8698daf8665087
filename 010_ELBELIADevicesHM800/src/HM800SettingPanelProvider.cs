/*
 * Builds the settings panel for one HM800 device and adds toolbar commands that load and save
 * whole settings files. The four panel items are created on the first read of PanelItems. That
 * same read subscribes to the device's SettingsChanged, which this provider re-raises as its own
 * event. Cleanup releases the items and detaches that handler, so the next read builds a fresh
 * list. Loading copies the chosen file over the active settings file if the device is enabled, or
 * over the .sdw shadow file if it is not, then asks the settings manager's loader to reload.
 * Saving copies whichever file GetActiveSettingsFile picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.Scripting;
using JS.Common.Logging;
using Microsoft.Win32;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.HM800
{
    public class HM800SettingPanelProvider : IOrderedSettingPanelProvider
    {
        /// <summary>
        /// Required. Every property and command reads it. The constructor checks only this argument
        /// for null and stores the others as given.
        /// </summary>
        private readonly IHM800Device _device;
        private readonly string _imagePath;
        private readonly HM800SettingsManager _settingsManager;
        private readonly HM800MoistureCurveConfigurable _moistureCurveConfigurable;
        private readonly ICalibratorProvider _calibratorProvider;
        /// <summary>
        /// Null until PanelItems is first read, and set back to null by Cleanup. Null therefore
        /// also means "not subscribed to the device's SettingsChanged".
        /// </summary>
        private List<ISettingPanelItem> _items;
        private readonly ILogger _logger;
        private readonly IViewFactory _viewFactory;

        public HM800SettingPanelProvider(
            IHM800Device device, 
            string imagePath,
            HM800SettingsManager settingsManager,
            HM800MoistureCurveConfigurable moistureCurveConfigurable,
            ICalibratorProvider calibratorProvider,
            IViewFactory viewFactory,
            ILogger logger)
        {
            if (device == null) { throw new ArgumentNullException("device"); }
            this._device = device;
            this._imagePath = imagePath;
            this._settingsManager = settingsManager;
            this._moistureCurveConfigurable = moistureCurveConfigurable;
            _calibratorProvider = calibratorProvider;
            this._viewFactory = viewFactory;
            this._logger = logger;
        }

        /// <summary>
        /// Re-raises the device's change notification with this provider as the sender, so
        /// listeners only ever see the panel provider.
        /// </summary>
        void WhenSettingsChange(object sender, EventArgs e)
        {
            RaiseSettingsChanged();
        }

        public bool IsConfigurationDevice { get; set; }

        /// <summary>
        /// For a configuration device the device name is placed into the Configurator_DisplayName
        /// format string instead of being shown bare.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!IsConfigurationDevice)
                    return _device.DisplayName;
                else
                    return String.Format(Resource.Configurator_DisplayName, _device.DisplayName);
            }
        }

        public string ImagePath
        {
            get { return this._imagePath; }
        }

        public IInfoProvider InfoProvider
        {
            get { return this._device; }
        }

        public IList<ISettingPanelItem> PanelItems
        {
            get
            {
                // The handler is attached only in the read that creates the list, so later reads
                // do not attach it again. Cleanup detaches it and clears the list, which lets the
                // next read attach it exactly once more.
                if (_items == null)
                {
                    _device.SettingsChanged += WhenSettingsChange;
                }
                // The list order here is the order the panel items are built in: calibration,
                // firmware, moisture curve, factory reset.
                return _items ?? (_items = new List<ISettingPanelItem>
                {
                    new CalibrationSetupGroup(_calibratorProvider, _device, _device.DescriptionProvider, _viewFactory, _logger, null),
                    new FirmwareListItem(_device, _device, _viewFactory, _logger),
                    new MoistureCurveSetupItem(_moistureCurveConfigurable, _device, _viewFactory, _logger),
                    new Configuration.FactoryResetPanelItem(_device, _settingsManager, _viewFactory, _logger)
                });
            }
        }

        public int Order { get { return int.MaxValue; } }

        public object Icon { get { return null; } }

        public bool IsVisible { get { return true; } }

        public IEnumerable<IconButtonViewModel> Buttons
        {
            get
            {
                // A new array and new button view models are built on every read. The commands
                // inside them are cached, so every array shares the same two command instances.
                return new[]
                {
                    new IconButtonViewModel
                    {
                        Command = this.ShowSaveAsCommand,
                        Icon = ButtonIcons.Save,
                    },
                    new IconButtonViewModel
                    {
                        Command = this.LoadSettingsCommand,
                        Icon = ButtonIcons.Upload,
                    }
                };
            }
        }

        #region LoadSettingsCommand
        private ICommand _loadSettingsCommand;

        public ICommand LoadSettingsCommand
        {
            get
            {
                return this._loadSettingsCommand ??
                      (this._loadSettingsCommand = new RelayCommand(this.ShowLoadSettings));
            }
        }

        /// <summary>
        /// This is async void because RelayCommand invokes a plain Action. Any failure in the file
        /// copy or reload is caught inside the Task.Run body and reported to the user, so it never
        /// escapes this method.
        /// </summary>
        private async void ShowLoadSettings()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = Resource.SettingsFileFilter;
            dlg.DefaultExt = Resource.XmlExtension;
            dlg.InitialDirectory = _settingsManager.Loader.SettingsRoot;
            dlg.Title = Resource.LoadGrainGageSettings;

            var result = dlg.ShowDialog();
            if(result.HasValue && result.Value)
            {
                var filepath = dlg.FileName;
                var fileName = Path.GetFileName(filepath);
                // Only the bare file name is compared, with an exact match. A file named
                // HM800Settings.xml in any folder is refused, because that name is the copy
                // destination.
                if(fileName == "HM800Settings.xml")
                {
                    UserNotification.SendWarning(Resource.SettingsAlreadyActiveMessage, Resource.SettingsAlreadyActive);
                    return;
                }
                // The progress overlay covers the background copy and reload. It is hidden after
                // the await whether the task succeeded or not, because the task catches its own
                // exceptions.
                var msg = ProgressOverlayMessage.Show();
                await Task.Run(() =>
                {
                    try
                    {
                        // When the device is enabled, the file replaces the active settings, is
                        // reloaded and is pushed to the device. When it is disabled, the file
                        // becomes the shadow copy and is loaded as temporary settings. The
                        // settings manager's Enabling handler later offers to write those to the
                        // device.
                        if (_device.IsEnabled)
                        {
                            var dest = Path.Combine(_settingsManager.Loader.SettingsRoot, "HM800Settings.xml");
                            File.Copy(filepath, dest, true);
                            _settingsManager.Loader.LoadSettings();

                            // For a legacy device only the tilt settings module is written, and
                            // the device then re-reads its settings. Any other device saves
                            // everything through SaveSettings.
                            var legacyDevice = _device as H2LegacyDevice;
                            if (legacyDevice != null)
                            {
                                var modules = new List<IDeviceModule> { legacyDevice.DspTiltSettingsModule };
                                legacyDevice.SaveSettings(modules);
                                legacyDevice.RefreshSettings();
                            }
                            else
                            {
                                _device.SaveSettings();
                            }
                        }
                        else
                        {
                            var dest = Path.Combine(_settingsManager.Loader.SettingsRoot, "HM800Settings.xml.sdw");
                            File.Copy(filepath, dest, true);
                            _settingsManager.Loader.LoadTemporarySettings();
                        }

                        // The success toast is sent from the background thread, and only if every
                        // step above completed without throwing.
                        ToastNotification.SendSuccess(String.Format(Resource.LoadedSettingsFileFormat, fileName),
                            Resource.SettingsLoaded);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        UserNotification.SendError(ex.Message, Resource.FailedToLoad);
                    }

                });
                msg.RequestHide();
            }
        }

        #endregion
        #region SaveAsCommand

        private ICommand _showSaveAsCommand;

        public ICommand ShowSaveAsCommand
        {
            get
            {
                return this._showSaveAsCommand ??
                       (this._showSaveAsCommand = new RelayCommand(this.ShowSaveAsDialog));
            }
        }

        /// <summary>
        /// Copies the active settings file to a path the user chooses. The dialog already asks
        /// before overwriting, so File.Copy is told to overwrite.
        /// </summary>
        private void ShowSaveAsDialog()
        {
            var dlg = new SaveFileDialog();
            dlg.Filter = Resource.SettingsFileFilter;
            dlg.DefaultExt = Resource.XmlExtension;
            dlg.InitialDirectory = _settingsManager.Loader.SettingsRoot;
            dlg.OverwritePrompt = true;

            var result = dlg.ShowDialog();
            // Comparing the nullable result with true also treats a null result as cancel.
            if (result == true)
            {
                var filePath = dlg.FileName;
                var fileName = Path.GetFileName(filePath);
                if (fileName == "HM800Settings.xml")
                {
                    UserNotification.SendWarning(Resource.SettingsAlreadyActiveMessage, Resource.SettingsAlreadyActive);
                    return;
                }

                try
                {
                    File.Copy(GetActiveSettingsFile(), filePath, true);
                    ToastNotification.SendSuccess(String.Format(Resource.SavedSettingsFileFormat, fileName),
                        Resource.SettingsSaved);
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message, e);
                    UserNotification.SendError(e.Message, Resource.FailedToSave);
                }
            }
        }

        /// <summary>
        /// Returns the temporary settings file only when the device is disabled and the loader
        /// reports temporary settings. An enabled device always saves from HM800Settings.xml under
        /// the settings root.
        /// </summary>
        private string GetActiveSettingsFile()
        {
            if (!_device.IsEnabled && _settingsManager.Loader.HasTemporarySettings())
            {
                return _settingsManager.Loader.TempSettingsFilePath;
            }
            return Path.Combine(_settingsManager.Loader.SettingsRoot, "HM800Settings.xml");
        }

        #endregion

        public event EventHandler SettingsChanged;

        protected virtual void RaiseSettingsChanged()
        {
            // The handler is copied to a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            var handler = this.SettingsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each item is cleaned up and the list is dropped, so the next PanelItems read rebuilds
        /// it. The device handler is removed even if the list was never built; removing a handler
        /// that was never attached does nothing for a C# event.
        /// </summary>
        public void Cleanup()
        {
            if (this._items != null)
            {
                foreach (var item in this._items)
                {
                    item.Cleanup();
                }
                this._items = null;
            }
            this._device.SettingsChanged -= this.WhenSettingsChange;
        }

        public ISettingsProvider SettingsProvider
        {
            get { return this._device; }
        }
    }
}
