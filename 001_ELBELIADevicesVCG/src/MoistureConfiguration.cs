/*
 * Manages moisture curves for a grain gage. Curves are stored in one directory as files named
 * after the curve with an .xml or .m2m extension, and one curve is active on the device through
 * its MoistureCurveProvider. The constructor subscribes to the gage's Enabled event and Dispose
 * unsubscribes. On each enable that is not a reconnect, the active curve is read back from the
 * device and compared with the local file of the same name. Conflicts go to MoistureCurveConflict
 * handlers first; otherwise a valid local curve is pushed to the device, or both copies are saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;
using Resource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.VCG
{
    public class MoistureConfiguration : IMoistureCurveConfigurable, ICalibrationCycle
    {
        public MoistureConfiguration(IH2GrainGage h2GrainGage, string moistureCurveDirectory)
            : this(h2GrainGage, moistureCurveDirectory, null)
        {
        }

        public MoistureConfiguration(IH2GrainGage h2GrainGage, string moistureCurveDirectory, ICalibrator calibrator)
        {
            this.H2 = h2GrainGage;
            this.Logger = h2GrainGage.LoggerProvider.GetDeviceLogger(nameof(MoistureConfiguration));
            
            // A null or empty directory is rejected, so every later Path.Combine has a base
            // directory.
            if (string.IsNullOrEmpty(moistureCurveDirectory))
            {
                throw new ArgumentNullException("moistureCurveDirectory");
            }

            this.MoistureCurveDirectory = moistureCurveDirectory;
            this.Calibrator = calibrator;

            // The handler stays attached until Dispose, so the gage keeps this instance reachable
            // through its event until then.
            this.H2.Enabled += this.WhenDeviceIsEnabled;
        }

        #region Properties

        public IH2GrainGage H2 { get; }

        public IDeviceLogger Logger { get; }

        public string MoistureCurveDirectory { get; }

        public bool IsLinearCurveDevice => true;

        public string DisplayName => Resource.MoistureConfiguration_DisplayName_Moisture_Curves;

        public string SubTitle
        {
            // Stationary gages show no subtitle; all other types show the chamber-calibrations
            // subtitle.
            get { return this.H2.GrainGageType == GrainGageType.Stationary ? null : Resource.MoistureConfiguration_SubTitle__Chamber_Calibrations_; }
        }

        public ICalibrator Calibrator { get; set; }

        /// <summary>
        /// Reads the curve held by the device's MoistureCurve command; WhenDeviceIsEnabled checks
        /// it for null before validating.
        /// </summary>
        public MoistureCurve ActiveCurve => this.H2.Commands.MoistureCurve.MoistureCurve;

        public IDataSourceProperty MoistureDataSource => this.H2.MoistureDataSource;

        public IDeviceProperty MoistureProbeTemperatureProperty => this.H2.Commands.H2PlotData.ProbeTemperature;

        public IDeviceProperty MoistureVoltageProperty => this.H2.Commands.H2PlotData.MoistureVoltage;

        public void ActivateCurve(string curveName)
        {
            // GetCurve throws FileNotFoundException when neither file exists, and then nothing is
            // sent to the device.
            MoistureCurve curve = this.GetCurve(curveName);
            this.ActivateCurve(curve);
        }

        public void ActivateCurve(MoistureCurve curve)
        {
            IDeviceCommandResult result = this.CurveProvider.LoadMoistureCurve(curve);
            // Waits on the load command with a 5000 timeout; the outcome of the wait is not passed
            // back, unlike in RefreshActiveCurve.
            CommandHandler.Wait(result, true, 5000);
        }

        public void DeleteCurve(string curveName)
        {
            // Removes both file forms of the curve; a form that is not on disk is skipped.
            string path = Path.Combine(this.MoistureCurveDirectory, curveName + ".xml");
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            path = Path.Combine(this.MoistureCurveDirectory, curveName + ".m2m");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public IList<string> GetAvailableMoistureCurveNames()
        {
            var moistureCurveNames = new List<string>();
            if (!string.IsNullOrEmpty(this.MoistureCurveDirectory) && Directory.Exists(this.MoistureCurveDirectory))
            {
                moistureCurveNames.AddRange(Directory.EnumerateFiles(this.MoistureCurveDirectory, "*.xml")
                                                     .Select(Path.GetFileNameWithoutExtension));

                moistureCurveNames.AddRange(
                    Directory.EnumerateFiles(this.MoistureCurveDirectory, "*.m2m")
                             .Select(Path.GetFileNameWithoutExtension));

            }

            // A curve saved in both forms would be listed twice, so duplicates are removed; a
            // missing directory yields an empty list.
            return moistureCurveNames.Distinct().ToList();
        }

        public bool HasCurve(string curveName)
        {
            string xmlPath = Path.Combine(this.MoistureCurveDirectory, curveName + ".xml");
            string m2Path = Path.Combine(this.MoistureCurveDirectory, curveName + ".m2m");
            return File.Exists(xmlPath) || File.Exists(m2Path);
        }

        public MoistureCurve GetCurve(string curveName)
        {
            string xmlPath = Path.Combine(this.MoistureCurveDirectory, curveName + ".xml");
            string m2Path = Path.Combine(this.MoistureCurveDirectory, curveName + ".m2m");

            bool xmlFileExists = File.Exists(xmlPath);
            bool m2FileExists = File.Exists(m2Path);
            // When both forms exist, the file with the later last-write time wins and the other is
            // deleted, so reading a curve can change the directory. On equal times the .xml file
            // is kept.
            if (xmlFileExists && m2FileExists) //if both the files are there
            {
                if (File.GetLastWriteTime(m2Path) > File.GetLastWriteTime(xmlPath))
                {
                    File.Delete(xmlPath);
                    return MoistureCurve.Deserialize(m2Path);
                }

                File.Delete(m2Path); //Delete the m2 curve file
                return MoistureCurve.Deserialize(xmlPath);
            }
            
            if (m2FileExists)
            {
                return MoistureCurve.Deserialize(m2Path);
            }

            if (xmlFileExists)
            {
                return MoistureCurve.Deserialize(xmlPath);
            }

            // Reached only when neither form exists.
            throw new FileNotFoundException(string.Format(ELBELIA.Devices.VCG.Properties.Resources.MoistureConfiguration_GetCurve_The_moisture_curve___0___does_not_exist_, curveName));
        }

        #endregion

        #region Methods

        public IMoistureCurveProvider CurveProvider => this.H2.MoistureCurveProvider;

        /// <summary>
        /// Returns true only when CommandHandler.Wait reports Successful for the retrieve command
        /// within the 5000 timeout.
        /// </summary>
        public bool RefreshActiveCurve()
        {
            var result = this.CurveProvider.RetrieveMoistureCurve();
            if (CommandHandler.Wait(result, true, 5000) != CommandHandlerWaitResult.Successful)
            {
                return false;
            }

            return true;
        }
        
        public void RunCalibrationCycle()
        {
            this.H2.RunCalibrationCycle();
        }

        public void UpdateCurve(MoistureCurve moistureCurve)
        {
            // The extension comes from the curve itself. A file of the same name is overwritten
            // after an info log.
            string newCurvePath = Path.Combine(this.MoistureCurveDirectory, moistureCurve.Name + moistureCurve.Extension);
            if (File.Exists(newCurvePath))
            {
                this.H2.Logger.InfoFormatted("Overwritting moisture curve found at {0}", newCurvePath);
            }

            // Unless M2GrainModel is AllInvalid, an existing .xml copy counts as a previous
            // version. DeleteCurve then removes both the .xml and .m2m files of that name before
            // the new file is written.
            if (moistureCurve.M2GrainModel != GrainModel.AllInvalid)
            {
                string xmlPath = Path.Combine(this.MoistureCurveDirectory, moistureCurve.Name + ".xml");
                if (File.Exists(xmlPath))
                {
                    this.H2.Logger.InfoFormatted("Removing previous version of the moisture curve found at {0}", xmlPath);
                    this.DeleteCurve(moistureCurve.Name);
                }
            }

            MoistureCurve.Serialize(newCurvePath, moistureCurve);
        }

        #endregion

        public void Dispose()
        {
            this.H2.Enabled -= this.WhenDeviceIsEnabled;
        }

        private void WhenDeviceIsEnabled(object sender, EnabledEventArgs e)
        {
            // On a reconnect, or when the gage sets SkipSettingsRefresh, the device curve is not
            // read back or checked.
            if (e.IsReconnect)
            {
                this.Logger.Warn("Moisture curve refresh will be skipped because this is a reconnect");
                return;
            }

            if (this.H2.SkipSettingsRefresh)
            {
                this.Logger.Warn("Skipping moisture curve refresh due to explicit SkipSettingsRefresh");
                return;
            }

            // A failed read-back throws DeviceEnableException out of the Enabled event handler.
            if (!this.RefreshActiveCurve())
            {
                if (! e.IsReconnect)
                {
                    throw new DeviceEnableException(ELBELIA.Devices.VCG.Properties.Resources.MoistureConfiguration_WhenDeviceIsEnabled_Could_not_retrieve_moisture_curve___Possible_communiation_failure_);
                }
                else
                {
                    this.H2.Logger.Warn("Failed to refresh active moisture curve when device reconnected.");
                    return;
                }
            }

            this.Logger.Debug("Retrieved moisture curve upon device enable. Validating curve");

            // Validation runs only when the device reported a curve; with none, nothing is
            // compared or written.
            if (this.ActiveCurve != null)
            {
                this.ValidateMoistureCurve();
            }
        }

        /// <summary>
        /// Requires ActiveCurve to be non-null. With no local file of that name, the device curve
        /// is saved locally. With an identical local file, it only warns when the curve is invalid.
        /// With a different local file, the conflict is resolved below.
        /// </summary>
        protected void ValidateMoistureCurve()
        {
            if (this.HasCurve(this.ActiveCurve.Name))
            {
                var localCurve = this.GetCurve(this.ActiveCurve.Name);

                if (MoistureCurve.AreSame(localCurve, this.ActiveCurve))
                {
                    //the curves are identical.  If the curve is invalid then alert the user
                    this.Logger.Debug("The local curve matches the GrainGage curve");
                    if (localCurve.IsInvalid)
                    {
                        string errorMsg = MoistureCurve.GetErrorMessage(localCurve);
                        H2.NotifyWarningOccurred(new WarningEventArgs(
                           ELBELIA.Devices.VCG.Properties.Resources.MoistureConfiguration_ValidateMoistureCurve_Moisture_curve_is_invalid_and_needs_to_be_calibrated__ + errorMsg,
                           Resource.MoistureCurveError));
                    }

                    return;
                }

                this.Logger.Warn($"Moisture curve conflict for curve: {this.ActiveCurve.Name}\n\nActive GrainGage Curve:{this.ActiveCurve}\nLocal Stored Curve: {localCurve}");

                // The curves are different...need to make a decision
                var curveValidationArgs = new MoistureCurveConflictEventArgs(this.ActiveCurve, localCurve);
                // Subscribers see both curves and can set Handled to stop all automatic
                // resolution, including every file write.
                this.RaiseMoistureCurveConflict(curveValidationArgs);

                if (curveValidationArgs.Handled)
                {
                    return;
                }

                // An invalid device curve with a valid local copy is repaired by loading the local
                // curve into the device, and no files change.
                if (this.ActiveCurve.IsInvalid)
                {
                    //Automatically overwrite the CurveProvider curve with the local curve.
                    if (!localCurve.IsInvalid)
                    {
                        this.Logger.Warn(
                           "The GrainGage curve conflicted with the local curve, but the graingage curve was invalid.  Updating GrainGage using the local curve");
                        this.Logger.Info("Local Curve:\n" + localCurve);

                        this.ActivateCurve(localCurve);
                        
                        H2.NotifyWarningOccurred(new WarningEventArgs(string.Format(Resource.CorruptGrainGageCurveUpdated, localCurve.Name)));

                        return; //we are done
                    }
                    else
                    {
                        this.Logger.Error("Both the GrainGage curve and the local curve a corrupt");
                        //fall through;
                    }
                }

                // Otherwise the local copy is renamed with the current time in the current
                // culture, e.g. Wheat at 15:20 on 5 March becomes Wheat Mar-05 3PM. The local copy
                // is saved under that name, and the device curve is then written under its own
                // name, replacing the original local file.
                localCurve.Name = localCurve.Name + " " + DateTime.Now.ToString("MMM-dd htt");
                var error = new ErrorEventArgs(string.Format(Resource.MoistureCurveConflictMessageFormat, this.ActiveCurve.Name, localCurve.Name))
                               {
                                   Caption = Resource.MoistureCurveConflict,
                                   CanRetry = false,
                                   Abort = false,
                                   IsWarning = true
                               };

                // Raised as a non-retryable warning naming both curves, before either file is
                // written.
                H2.NotifyErrorOccurred(error);

                //Just write it to a new file
                this.UpdateCurve(localCurve);
            }

            //just write it to an available file
            this.UpdateCurve(this.ActiveCurve);
        }

        public bool ValidateCurveType(MoistureCurve moistureCurve)
        {
            // A SCiO curve fits only a SCiO sensor, and any other curve fits only a non-SCiO
            // sensor.
            if (moistureCurve.IsScio)
            {
                return H2.Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO;
            }

            return H2.Commands.SystemInfo.MoistureSensorType != MoistureSensorType.SCiO;
        }

        public event EventHandler<MoistureCurveConflictEventArgs> MoistureCurveConflict;

        /// <summary>
        /// Invoked synchronously, so handlers have set Handled by the time the caller reads it.
        /// </summary>
        protected virtual void RaiseMoistureCurveConflict(MoistureCurveConflictEventArgs e)
        {
            this.MoistureCurveConflict?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Carries the device curve (GgCurve) and the differing local curve to conflict handlers;
    /// Handled is the only member a handler can change.
    /// </summary>
    public class MoistureCurveConflictEventArgs
    {
        public MoistureCurve GgCurve { get; }
        public MoistureCurve LocalCurve { get; }

        public MoistureCurveConflictEventArgs(MoistureCurve ggCurve, MoistureCurve localCurve)
        {
            this.GgCurve = ggCurve;
            this.LocalCurve = localCurve;
        }

        public bool Handled { get; set; }
    }
}
