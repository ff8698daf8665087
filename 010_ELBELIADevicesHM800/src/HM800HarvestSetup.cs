/*
 * Prepares an HM800 grain gage for harvest: it checks whether a previous harvest can resume,
 * builds the moisture curve and weight type setup screens, and then applies what was chosen.
 * GetHarvestSetupScreens keeps the screen providers in fields so ConfigureHarvest can read the
 * user's choices afterwards and then clear them. ConfigureHarvest validates load cells, level
 * detects and cycle scripts, activates the moisture curve, saves its name in the map settings and
 * logs a settings snapshot. Logging that snapshot subscribes to the device's Tared event, so each
 * later tare logs the settings again until the view context leaves Harvest or the object is
 * disposed.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins.Services;
using Mvvm.Overlay.Notification;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELBELIA.Devices.HM800
{
    public class HM800HarvestSetup : IHarvestSetup, IDisposable
    {
        /// <summary>
        /// Map setting key holding the name of the last activated curve: CanResume reads it, and
        /// ConfigureHarvest reads it as a fallback and writes it after activating a curve.
        /// </summary>
        private const string LastCurveKey = "HM800_Last_Curve";
        private readonly IHMGrainGage _device;
        private readonly IMoistureCurveConfigurable _moistureCurveConfigurable;
        private readonly IApplicationServiceProvider _services;
        private readonly HM800DeviceLoaderBase _loader;
        /// <summary>
        /// Only passed on to the moisture curve setup screen.
        /// </summary>
        private readonly bool _isLeft;
        /// <summary>
        /// Set by GetHarvestSetupScreens, then read and reset to null by ConfigureHarvest; null
        /// means no screen was built since the last configure.
        /// </summary>
        private MoistureCurveSetupViewProvider _moistureCurveSetupViewProvider;
        private WeightTypeSetupViewProvider _weightTypeSetupViewProvider;

        #region ctor

        /// <summary>
        /// Only device and moistureCurveConfigurable are null-checked; services is used when
        /// logging and loader when checking scripts, so a null there fails only at that point.
        /// Subscribing to the static hub keeps this object reachable until Dispose removes the
        /// handler.
        /// </summary>
        public HM800HarvestSetup( IHMGrainGage device, IMoistureCurveConfigurable moistureCurveConfigurable, IApplicationServiceProvider services, HM800DeviceLoaderBase loader, bool isLeft = true)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (moistureCurveConfigurable == null) throw new ArgumentNullException("moistureCurveConfigurable");
            _device = device;
            _moistureCurveConfigurable = moistureCurveConfigurable;
            _services = services;
            _loader = loader;
            _isLeft = isLeft;
            ViewContextHub.CurrentViewContextChanged += WhenViewContextChanges;
        }

        /// <summary>
        /// Only leaving the Harvest context detaches the tare handler; every other transition
        /// leaves it attached.
        /// </summary>
        private void WhenViewContextChanges( object sender, ViewContextChangedEventArgs e )
        {
            if ( e.Previous == MelbevoViewContext.Harvest && _device != null)
            {
                _device.Tared -= WhenTared;
            }
        }

        #endregion

        #region IHarvestSetup

        /// <summary>
        /// With no "Moisture" data source this returns true at once. Otherwise it needs both a
        /// stored curve name and a curve that the configurable still returns for that name.
        /// </summary>
        public bool CanResume(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, out string failMessage)
        {
            if (payload.DataSources.Contains("Moisture"))
            {
                var lastCurve = mapSettingStore.GetSetting(LastCurveKey, s => s);
                if (string.IsNullOrEmpty(lastCurve))
                {
                    failMessage = ELBELIA.Alta.Properties.Resource.NoMoistureCurveAvailableError;
                    return false;
                }

                var curve = _moistureCurveConfigurable.GetCurve(lastCurve);
                if (curve == null)
                {
                    failMessage = ELBELIA.Alta.Properties.Resource.HarvestEnable_LastCurveNotAvailableErrorMessage;
                    return false;
                }
            }
            failMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// The checks run before any change is made, so a throw from the load cell, level detect or
        /// script checks leaves the active curve and the stored settings untouched.
        /// </summary>
        public void ConfigureHarvest( IMapSettingStore mapSettingStore, HarvestSetupPayload payload, Action<string> messageNotifier)
        {


            var classic = _device as Classic;
            if (classic != null)
            {
                var dev = classic.AnalogModule;
                // A Classic device must report exactly 3 load cells, whatever the collection mode.
                if (dev.LoadCellCount != 3)
                {
                    throw new InvalidOperationException(ELBELIA.Alta.Properties.Resource.BucketWeightCalibrationViewModel_BucketWeightCalibrationViewModel_The_load_cell_count_must_be_3_for_a_classic_device_);
                }
            }

            if (payload.CollectionMode == CollectionMode.Strip)
            {
                // Strip mode validates level detects except when the plot collector is a
                // WeightLevelH2Device.
                if (!(payload.PlotCollector is WeightLevelH2Device))
                {
                    var dev = _device as HM800Device;
                    if (dev != null)
                    {
                        dev.AnalogModule.ValidateLevelDetectsForStrip();
                    }
                }
            }
            //Check for scripts that are incompatible with subsampling
            ValidateCycleScripts(payload);

            if (payload.DataSources.Contains("Moisture"))
            {
                
                messageNotifier(ELBELIA.Alta.Properties.Resource.LoadingMoistureCurve);
                string moistureCurve;
                // A name picked on the setup screen wins over the stored one: if the screen holds
                // "Wheat" and the store holds "Corn", "Wheat" is activated and then saved.
                if (_moistureCurveSetupViewProvider != null && !string.IsNullOrEmpty(_moistureCurveSetupViewProvider.MoistureCurveName))
                {
                    moistureCurve = _moistureCurveSetupViewProvider.MoistureCurveName;
                } else
                {
                    moistureCurve = mapSettingStore.GetSetting(LastCurveKey, s => s);
                }
                if (string.IsNullOrEmpty(moistureCurve))
                {
                    throw new InvalidOperationException(ELBELIA.Alta.Properties.Resource.HarvestEnable_CurveNotConfiguredErrorMessage);
                }
                var curve = _moistureCurveConfigurable.GetCurve(moistureCurve);
                if (curve == null)
                {
                    throw new InvalidOperationException(ELBELIA.Alta.Properties.Resource.HarvestEnable_LastCurveNotAvailableErrorMessage);
                }
                _moistureCurveConfigurable.ActivateCurve(curve);
                // Saving after activation means the next CanResume looks up the curve that is
                // really active.
                mapSettingStore.SaveSetting(LastCurveKey, curve.Name);
            }


            // Without a weight screen, payload.RepetitiveWeight keeps whatever value it already
            // had.
            if ( _weightTypeSetupViewProvider != null)
            {
                payload.RepetitiveWeight = _weightTypeSetupViewProvider.RepetitiveWeight;
            }

            // Clearing the providers makes a later configure with no new screens fall back to the
            // stored curve name.
            _moistureCurveSetupViewProvider = null;
            _weightTypeSetupViewProvider = null;

            // The plot collector is logged here, not _device; if it is not an IHMGrainGage,
            // nothing is logged and no tare handler is attached.
            WriteSettingsToBackupLog(payload.PlotCollector as IHMGrainGage, "SETTINGS -> ");
        }

        /// <summary>
        /// Only an H2LegacyDevice with more than one subsample is checked. Strip mode checks
        /// Strip.py and Flush.py, Plot mode checks Plot.py, and each file only when the runner
        /// reports a cycle script of that type for argument 1.
        /// </summary>
        private void ValidateCycleScripts(HarvestSetupPayload payload)
        {
            var h2Device = payload.PlotCollector as H2LegacyDevice;
            if (h2Device != null && h2Device.MaxSubSampleCount > 1)
            {
                var scriptsPath = _loader.ScriptsPath;
                if (payload.CollectionMode == CollectionMode.Strip)
                {
                    if (h2Device.ScriptRunner.HasCycleScript(CycleScriptType.StripCollection, 1))
                    {
                        ScriptContainsSubSampleMessages(Path.Combine(scriptsPath, "Strip.py"));
                    }
                    if (h2Device.ScriptRunner.HasCycleScript(CycleScriptType.FlushCollection, 1))
                    {
                        ScriptContainsSubSampleMessages(Path.Combine(scriptsPath, "Flush.py"));
                    }
                }
                if (payload.CollectionMode == CollectionMode.Plot)
                {
                    if (h2Device.ScriptRunner.HasCycleScript(CycleScriptType.PlotCollection, 1))
                    {
                        ScriptContainsSubSampleMessages(Path.Combine(scriptsPath, "Plot.py"));
                    }
                }
            }
        }

        /// <summary>
        /// A single occurrence of either callback name is enough to pass. A missing file makes
        /// File.ReadAllText throw, which also stops ConfigureHarvest.
        /// </summary>
        private static void ScriptContainsSubSampleMessages(string scriptPath)
        {
            var scriptSubSamplingMessageChecker = new Regex(@"OnSubSampleStart|OnSubSampleComplete", RegexOptions.Compiled);
            var script = File.ReadAllText(scriptPath);
            var match = scriptSubSamplingMessageChecker.Match(script);
            if (!match.Success)
            {
                throw new InvalidOperationException(string.Format(ELBELIA.Alta.Properties.Resource.ScriptNotCompatibleSubSampling, Path.GetFileName(scriptPath)));
            }
        }

        /// <summary>
        /// Both early returns happen before the tare subscription, so without a backup log service
        /// nothing is logged on later tares either.
        /// </summary>
        private void WriteSettingsToBackupLog( IHMGrainGage gg, string prefix = "SETTINGS -> " )
        {
            var backupLog = _services.GetService<IBackupLog>();
            if (backupLog == null) return;

            if (gg == null) return;

            // Removing before adding keeps at most one subscription, however often this runs.
            _device.Tared -= WhenTared;
            _device.Tared += WhenTared;

            var builder = new StringBuilder();
            builder.Append(prefix);
            foreach ( var actuator in gg.Actuators )
            {
                var gateActuator = actuator as GateActuator;
                if ( gateActuator != null)
                {
                    // Virtual gates are left out. Real gates log their open state time and both
                    // transition times.
                    if (gateActuator.ActuatorType != ActuatorType.Virtual)
                        builder.AppendFormat("[{0} OST:{1} OTT:{2} CTT:{3}] ", gateActuator.Name, gateActuator.OpenStateTime, gateActuator.OpenTransitionTime, gateActuator.CloseTransitionTime);
                }
                else if (actuator is Actuator)
                {
                    //quickLaunchActuator
                    var ql = (Actuator)actuator;
                    // Any other Actuator logs only its open state time.
                    builder.AppendFormat("[{0} OST:{1}] ", actuator.Name, ql.OpenStateTime);
                }
            }
            AppendSettings(gg, builder);

            builder.AppendFormat("[Units:{0}]", DevicePropertyFormatter.DisplayUnits);
            // A failure anywhere below is logged together with the text built so far and shown to
            // the user. If it comes before LogData, nothing reaches the backup log.
            try
            {
                var infoisb = string.Empty;
                foreach ( var pc in gg.Info)
                {
                    foreach ( var pg in pc.PropertyGroups)
                    {
                        foreach ( var prop in pg.Properties)
                        {
                            // Each info property becomes "[Name:value unit] " in display units,
                            // where the string concatenation allocates a new string for each
                            // property.
                            infoisb += "[" + prop.Name + ":" + DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(prop) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(prop.DevicePropertyUnits) + "] ";
                        }
                    }
                }
                
                var curvesb = new StringBuilder();
                // All curve values come from the gage's own active curve; a missing active curve
                // throws into the catch below.
                curvesb.AppendFormat("[MoistureCurveName:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.Name);
                curvesb.AppendFormat("[MoisturCalibrationTemp:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.CalibrationTemperature);
                curvesb.AppendFormat("[MoistureTempCoeff:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.TemperatureCoefficient);
                curvesb.Append("POINTS->");
                foreach ( var pt in gg.MoistureCurveConfigurable.ActiveCurve.MoisturePoints)
                {
                    curvesb.AppendFormat(String.Format("[{0},{1}]", pt.Moisture, pt.Voltage));
                }
                var curve = curvesb.ToString();

                // The device logger gets the same content as three lines, while the backup log
                // gets it as one string.
                gg.Logger.InfoFormatted("Entering harvest on {0}: {1}", gg.Name, builder.ToString());
                gg.Logger.InfoFormatted("INFO -> {0}", infoisb);
                gg.Logger.InfoFormatted("MoistureCurve -> {0}", curve);

                builder.AppendFormat(" INFO -> {0}", infoisb);
                builder.AppendFormat("MOISTURECURVE -> {0}", curve);
                var str = builder.ToString();

                backupLog.LogData(new List<String>() { str });
                
                // Attached devices' settings go only to the device logger, not to the backup log.
                if (gg.AttachedDevices?.Count > 0)
                {
                    var attachedIsb = new StringBuilder();
                    foreach ( var attachedDevice in gg.AttachedDevices)
                    {
                        attachedIsb.AppendLine(attachedDevice.Name + " SETTINGS -> ");
                        AppendSettings(attachedDevice, attachedIsb);
                    }
                    gg.Logger.Info(attachedIsb.ToString());
                }
            }
            catch (Exception ex)
            {
                gg.Logger.ErrorFormatted("Failed to write settings to backup log: {0}", builder.ToString());
                gg.Logger.Error(ex);
                UserNotification.SendError(string.Format(ELBELIA.Alta.Properties.Resource.Failed_to_write_settings_to_backup_log___0_, ex.Message), ELBELIA.Alta.Properties.Resource.Backup_Log_Error);
            }
        }

        /// <summary>
        /// Skips every category and group named "Actuator", then writes each remaining setting as
        /// "[Name:value] " in display units, in the order the settings are listed.
        /// </summary>
        private static void AppendSettings(ISettingsProvider gg, StringBuilder sb)
        {
            var list = new List<IDeviceProperty>();
            foreach ( var pc in gg.Settings)
            {
                if (pc.CategoryName == "Actuator") continue;
                foreach ( var pg in pc.PropertyGroups)
                {
                    if (pg.GroupName == "Actuator") continue;
                    foreach ( var sprop in pg.Properties)
                    {
                        list.Add(sprop);
                    }
                }
            }
            
            foreach ( var prop in list )
            {
                sb.AppendFormat("[{0}:{1}] ", prop.Name, DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(prop));
            }
        }
        
        private void WhenTared(object sender, EventArgs e)
        {
            // Logs _device's settings under a different prefix, even if the first snapshot came
            // from another plot collector.
            WriteSettingsToBackupLog(_device, "Settings after Tare ->");
        }

        /// <summary>
        /// Each call builds new providers and overwrites the stored ones, so ConfigureHarvest reads
        /// only the latest screens.
        /// </summary>
        public IList<IHarvestSetupViewProvider> GetHarvestSetupScreens( IMapSettingStore mapSettingStore, HarvestSetupPayload payload, IApplicationServiceProvider applicationServiceProvider)
        {
            var list = new List<IHarvestSetupViewProvider>();
            
            if ( payload.DataSources.Contains("Moisture"))
            {
                //Need to store the screens as some of the Triggers are strictly linked to properties that do not convert well
                _moistureCurveSetupViewProvider = new MoistureCurveSetupViewProvider(_moistureCurveConfigurable, _isLeft, null);
                list.Add(_moistureCurveSetupViewProvider);
            }


            // Versions before 3.2 did not have repetitive weights, if they are on a map that already has a weight trait then please
            // keep it legacy, and do not show new harvest screen
            if ( _device.RepetitiveWeightSupported && applicationServiceProvider.GetService<IMapStorage>().GetTrait("Weight") == null)
            {
                _weightTypeSetupViewProvider = new WeightTypeSetupViewProvider();
                list.Add(_weightTypeSetupViewProvider);
            }

            return list;
        }
        #endregion

        /// <summary>
        /// Detaches both handlers, so the static hub no longer holds this object and tares no
        /// longer log.
        /// </summary>
        public void Dispose()
        {
            ViewContextHub.CurrentViewContextChanged -= WhenViewContextChanges;
            if (_device != null)
            {
                _device.Tared -= WhenTared;
            }
        }
    }
    /// <summary>
    /// Plain holder pairing a module with its current and new address byte.
    /// </summary>
    public class ModuleConfiguratation
    {
        public byte CurrentModuleAddress { get; set; }
        public byte NewModuleAddress { get; set; }
        public HM800Module Module { get; set; }
    }
}
