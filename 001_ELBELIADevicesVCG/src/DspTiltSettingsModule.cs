using System;
using System.IO;
using System.Linq;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;
using ELBELIA.Devices.DeviceProperties;
using VCGResource = ELBELIA.Devices.VCG.Properties.Resources;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// VCG tilt settings device module containing DSP coefficients and helper functions for checking coefficients against module.
    /// </summary>
    public class DspTiltSettingsModule : VCGModule
    {
        /// <summary>
        /// Creates an instance of DspTiltSettingsModule using the specified parent IVCGDevice and gateway node id.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="gatewayNodeId"></param>
        public DspTiltSettingsModule(IVCGDevice parent, byte gatewayNodeId)
            : base(parent, "DspTiltSettingsModule")
        {
            // H2 is assigned before anything else because later getters such as IsEnabled,
            // SettingsRoot and DspSerialNumber all read through it.
            H2 = parent;

            // Both command wrappers address the gateway node passed in. RestoreLocalCoefficients
            // uses ChassisTiltCommands to write the values to the hardware.
            ChassisTiltCommands = CommandRegistry.RegisterCommand(new DspChassisTiltCommands(this, parent) { ReceiverNodeId = gatewayNodeId });
            ModuleTiltCommands = CommandRegistry.RegisterCommand(new DspModuleTiltCommands(this, parent) { ReceiverNodeId = gatewayNodeId });

            // These two flags are registered so they are read from and written to the same
            // settings section as the coefficients.
            RegisterSetting<bool>("ResetChassisDspCoefficientsOnEnable");
            RegisterSetting<bool>("RestoreChassisDspCoefficientsFromBackupOnEnable");
        }

        /// <summary>
        /// the VCG device
        /// </summary>
        public IVCGDevice H2 { get; }

        /// <summary>
        /// the chassis tilt calibration wrapper
        /// </summary>
        public DspChassisTiltCommands ChassisTiltCommands { get; }

        /// <summary>
        /// the module serial number tilt calibration wrapper
        /// </summary>
        public DspModuleTiltCommands ModuleTiltCommands { get; }

        /// <summary>
        /// The test port coefficient A
        /// </summary>
        public double TestWeightA { get => GetValue<double>(nameof(TestWeightA)); set => SetValue(value); }

        /// <summary>
        /// The test port coefficient B
        /// </summary>
        public double TestWeightB { get => GetValue<double>(nameof(TestWeightB)); set => SetValue(value); }

        /// <summary>
        /// The test port coefficient C
        /// </summary>
        public double TestWeightC { get => GetValue<double>(nameof(TestWeightC)); set => SetValue(value); }

        /// <summary>
        /// The test port coefficient D
        /// </summary>
        public double TestWeightD { get => GetValue<double>(nameof(TestWeightD)); set => SetValue(value); }

        /// <summary>
        /// The reference port coefficient A
        /// </summary>
        public double PlotWeightA { get => GetValue<double>(nameof(PlotWeightA)); set => SetValue(value); }

        /// <summary>
        /// The reference port coefficient B
        /// </summary>
        public double PlotWeightB { get => GetValue<double>(nameof(PlotWeightB)); set => SetValue(value); }
        /// <summary>
        /// The reference port coefficient C
        /// </summary>
        public double PlotWeightC { get => GetValue<double>(nameof(PlotWeightC)); set => SetValue(value); }

        /// <summary>
        /// The reference port coefficient D
        /// </summary>
        public double PlotWeightD { get => GetValue<double>(nameof(PlotWeightD)); set => SetValue(value); }

        /// <summary>
        /// unit dsp serial number
        /// </summary>
        public string DspSerialNumber
        {
            get
            {
                // This throws if the DSP module or its ModuleInfo is not available. The serial
                // number forms part of the backup file name.
                return H2.DspModule.ModuleInfo.SerialNumber;
            }
        }

        /// <summary>
        /// Reset Chassis DSP Coefficients when enabled like previous logic.
        /// </summary>
        public bool ResetChassisDspCoefficientsOnEnable
        {
            get
            {
                return GetValue<bool>(nameof(ResetChassisDspCoefficientsOnEnable));
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Restore Chassis DSP coefficients from a backup file on disk in the settings root.
        /// </summary>
        public bool RestoreChassisDspCoefficientsFromBackupOnEnable
        {
            get
            {
                return GetValue<bool>(nameof(RestoreChassisDspCoefficientsFromBackupOnEnable));
            }
            set
            {
                SetValue(value);
            }
        }

         /// <summary>
        /// Gets a value indicating if the module is enabled, delegates to the device parent.
        /// </summary>
        public override bool IsEnabled
        {
            // A cast failure happens if H2 does not implement IEnableable.
            get { return ((IEnableable)H2).IsEnabled; }
        }

        /// <summary>
        /// Set to true when modules gets enabled via bypass off.
        /// </summary>
        public bool EnableTiltSettingSave { get; set; }

        /// <summary>
        /// Root path to the programdata H2Gateway main settings file location.
        /// </summary>
        public string SettingsRoot
        {
            get
            {
                return H2.SettingsRoot;
            }
        }

        /// <summary>
        /// Saves Settings to main H2 disabled settings only when we set EnableTiltSettingSave to true;
        /// </summary>
        public override void SaveSettings()
        {
            // Saving is suppressed until EnableTiltSettingSave is set. This stops module values
            // from being written to the settings file before validation has run.
            if (EnableTiltSettingSave)
            {
                base.SaveSettings();
            }
            else
            {
                Logger.Debug("Tilt settings will not be saved because they have not been enabled");
            }
        }

        /// <summary>
        /// Validates module coefficients against local settings coefficients (disk). Triggering a module save if needed. Should be called on Enable.
        /// </summary>
        public void ValidateTiltCalibrations()
        {
            //Load local settings and module settings.
            var structured = Path.Combine(SettingsRoot, "H2Settings.xml.sdw");
            // The main settings file path comes from the device, while the shadow file (.sdw) is
            // located under SettingsRoot.
            var h2SettingsPath = H2.SettingsFilepath;

            H2Settings localH2Settings = null;
            H2Settings tempInstrumentSettings = null;
            
            Logger.Info("Validating dsp coefficients (tilt settings)");
            // The shadow file is read only after the main file loaded. If the main file is
            // missing, the exception skips it even when it exists.
            try
            {
                localH2Settings = H2Settings.Deserialize(File.ReadAllText(h2SettingsPath));
                if (File.Exists(structured))
                {
                    Logger.Info("Temporary Settings file exists.");
                    tempInstrumentSettings = H2Settings.Deserialize(File.ReadAllText(structured));
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // Execution continues with localH2Settings set to null, so validation falls back
                // to the module's own coefficients.
                Logger.InfoFormatted("No local H2 settings file exists");
                // there are no local settings files, lets try to create the calibration from the module weights
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                // GetDirectoryName returns null for a root or empty path. In that case no
                // directory can be created and validation stops.
                string dir = Path.GetDirectoryName(h2SettingsPath);
                Logger.Warn("Missing settings directory " + dir);
                Logger.WarnFormatted(ex.Message);
                if (dir == null)
                {
                    return;
                }
                // The missing directory is created so a later backup or save can succeed.
                // Validation then continues with no local settings.
                Directory.CreateDirectory(dir);
            }

            DspTiltSettings localCoeffs = null;
            if (localH2Settings != null)
            {
                localCoeffs = localH2Settings.DspTiltSettings;
            }

            // A reset request takes priority over both the backup restore and the normal
            // validation paths below.
            if (localH2Settings != null && GetFromSettings<bool>(localH2Settings, "ResetChassisDspCoefficientsOnEnable"))
            {
                Logger.Info("Reseting Chassis Coefficients via request from h2Gateway Settings '" + nameof(ResetChassisDspCoefficientsOnEnable) + "'.");
                // Setting A = 1 and B = C = D = 0 is exactly the pattern that the status
                // properties report as Uncalibrated. The Module coefficients are left untouched.
                var resetTiltSettings = new DspTiltSettings()
                {
                    PlotWeightA = 1.0,
                    PlotWeightB = 0.0,
                    PlotWeightC = 0.0,
                    PlotWeightD = 0.0,
                    TestWeightA = 1.0,
                    TestWeightB = 0.0,
                    TestWeightC = 0.0,
                    TestWeightD = 0.0
                };
                // The reset values are written to the module and saved to the chassis before the
                // flag is cleared.
                RestoreLocalCoefficients(resetTiltSettings);
                // Notify user.
                NotifyWarningOccurred(new WarningEventArgs(VCGResource.DspTiltSettingsModule_ValidateTiltCalibrations_DSP_Module_Chassis_Coefficients_were_reset_to_default_));

                //Reset Setting to false since this is a one time reset and should mark settings as handled.
                localH2Settings.Set(ModuleName, nameof(ResetChassisDspCoefficientsOnEnable), false.ToString());

                //Creates Shadow Settings File after action is complete.
                Logger.InfoFormatted("Creating shadow settings file from previous settings. '{0}'", structured);
                // The updated settings, including the cleared flag, are written to the .sdw shadow
                // file and not to the main settings file.
                H2Settings.Serialize(structured, localH2Settings);
                // No comparison and no backup take place after a reset.
                return;
            }

            // The backup restore is tried only when the flag is set. A missing backup file returns
            // false, and the normal validation below then continues.
            if (localH2Settings != null && GetFromSettings<bool>(localH2Settings, "RestoreChassisDspCoefficientsFromBackupOnEnable") && RestoreLocalCoefficientsFromBackup())
            {
                return;
            }

            //Determine if locally saved settings are calibrated
            bool localTempValid = false;

            // The shadow file counts only when both chassis ports are Calibrated.
            if (tempInstrumentSettings != null)
            {
                localTempValid = tempInstrumentSettings.DspTiltSettings.TCalibrationStatus == CalibrationStatus.Calibrated &&
                                 tempInstrumentSettings.DspTiltSettings.PCalibrationStatus == CalibrationStatus.Calibrated;
            }

            // get connected module calibration status.
            var connectedModuleCoefficients = DspTiltSettings.GetDspTiltSettings(this);
            // The module's chassis weights are read through the same conversion used for disk
            // settings, so the comparisons below are like-for-like.
            var moduleCalibrationValid = connectedModuleCoefficients.PCalibrationStatus == CalibrationStatus.Calibrated && 
                                         connectedModuleCoefficients.TCalibrationStatus == CalibrationStatus.Calibrated;

            // An uncalibrated module (X axis) is reported but does not stop the rest of the
            // validation.
            if ((connectedModuleCoefficients.MCalibrationStatus != CalibrationStatus.Calibrated))
            {
                Logger.ErrorFormatted("DSP module coefficients are not valid. Module is not calibrated.");
                RaiseErrorOccurred(new ErrorEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__m__coefficients_are_not_calibrated__Contact_technical_support_) { CanRetry = false });
                RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__m__coefficients_are_not_calibrated__Contact_technical_support_));
            }
            // There is no local coefficient set here, either because no settings file exists or
            // because it has no tilt section.
            if (localCoeffs == null)
            {
                // If local settings are not valid and connected module is valid. Create a disk settings backup and we are done..
                if (moduleCalibrationValid)
                {
                    Logger.Info("local tilt settings do not exist and module is calibrated. Saving local and creating backup file.");
                    //Update local disk settings file with module value.
                    BackupTiltSettingsToFile(connectedModuleCoefficients);
                }
                else
                {
                    // If local settings are not valid and connected module is invalid, Report a device error.
                    Logger.ErrorFormatted("local alignment settings not valid and connected DSP module not calibrated.");
                    RaiseErrorOccurred(new ErrorEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__tp__coefficients_are_not_calibrated__Contact_technical_support_) { CanRetry = false });
                    RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Connected_DSP_module__tp__coefficients_are_not_calibrated__Contact_technical_support_));
                }
            }
            else
            {
                // If local settings are valid and module is in-valid copy it to DSP module.
                var localCoefficientsValid = localCoeffs.PCalibrationStatus == CalibrationStatus.Calibrated && localCoeffs.TCalibrationStatus == CalibrationStatus.Calibrated;

                // An error is raised only when none of the three sources (local, module, shadow)
                // is calibrated.
                if (!localCoefficientsValid && !moduleCalibrationValid && !localTempValid)
                {
                    Logger.ErrorFormatted("local alignment settings not valid and connected DSP module not calibrated.");
                    RaiseErrorOccurred(new ErrorEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Connected_DSP_module_not_calibrated_and_saved_settings_are_not_valid__Contact_technical_support_) { CanRetry = false });
                    RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Connected_DSP_module_not_calibrated_and_saved_settings_are_not_valid__Contact_technical_support_));
                }

                else if ((localCoefficientsValid || localTempValid) && !moduleCalibrationValid)
                {
                    Logger.ErrorFormatted("Restoring previous DSP alignment coefficients to un-calibrated DSP Module.");

                    // Local settings are preferred over the shadow file when both are calibrated.
                    if (localCoefficientsValid)
                    {
                        // Restore local coefficients to module.
                        Logger.Info("Restoring coefficients from local settings.");
                        // localCoeffs and localH2Settings.DspTiltSettings are the same instance
                        // here.
                        RestoreLocalCoefficients(localH2Settings.DspTiltSettings);
                    }
                    else
                    {
                        Logger.Info("Restoring coefficients from local temp settings.");
                        // tempInstrumentSettings is not null in this branch, because
                        // localTempValid can only be true after it loaded.
                        RestoreLocalCoefficients(tempInstrumentSettings.DspTiltSettings);
                    }

                    // Resave the module settings.
                    var savedTiltSettings2 = DspTiltSettings.GetDspTiltSettings(this);

                    //Notify user.
                    RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_Restoring_calibration_coefficients_to_new_DSP_Module_));
                    // A backup is written only when it differs exactly from an existing backup
                    // file.
                    BackupTiltSettingsToFile(savedTiltSettings2);
                }
                else
                {
                    // Everything is valid (module has been calibrated).
                    if (localCoefficientsValid)
                    {
                        // module has been calibrated and local is valid.  Back up the settings if DSP Module coefficients are not equal to local settings.
                        var coefficientsEqual = DspTiltSettings.ChassisSettingsEqual(localCoeffs, connectedModuleCoefficients);
                        // The backup is attempted even when the coefficients are equal within
                        // tolerance. It returns false when the existing file matches exactly.
                        var backUpSuccess = BackupTiltSettingsToFile(connectedModuleCoefficients);

                        // The warning is raised only when the module differs from local settings
                        // beyond tolerance and a new file was written.
                        if (!coefficientsEqual && backUpSuccess)
                        {
                            Logger.WarnFormatted("Backing up DSP module #{0} coefficients", DspSerialNumber);
                            RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_ValidateTiltCalibrations_DSP_module_coefficients_backup_created_successfully_) { Severity = Severity.Warn });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restore Local Coefficients From backup file. .
        /// </summary>
        private bool RestoreLocalCoefficientsFromBackup()
        {
            var coefficientsRestored = false;

            string userBackUp = Path.Combine(SettingsRoot, "dspAlignmentSetting");
            // This builds the base name only, for example serial " AB12 " gives
            // dspAlignmentSetting_AB12.xml. A null serial gives dspAlignmentSetting_.xml.
            userBackUp = userBackUp + "_" + DspSerialNumber?.Trim() + ".xml";

            // Only the base file is restored. Numbered files such as _(1).xml are never read here.
            if (File.Exists(userBackUp))
            {
                Logger.InfoFormatted("Found dsp tilt settings in backup file. '{0}'", userBackUp);
                // A malformed file throws from here and is not caught in this method.
                var dspTiltSettings = DspTiltSettings.Deserialize(userBackUp);
                Logger.Info("Restoring dsp coefficients from file.");
                RestoreLocalCoefficients(dspTiltSettings);
                //Notify user.
                RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_RestoreLocalCoefficientsFromBackup_Restored_DSP_module_coefficients_from_backup_));
                coefficientsRestored = true;
            }
            else
            {
                Logger.WarnFormatted("Request to restore dsp alignment coefficients from backup failed. File not found. Ensure file with exact module serial # is present. in form: {0}", userBackUp);
                RaiseWarningOccurred(new WarningEventArgs(Resource.H2Gateway_RestoreLocalCoefficientsFromBackup_Unable_to_restore_dsp_tilt_settings_from_backup__File_not_found__See_log_for_details_));
            }

            // Returning false lets the caller continue with normal validation.
            return coefficientsRestored;
        }

        /// <summary>
        /// Restores coefficients to attached module/chassis
        /// </summary>
        /// <param name="localTiltSettings">settings from disk</param>
        private void RestoreLocalCoefficients(DspTiltSettings localTiltSettings)
        {
            // restore from local settings to DSP Module
            PlotWeightA = localTiltSettings.PlotWeightA;
            // The property setters only stage values on this module. Nothing reaches the hardware
            // until SaveAll below.
            PlotWeightB = localTiltSettings.PlotWeightB;
            PlotWeightC = localTiltSettings.PlotWeightC;
            PlotWeightD = localTiltSettings.PlotWeightD;
            TestWeightA = localTiltSettings.TestWeightA;
            TestWeightB = localTiltSettings.TestWeightB;
            TestWeightC = localTiltSettings.TestWeightC;
            TestWeightD = localTiltSettings.TestWeightD;

            // The method waits up to 5000 ms for the save to finish.
            CommandHandler.WaitOnResult(ChassisTiltCommands.SaveAll(), false, 5000);
        }

        /// <summary>
        /// Backup user settings to programdata before modifying in memory
        /// </summary>
        /// <param name="settings">the settings to record</param>
        private bool BackupTiltSettingsToFile(DspTiltSettings settings)
        {
            // This uses the same naming rule as RestoreLocalCoefficientsFromBackup, so the base
            // file is the one that gets restored.
            string plotFile = Path.Combine(SettingsRoot, "dspAlignmentSetting");
            plotFile = plotFile + "_" + DspSerialNumber?.Trim() + ".xml";

            var index = 1;
            var userBackUp = plotFile;
            // A first backup is written straight to the base name.
            if (File.Exists(userBackUp))
            {
                var storedTiltSettings = DspTiltSettings.Deserialize(userBackUp);
                // This comparison uses ==, which means exact equality over all twenty values. Any
                // difference at all leads to a new numbered file.
                if (storedTiltSettings == settings)
                {
                    Logger.Info("Backup alignment settings file already exists and equivalant. not saving.");
                    return false;
                }
                else
                {
                    Logger.Warn("Backup alignment settings file already exists and different. saving again.");
                    // The search finds the first free suffix, for example
                    // dspAlignmentSetting_AB12_(1).xml, then _(2).xml. The base file keeps its
                    // original contents.
                    while (File.Exists(userBackUp))
                    {
                        userBackUp = Path.Combine(Path.GetDirectoryName(plotFile), Path.GetFileNameWithoutExtension(plotFile)) 
                            + $"_({index})" 
                            + ".xml";
                        ++index;
                    }
                }
            }

            Logger.InfoFormatted("Creating backup alignment settings file at {0}", userBackUp);

            // Serialize uses FileMode.Create, but userBackUp is either a new base file or a free
            // numbered name at this point.
            DspTiltSettings.Serialize(userBackUp, settings);
            return true;
        }
    }
}
