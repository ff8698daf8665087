/*
 * Keeps the HM800 settings files, the connected device and the moisture curve in step across the
 * device's enable, disable and save events. The constructor works out the Settings paths under the
 * loader's configuration root and subscribes to the device's events. It then moves old files,
 * loads the device and, if a shadow file exists, loads temporary settings. When the device is
 * enabling and temporary settings exist, the user picks overwrite, discard or cancel. Picking
 * overwrite sets _loadTempSettings, which the Enabled handler and the tilt-calibration checks read
 * to decide which file to use. After a non-reconnect enable, tilt coefficients are reconciled,
 * settings are stored or pushed, CAN error counts are checked and the moisture curve is
 * reconciled.
 */
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;
using ELBELIA.Alta.Properties;
using JS.Common.Logging;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace ELBELIA.Devices.HM800
{
    public sealed class HM800SettingsManager
    {
        readonly IHM800Device _device;

        readonly HM800DeviceLoaderBase _loader;
        private readonly IMoistureCurveConfigurable _moistureCurveConfigurable;

        /// <summary>
        /// Set only by the Overwrite choice in WhenDeviceIsEnabling and cleared on Disabled. While
        /// it is true, tilt validation reads and writes the .sdw file instead of HM800Settings.xml,
        /// and the Enabled handler pushes the temporary settings to the device.
        /// </summary>
        private bool _loadTempSettings;

        readonly string _settingsFilePath;
        private readonly string _tempSettingsFilePath;
        private readonly string _settingsRoot;
        /// <summary>
        /// Tilt backups are named from this base, the trimmed analog module serial number and this
        /// extension. Numbered copies are added when a backup differs.
        /// </summary>
        private const string TiltSettingsFileName = "dspAlignmentSetting";
        private const string TiltSettingsExtension = ".xml";

        public HM800SettingsManager(
            HM800DeviceLoaderBase loader,
            IMoistureCurveConfigurable moistureCurveConfigurable)
        {
            _loader = loader;
            _device = loader.Device;
            _settingsRoot = Path.Combine(_loader.ConfigurationRoot, "Settings");
            _settingsFilePath = Path.Combine(_settingsRoot, "HM800Settings.xml");
            _tempSettingsFilePath = Path.Combine(_settingsRoot, "HM800Settings.xml.sdw");

            _moistureCurveConfigurable = moistureCurveConfigurable;

            // Handlers are attached before any loading, so an enable raised during construction is
            // already handled.
            _device.Enabling += this.WhenDeviceIsEnabling;
            _device.Enabled += this.WhenDeviceIsEnabled;
            _device.Disabled += this.WhenDeviceIsDisabled;
            _device.SettingsSaved += this.WhenSettingsAreSaved;

            // The order matters: old files are moved into place first, then the device is loaded,
            // then any temporary settings are loaded over it.
            Loader.MoveOldFiles();
            // Holds only the results of this first load. RestoreDefaultSettings reloads the device
            // but discards the new results.
            ScriptValidationResults = Loader.LoadDevice();
            if (Loader.HasTemporarySettings())
            {
                Loader.LoadTemporarySettings();
            }
        }

        private void WhenDeviceIsDisabled(object sender, DisabledEventArgs e)
        {
            _loadTempSettings = false;
        }

        public HM800DeviceLoaderBase Loader
        {
            get { return this._loader; }
        }

        public List<ScriptValidationItem> ScriptValidationResults { get; }

        public void Dispose()
        {
            _device.Enabling -= this.WhenDeviceIsEnabling;
            _device.Enabled -= this.WhenDeviceIsEnabled;
            _device.SettingsSaved -= this.WhenSettingsAreSaved;
        }

        private void WhenDeviceIsEnabled(object sender, EnabledEventArgs e)
        {
            // A reconnect skips every step below, so settings, tilt coefficients and the curve are
            // only reconciled on a fresh enable.
            if(e.IsReconnect)
            {
               return;
            }
            // Runs before the temporary settings are pushed. With the flag set it validates
            // against the .sdw file, which is the file about to be written to the device.
            ValidateTiltCalibrations();

            // Overwrite chosen: load the shadow settings, write them to the device, then remove
            // the shadow. Otherwise the settings now on the device are stored to disk.
            if (_loadTempSettings)
            {
                Loader.LoadTemporarySettings();
                _device.SaveSettings();
                Loader.DiscardTemporarySettings();
            }
            else
            {
                Loader.StoreSettings();
            }

            // Sends one warning if any HM800 module reports a nonzero CAN transmit or receive
            // error count.
            if (_device.DeviceModules.OfType<HM800Module>().Any(module => module.CanTransmitErrorsCount > 0 || module.CanReceiveErrorsCount > 0))
            {
                ToastNotification.SendWarning(Devices.Properties.Resource.CANErrorsMessage, Devices.Properties.Resource.CANErrorsDetected);
            }

            // Passing false means a stored curve that differs from the device's active curve is
            // not silently replaced; the user is asked instead.
            SaveCurrentMoistureCurve(false);
        }

        /// <summary>
        /// Legacy devices only. Calibrated means both the P and T statuses are IsCalibrated. With
        /// no local file: a calibrated module is backed up, otherwise a warning is shown. With a
        /// file but no tilt section: a calibrated module's values are written into the file and
        /// backed up, otherwise a warning is shown. With both: neither calibrated gives a warning;
        /// only local calibrated restores local values to the module; both calibrated compares and,
        /// on mismatch, the module wins. Only the module calibrated changes nothing.
        /// </summary>
        private void ValidateTiltCalibrations()
        {
            if(!(_device is H2LegacyDevice))
            {
                return;
            }
            var device = (H2LegacyDevice) _device;
            HM800Settings localSettings = null;
            try
            {
                // Only a missing file is tolerated, and it leaves localSettings null. Any other
                // read or parse error propagates to the Enabled handler.
                localSettings = HM800Settings.Deserialize(_loadTempSettings ? _tempSettingsFilePath : _settingsFilePath);
            }
            catch (FileNotFoundException)
            {
            }
            
            var activeSettings = DspTiltSettings.GetSettingsFromModule(device.DspTiltSettingsModule);
            var activeIsCalibrated = activeSettings.PCalibrationStatus == CalibrationStatus.IsCalibrated &&
                                     activeSettings.TCalibrationStatus == CalibrationStatus.IsCalibrated;
            if (localSettings == null)
            {
                if (activeIsCalibrated)
                {
                    _device.Logger.Info("local tilt settings don't exist and module is calibrated. Saving local.");
                    BackupTiltSettingsToFile(device);
                }
                else
                {
                    _device.Logger.ErrorFormatted("local alignment settings not valid and connected DSP module not calibrated.");
                    ToastNotification.SendWarning(
                        Alta.Properties.Resource
                            .HM800SettingsManager_ValidateTiltCalibrations_Connected_DSP_Module_contains_default_alignment_coefficients_, Alta.Properties.Resource.HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients);
                }
            }
            // This is not an else branch, but localSettings has not changed since the check above,
            // so at most one of the two blocks runs.
            if (localSettings != null)
            {
                if (localSettings.DspTiltSettings == null)
                {
                    if (!activeIsCalibrated)
                    {
                        _device.Logger.ErrorFormatted("local alignment settings not valid and connected DSP module not calibrated.");
                        ToastNotification.SendWarning(
                            Alta.Properties.Resource
                                .HM800SettingsManager_ValidateTiltCalibrations_Connected_DSP_Module_contains_default_alignment_coefficients_, Alta.Properties.Resource.HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients);
                    }
                    else
                    {
                        _device.Logger.Info("Current DSP Module alignment coeffiecents are good and no settings local to compare. Saving to local.");
                        localSettings.DspTiltSettings = activeSettings;
                        HM800Settings.Serialize(
                            _loadTempSettings ? _tempSettingsFilePath : _settingsFilePath,
                            localSettings);
                        BackupTiltSettingsToFile(device);
                    }
                    return;
                }

                var localIsCalibrated = localSettings.DspTiltSettings != null &&
                                        localSettings.DspTiltSettings.PCalibrationStatus == CalibrationStatus.IsCalibrated &&
                                        localSettings.DspTiltSettings.TCalibrationStatus == CalibrationStatus.IsCalibrated;

                if (!localIsCalibrated && !activeIsCalibrated)
                {
                    _device.Logger.ErrorFormatted("local alignment settings not valid and connected DSP module not calibrated.");
                    ToastNotification.SendWarning(
                        Alta.Properties.Resource
                            .HM800SettingsManager_ValidateTiltCalibrations_Connected_DSP_Module_contains_default_alignment_coefficients_, Alta.Properties.Resource.HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients);
                }
                else if (localIsCalibrated && !activeIsCalibrated)
                {
                    _device.Logger.ErrorFormatted("Restoring previous DSP Alignment Coefficients to un-calibrated DSP Module.");
                    ToastNotification.SendNormal(Alta.Properties.Resource.HM800SettingsManager_ValidateTiltCalibrations_Restoring_previous_DSP_Alignment_Coefficients_to_new_DSP_Module_,
                        Alta.Properties.Resource.HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients);
                    RestoreLocalCoefficients(localSettings, device);
                    BackupTiltSettingsToFile(device);
                }
                else if (localIsCalibrated)
                {
                    // Coefficients A, B and C use CoefficientAbcEpsilon and D uses
                    // CoefficientDEpsilon. The test is strict, so a difference exactly equal to
                    // the epsilon counts as a mismatch. All eight plot and test weights must
                    // agree.
                    var match =
                        Math.Abs(localSettings.DspTiltSettings.PlotWeightA - activeSettings.PlotWeightA) <
                            DspTiltSettings.CoefficientAbcEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.PlotWeightB - activeSettings.PlotWeightB) <
                            DspTiltSettings.CoefficientAbcEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.PlotWeightC - activeSettings.PlotWeightC) <
                            DspTiltSettings.CoefficientAbcEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.PlotWeightD - activeSettings.PlotWeightD) <
                            DspTiltSettings.CoefficientDEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.TestWeightA - activeSettings.TestWeightA) <
                            DspTiltSettings.CoefficientAbcEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.TestWeightB - activeSettings.TestWeightB) <
                            DspTiltSettings.CoefficientAbcEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.TestWeightC - activeSettings.TestWeightC) <
                            DspTiltSettings.CoefficientAbcEpsilon &&
                        Math.Abs(localSettings.DspTiltSettings.TestWeightD - activeSettings.TestWeightD) <
                            DspTiltSettings.CoefficientDEpsilon;

                    // On mismatch the module's coefficients replace the local ones. The file is
                    // rewritten and a new backup is made, leaving the earlier backup file as it
                    // was.
                    if (!match)
                    {
                        var message =
                            string.Format(
                                "Local DSP Alignment Coefficients that are valid were overwritten by valid DSP module #{0} coefficients.",
                                device.AnalogModule.SerialNumber);

                        _device.Logger.Warn(message);
                        ToastNotification.SendWarning(message, Alta.Properties.Resource.HM800SettingsManager_ValidateTiltCalibrations_DSP_Alignment_Coefficients_Mismatched);

                        //Now write the new Coefficients to local settings
                        localSettings.DspTiltSettings = activeSettings;
                        HM800Settings.Serialize(
                            _loadTempSettings ? _tempSettingsFilePath : _settingsFilePath,
                            localSettings);
                        BackupTiltSettingsToFile(device);
                    }
                }
            }
        }

        /// <summary>
        /// If settings is null they are read from the device's tilt module. The device is also used
        /// for the serial number and the logger in every later step, so it must be non-null even
        /// when settings is given.
        /// </summary>
        public void BackupTiltSettingsToFile(H2LegacyDevice device, DspTiltSettings settings = null)
        {
            if (settings == null && device == null)
            {
                throw new ArgumentException(Alta.Properties.Resource.HM800SettingsManager_BackupTiltSettingsToFile_Saving_alignment_settings_to_file_failed__No_Tilt_settings_provided_);
            }
            if (settings == null && device != null)
            {
                settings = DspTiltSettings.GetSettingsFromModule(device.DspTiltSettingsModule);
            }
            var basepath = Path.Combine(_settingsRoot, TiltSettingsFileName);
            // Example: serial "1234 " gives dspAlignmentSetting_1234.xml under the settings root.
            basepath += "_" + device.AnalogModule.SerialNumber.Trim() + TiltSettingsExtension;
            var i = 1;
            var path = basepath;

            if (File.Exists(path))
            {
                var backup = DspTiltSettings.Deserialize(path);
                // An existing backup is compared with the new settings using ==. If they are
                // equal, nothing is written.
                if (backup == settings)
                {
                    device.Logger.Info("Backup alignment settings file already exists and equivalant. not saving.");
                    return;
                }
                device.Logger.Warn("Backup alignment settings file already exists and different. saving again.");

                // Every candidate name is built from basepath, so suffixes never stack. Example:
                // if _1234.xml and _1234_(1).xml exist, the new file is
                // dspAlignmentSetting_1234_(2).xml.
                while (File.Exists(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(basepath), Path.GetFileNameWithoutExtension(basepath))
                        + String.Format("_({0})", i) + TiltSettingsExtension;
                    i++;
                }
            }
            device.Logger.InfoFormatted("Creating backup alignment settings file at {0}",path);
            DspTiltSettings.Serialize(path, settings);
        }

        /// <summary>
        /// Writes the eight local coefficients into the module. It then reads the module back so
        /// the saved local settings reflect what the module actually holds, statuses included, and
        /// saves them to the file selected by _loadTempSettings.
        /// </summary>
        private void RestoreLocalCoefficients(HM800Settings localSettings, H2LegacyDevice device)
        {
            device.DspTiltSettingsModule.PlotWeightA = localSettings.DspTiltSettings.PlotWeightA;
            device.DspTiltSettingsModule.PlotWeightB = localSettings.DspTiltSettings.PlotWeightB;
            device.DspTiltSettingsModule.PlotWeightC = localSettings.DspTiltSettings.PlotWeightC;
            device.DspTiltSettingsModule.PlotWeightD = localSettings.DspTiltSettings.PlotWeightD;

            device.DspTiltSettingsModule.TestWeightA = localSettings.DspTiltSettings.TestWeightA;
            device.DspTiltSettingsModule.TestWeightB = localSettings.DspTiltSettings.TestWeightB;
            device.DspTiltSettingsModule.TestWeightC = localSettings.DspTiltSettings.TestWeightC;
            device.DspTiltSettingsModule.TestWeightD = localSettings.DspTiltSettings.TestWeightD;

            localSettings.DspTiltSettings = DspTiltSettings.GetSettingsFromModule(device.DspTiltSettingsModule);
            HM800Settings.Serialize(
                _loadTempSettings ? _tempSettingsFilePath : _settingsFilePath,
                localSettings);
        }


        /// <summary>
        /// With overwrite true, or when no stored curve has the active curve's name, the active
        /// curve is stored on disk directly. With overwrite false and a differing stored curve, the
        /// user chooses which copy wins.
        /// </summary>
        public void SaveCurrentMoistureCurve(bool overwrite = true)
        {
            // One refresh is attempted if no curve is active. If it fails, an error is shown, and
            // the check below then skips all curve work.
            if(_moistureCurveConfigurable.ActiveCurve == null)
            {
                if(!_moistureCurveConfigurable.RefreshActiveCurve())
                {
                    ToastNotification.SendError(Devices.Properties.Resource.FailedToRefreshMoistureCurve, Devices.Properties.Resource.MoistureCurveError);
                }
            }
            if (_moistureCurveConfigurable.ActiveCurve != null)
            {
                try
                {
                    if (!overwrite && _moistureCurveConfigurable.HasCurve(_moistureCurveConfigurable.ActiveCurve.Name))
                    {
                        var storedCurve = _moistureCurveConfigurable.GetCurve(_moistureCurveConfigurable.ActiveCurve.Name);
                        if (!MoistureCurve.AreSame(_moistureCurveConfigurable.ActiveCurve, storedCurve))
                        {
                           _device.Logger.WarnFormatted("Moisture curve stored on disk is different from what is stored on analog module.\nLocal: {0}\nGG: {1}", storedCurve, _moistureCurveConfigurable.ActiveCurve);
                           // Defaults to 0, so the Save As branch runs unless one of the other two
                           // actions set the value.
                           int response = 0;
                           string invalidCurves = string.Empty;
                           // Both invalid notices can be appended. The second log line then
                           // repeats the first notice as well.
                           if (storedCurve.IsInvalid)
                           {
                               invalidCurves += Devices.Properties.Resource.LocalCurveInvalidMessage;
                               _device.Logger.Warn(invalidCurves);
                           }
                           if (_moistureCurveConfigurable.ActiveCurve.IsInvalid)
                           {
                               invalidCurves += Devices.Properties.Resource.GrainGageCurveInvalidMessage;
                               _device.Logger.Warn(invalidCurves);
                           }
                           // Wait blocks the calling thread until the user picks an action, so the
                           // response is set before the switch reads it.
                           BlockingUserNotification.SendWarning(Resource.MoistureCurveConflictWithLocalCurve + invalidCurves,
                               Resource.MoistureCurveConflict + " - " + storedCurve.Name,
                               UserNotificationAction.ForAction(()=>
                                   { response = 1; },Resource.UserGrainGageCurve),
                               UserNotificationAction.ForAction(()=>
                                   { response = 2; },Resource.UseLocalCurve),
                               UserNotificationAction.ForAction(()=>
                                   { response = 0; },Resource.SaveAs)).Wait();
                           switch (response)
                           {
                               // 1 stores the device's curve on disk, 2 loads the stored curve
                               // into the device, and anything else saves the device's curve under
                               // a new name and loads it.
                               case 1:
                                   _moistureCurveConfigurable.UpdateCurve(_moistureCurveConfigurable.ActiveCurve);
                                   _device.Logger.InfoFormatted("Using the moisture curve from the Analog Module");
                                   break;

                               case 2:
                                   _device.MoistureCurveProvider.LoadMoistureCurve(storedCurve);
                                   _device.Logger.InfoFormatted("Using the moisture curve stored locally on disk");
                                   break;

                               default:
                                   // Example: a device curve "Wheat" is offered as "Wheat_GG". If
                                   // the dialog is cancelled, "Wheat_GG" is kept and stored under
                                   // that name.
                                   _moistureCurveConfigurable.ActiveCurve.Name = _moistureCurveConfigurable.ActiveCurve.Name + "_GG";
                                   var curveName = ShowSaveFileDialog();
                                   _moistureCurveConfigurable.ActiveCurve.Name = curveName ?? _moistureCurveConfigurable.ActiveCurve.Name;
                                   _moistureCurveConfigurable.UpdateCurve(_moistureCurveConfigurable.ActiveCurve);
                                   _device.MoistureCurveProvider.LoadMoistureCurve(
                                       _moistureCurveConfigurable.ActiveCurve);
                                   break;
                           }
                        }
                        else
                        {
                            _device.Logger.DebugFormatted("Moisture curve {0} already matches what is stored on disk", storedCurve.Name);
                            // A matching curve is still reported as corrupt if it has fewer than
                            // two moisture points.
                            if (storedCurve.MoisturePoints.Count < 2)
                            {
                                ToastNotification.SendError(
                                    String.Format(Devices.Properties.Resource.MoistureCurveIsInvalidOrCorrupt, storedCurve.Name),
                                    Devices.Properties.Resource.MoistureCurveError);
                            }
                        }

                    }
                    else
                    {
                        _moistureCurveConfigurable.UpdateCurve(_moistureCurveConfigurable.ActiveCurve);
                    }
                }
                catch (Exception e)
                {
                    _device.Logger.Error(e.Message, e);
                    ToastNotification.SendError(e.Message, Devices.Properties.Resource.MoistureCurveError);
                }
            }
        }

        /// <summary>
        /// Reopens the dialog until the user picks a name of at most 18 characters, without the
        /// extension, or closes or cancels it. Cancel returns null.
        /// </summary>
        private string ShowSaveFileDialog()
        {
            while (true)
            {
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    InitialDirectory = _moistureCurveConfigurable.MoistureCurveDirectory,
                    FileName = _moistureCurveConfigurable.ActiveCurve.Name,
                    OverwritePrompt = true,
                    CheckPathExists = true,
                    DefaultExt = "xml",
                    AddExtension = false
                };
                var result = dialog.ShowDialog();
                if (result.HasValue)
                {
                    if (result.Value)
                    {
                        var name = Path.GetFileNameWithoutExtension(dialog.FileName);
                        // Example: "BarleyHighMoisture.xml" gives an 18-character name and is
                        // accepted. One more character shows the warning and the dialog reopens.
                        if (name != null && name.Length <= 18)
                        {
                            return name;
                        }
                        MessageBox.Show(
                            Resource.InvalidMoistureCurveNameWarning,
                            Resource.MoistureCurveEditViewModel_CurveLoadErrorCaption,
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else break;
                }
                else break;
            }
            return null;
        }

        /// <summary>
        /// Runs before the device is enabled and blocks until the user answers. Yes defers the
        /// overwrite to WhenDeviceIsEnabled, No deletes the temporary settings at once, and Cancel
        /// stops the enable by setting e.Cancel.
        /// </summary>
        private void WhenDeviceIsEnabling(object sender, CancelEventArgs e)
        {
            if (Loader.HasTemporarySettings())
            {
                BlockingUserNotification.SendWarning(
                    String.Format(
                        CultureInfo.CurrentCulture,
                        Resource.OverwriteExistingSettingsToDeviceMessage,
                        _device.DisplayName),
                    Resource.ConnectedDevicesViewModel_ToggleDeviceEnabled_Load_Saved_Settings,
                    UserNotificationAction.ForAction(() => { _loadTempSettings = true; }, Resource.ConnectedDevicesViewModel_ToggleDeviceEnabled_Yes__overwrite),
                    UserNotificationAction.ForAction(() => { Loader.DiscardTemporarySettings(); }, Resource.ConnectedDevicesViewModel_ToggleDeviceEnabled_No__discard),
                    UserNotificationAction.ForAction(() => { e.Cancel = true; }, Devices.Properties.Resource.Cancel)).Wait();
            }
        }

        /// <summary>
        /// Each save the device reports is mirrored to disk through the loader.
        /// </summary>
        private void WhenSettingsAreSaved(object sender, EventArgs e)
        {
            Loader.StoreSettings();
        }

        /// <summary>
        /// Deletes everything under the loader's settings root, including subfolders, then
        /// recreates the folder empty and reloads the device from it.
        /// </summary>
        public void RestoreDefaultSettings()
        {
            if (Directory.Exists(Loader.SettingsRoot))
            {
                Directory.Delete(Loader.SettingsRoot, true);
            }
            Directory.CreateDirectory(Loader.SettingsRoot);
            Loader.LoadDevice();
        }
    }
}
