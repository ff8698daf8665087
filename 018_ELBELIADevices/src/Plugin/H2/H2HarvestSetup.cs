/*
 * Prepares an H2 grain gage for harvest by offering setup screens, checking whether a previous
 * harvest can resume, activating a moisture curve and logging the device's settings.
 * GetHarvestSetupScreens creates the moisture-curve and weight-type screen providers and keeps
 * them in fields. ConfigureHarvest then reads their choices, falls back to the curve name stored
 * under LastCurveKey, activates the curve, saves its name back and clears both providers.
 * WriteSettingsToBackupLog writes a settings snapshot and subscribes to the device's Tared event
 * so that each tare writes a fresh one. Leaving the Harvest view context, or calling Dispose,
 * removes that subscription.
 */
using GalaSoft.MvvmLight;
using ELBELIA.Alta;
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins.Services;
using Mvvm;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.IO;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Devices.Plugin.H2
{
    using System.Text;
    using ELBELIA.Alta.Properties;
    using Actuators;
    using DeviceProperties;

    public class H2HarvestSetup : IHarvestSetup, IDisposable
    {
        /// <summary>
        /// Map setting key holding the name of the last activated curve; CanResume and
        /// ConfigureHarvest read it, and ConfigureHarvest writes it after activation.
        /// </summary>
        const string LastCurveKey = "HM800_Last_Curve";
        private readonly IH2GrainGage _device;
        private readonly IApplicationServiceProvider _services;
        /// <summary>
        /// Set by GetHarvestSetupScreens, then read and cleared by ConfigureHarvest, so a curve
        /// picked on screen applies to the next ConfigureHarvest call only; null means no curve
        /// screen was offered.
        /// </summary>
        private MoistureCurveSetupViewProvider _moistureCurveSetupViewProvider;
        /// <summary>
        /// Same lifetime as the curve provider: set when the weight type screen is offered, and
        /// cleared after ConfigureHarvest copies its choice.
        /// </summary>
        private WeightTypeSetupViewProvider _weightTypeSetupViewProvider;

        private IMoistureCurveConfigurable MoistureCurveConfigurable { get { return _device.MoistureCurveConfigurable; } }

        /// <summary>
        /// Subscribes to a static event on ViewContextHub, which keeps this instance reachable
        /// until Dispose unsubscribes.
        /// </summary>
        public H2HarvestSetup(IH2GrainGage device, IApplicationServiceProvider services)
        {
            // Only device is checked; services is used later by WriteSettingsToBackupLog to look
            // up the backup log.
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            _device = device;
            _services = services;

            ViewContextHub.CurrentViewContextChanged += WhenViewContextChanges;
        }

        /// <summary>
        /// Runs on every view context change. When the previous context was Harvest, the Tared
        /// handler is dropped so tares outside harvest stop writing snapshots; the next
        /// WriteSettingsToBackupLog adds it again.
        /// </summary>
        void WhenViewContextChanges(object sender, ViewContextChangedEventArgs e)
        {
            if (e.Previous == MelbevoViewContext.Harvest)
            {
                if (_device != null)
                    _device.Tared -= WhenTared;
            }
        }

        /// <summary>
        /// Resume is refused only when Moisture is a data source and the stored curve name is
        /// empty, unknown to the device (GetCurve returns null) or backed by a missing file.
        /// Without Moisture the stored curve is not checked and failMessage is empty.
        /// </summary>
        public bool CanResume(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, out string failMessage)
        {
            if (payload.DataSources.Contains("Moisture"))
            {
                // The converter returns the stored string unchanged; a missing setting yields an
                // empty name, which the next check rejects.
                var lastCurveName = mapSettingStore.GetSetting<string>(LastCurveKey, s => s); //default no moisture curve
                if (string.IsNullOrEmpty(lastCurveName))
                {
                    failMessage = Resource.NoMoistureCurveAvailableError;
                    return false;
                }
                try
                {
                    var lastCurve = MoistureCurveConfigurable.GetCurve(lastCurveName);
                    if (lastCurve == null)
                    {
                        failMessage = Resource.HarvestEnable_LastCurveNotAvailableErrorMessage;
                        return false;
                    }
                }
                catch (FileNotFoundException)
                {
                    failMessage = Resource.HarvestEnable_LastCurveNotAvailableErrorMessage;
                    return false;
                }
            }

            failMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Steps run in this order: missing-data warnings, the loading message, curve resolution
        /// and activation, the repetitive weight copy, clearing the providers, and logging. A curve
        /// problem throws before LastCurveKey is saved.
        /// </summary>
        public void ConfigureHarvest(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, Action<string> messageNotifier)
        {
            string loadCurveMessage;
            bool noMoistureCurveData = false;
            bool noWeightData = false;

            if (payload.DataSources.Contains("Moisture"))
                loadCurveMessage = Resource.LoadingMoistureCurve;
            else
            {
                loadCurveMessage = Resource.H2HarvestSetup_ConfigureHarvest_Loading_Chamber_Calibration;
                // Without Moisture, moisture data counts as missing only when no curve screen was
                // offered; in subsample mode a chamber calibration screen exists, so this stays
                // false.
                noMoistureCurveData = _moistureCurveSetupViewProvider == null;
            }
            // Test weight is flagged as missing only when the device can measure it but TestWeight
            // was not selected.
            if(!payload.DataSources.Contains("TestWeight") && _device.TestWeightType != TestWeightType.Unavailable)
            {
                noWeightData = true;
            }
            // At most one warning is sent, from the first matching branch. Example: no curve
            // screen, TestWeight unselected on a device with test weight, and MoistureRequired set
            // to Never give the combined warning.
            if (noMoistureCurveData && noWeightData && _device.MoistureRequired == MoistureRequirementType.Never)
            {
                var msg = Resource.H2HarvestSetup_ConfigureHarvest_Moisture_and_Test_Weight_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Moisture_and_Test_Weight_are_selected_for_data_capture_via_Harvest_Setup_;
                var title = Resource.H2HarvestSetup_ConfigureHarvest_Missing_Data;
                UserNotification.SendWarning(msg, title);
            }
            else if (noWeightData && noWeightData && _device.MoistureRequired != MoistureRequirementType.Never)
            {
                var msg = Resource.H2HarvestSetup_ConfigureHarvest_Test_Weight_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Test_Weight_is_selected_for_data_capture_via_Harvest_Setup;
                var title = Resource.H2HarvestSetup_ConfigureHarvest_Missing_Data;
                UserNotification.SendWarning(msg, title);
            }
            else if (noMoistureCurveData && _device.MoistureRequired == MoistureRequirementType.Never)
            {
                var msg = Resource.H2HarvestSetup_ConfigureHarvest_Moisture_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Moisture_is_selected_for_data_capture_via_Harvest_Setup_;
                var title = Resource.H2HarvestSetup_ConfigureHarvest_Missing_Data;
                UserNotification.SendWarning(msg, title);
            }
            else if (noWeightData)
            {
                var msg = Resource.H2HarvestSetup_ConfigureHarvest_Test_Weight_data_will_not_be_collected__If_this_was_not_intended_please_exit_Harvest_and_ensure_Test_Weight_is_selected_for_data_capture_via_Harvest_Setup;
                var title = Resource.H2HarvestSetup_ConfigureHarvest_Missing_Data;
                UserNotification.SendWarning(msg, title);
            }

            // The loading message is sent before the curve lookup, so it appears even when
            // resolution then throws.
            messageNotifier(loadCurveMessage);

            // A name chosen on the setup screen wins; otherwise the name stored under LastCurveKey
            // is used.
            var curveName = !string.IsNullOrEmpty(_moistureCurveSetupViewProvider?.MoistureCurveName)
                ? _moistureCurveSetupViewProvider.MoistureCurveName
                : mapSettingStore.GetSetting<string>(LastCurveKey, s => s);

            // An empty name is an error only when Moisture is selected; otherwise the curve steps
            // below are skipped and no curve is activated.
            if (string.IsNullOrEmpty(curveName))
            {
                if (payload.DataSources.Contains("Moisture"))
                {
                    throw new InvalidOperationException(Resource.HarvestEnable_CurveNotConfiguredErrorMessage);
                }
            }
            // A named curve must exist and have a full chamber weight; values within 0.001 of zero
            // count as uncalibrated, so 0.0004 throws and 0.002 passes.
            if (!string.IsNullOrEmpty(curveName)) //Handling Scio
            {
                var curve = MoistureCurveConfigurable.GetCurve(curveName);
                if (curve == null)
                {
                    throw new InvalidOperationException(Resource.HarvestEnable_LastCurveNotAvailableErrorMessage);
                }
                if (Math.Abs(curve.FullChamberWeight) < 0.001)
                {
                    throw new Exception(Resource.H2HarvestSetup_ConfigureHarvest_Selected_chamber_calibration_is_not_calibrated__Please_run_a_chamber_calibration_routine_before_entering_harvest_);
                }

                // Sensor checks run only when moisture was not flagged as missing. They send
                // errors or warnings but never stop activation.
                if (!noMoistureCurveData)
                {
                    // A SCiO curve without a SCiO sensor, or a non-SCiO curve with one, reports an
                    // error; a non-SCiO curve with an M2 model but zero offset gets a warning.
                    if (curve.IsScio && _device.Commands.SystemInfo.MoistureSensorType != MoistureSensorType.SCiO)
                    {
                        var title = Resource.Missing_SCiO_NIR_Sensor;
                        var msg = Resource.The_selected_chamber_calibration_is_intended_for_a_SCiO_NIR_sensor__but_no_SCiO_NIR_sensor_is_connected__Moisture_data_will_not_be_collected_;
                        UserNotification.SendError(msg, title);
                    }
                    else if (!curve.IsScio && _device.Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO)
                    {
                        var title = Resource.Sensor_Type_Mismatch;
                        var msg = Resource.The_selected_chamber_calibration_is_intended_for_a_AllaLix_moisture_sensor__but_a_SCiO_NIR_sensor_is_connected__Ensure_that_you_are_using_a_SCiO_NIR_chamber_calibration_to_collection_NIR_data_;
                        UserNotification.SendError(msg, title);

                    }
                    else if (!curve.IsScio && curve.M2GrainModel != GrainModel.NotConfigured && curve.M2Offset == 0)
                    {
                        var title = Resource.H2HarvestSetup_ConfigureHarvest_Uncalibrated_H2_Moisture_2_0;
                        var msg = Resource.H2HarvestSetup_ConfigureHarvest_The_selected_curve_is_configured_to_use_the_H2_Moisture_2_0_model_but_has_not_been_calibrated__Moisture_data_may_be_inaccurate_until_a_calibration_is_performed_;
                        UserNotification.SendWarning(msg, title);
                    }
                }

                // The name is saved only after activation, so a later CanResume checks this same
                // curve.
                MoistureCurveConfigurable.ActivateCurve(curve);
                mapSettingStore.SaveSetting(LastCurveKey, curve.Name);
            }

            // Without the weight type screen, the payload keeps its existing RepetitiveWeight
            // value.
            if (_weightTypeSetupViewProvider != null)
            {
                payload.RepetitiveWeight = _weightTypeSetupViewProvider.RepetitiveWeight;
            }

            // A later ConfigureHarvest without new screens ignores the stale choices and falls
            // back to the stored curve name.
            _moistureCurveSetupViewProvider = null;
            _weightTypeSetupViewProvider = null;

            // A PlotCollector that is not an IHMGrainGage becomes null, and the logging method
            // then returns without writing or subscribing.
            WriteSettingsToBackupLog(payload.PlotCollector as IHMGrainGage);
        }

        /// <summary>
        /// Builds one line from actuator timings, non-actuator settings, display units, device info
        /// and active curve data. It logs the parts to the device logger, writes the whole line to
        /// the backup log, and then logs the settings of any attachments.
        /// </summary>
        private void WriteSettingsToBackupLog(IHMGrainGage gg, string prefix = "SETTINGS -> ")
        {
            var backupLog = _services.GetService<IBackupLog>();
            if (backupLog == null)
                return;

            if (gg == null)
                return;

            // Removing before adding keeps a single subscription however often this runs;
            // otherwise each harvest entry or tare would add another handler and repeat the log
            // writes.
            _device.Tared -= WhenTared;
            _device.Tared += WhenTared;

            var settings = new StringBuilder();
            settings.Append(prefix);

            // Only IVCGActuator instances with a configured type are written, each with its open
            // state, open transition and close transition times.
            foreach (var actuator in gg.Actuators)
            {
                var vcActuator = actuator as IVCGActuator;
                if (vcActuator != null && vcActuator.ActuatorType != ActuatorType.NotConfigured)
                {
                    settings.AppendFormat("[{0} OST:{1} OTT:{2} CTT:{3}] ", actuator.Name,
                        vcActuator.OpenStateTime, vcActuator.OpenTransitionTime, vcActuator.CloseTransitionTime);
                }
            }

            // Categories and groups named Actuator are skipped; every other property is collected
            // in order.
            var properties = new List<IDeviceProperty>();
            foreach (var settingsContainer in gg.Settings)
            {
                if (settingsContainer.CategoryName == "Actuator")
                {
                    //We don't need actuator settings
                    continue;
                }
                foreach (var settingsGroup in settingsContainer.PropertyGroups)
                {
                    if (settingsGroup.GroupName == "Actuator")
                    {
                        //We don't need actuator settings
                        continue;
                    }
                    foreach (var property in settingsGroup.Properties)
                    {
                        properties.Add(property);
                    }
                }
            }

            foreach (var setting in properties)
            {
                settings.AppendFormat("[{0}:{1}] ", setting.Name, setting.GetConvertedValueAsStringInDisplayUnits());
            }

            settings.AppendFormat("[Units:{0}]", DevicePropertyFormatter.DisplayUnits);

            // Any exception from here on is caught. The settings built so far are logged as an
            // error and the user is notified, and nothing is rethrown to the caller.
            try
            {
                // Write to log
                string info = String.Empty;
                foreach (var infoContainer in gg.Info)
                {
                    foreach (var infoGroup in infoContainer.PropertyGroups)
                    {
                        foreach (var property in infoGroup.Properties)
                        {
                            // Each info property carries its display value followed by its short
                            // display unit.
                            info += $"[{property.Name}:{property.GetConvertedValueAsStringInDisplayUnits()} {property.DevicePropertyUnits.ConvertToDisplayUnitsShort()}] ";
                        }
                    }
                }

                StringBuilder moistureCurveData = new StringBuilder();
                // With no active curve, only a disabled marker is written in place of the curve
                // data.
                if (gg.MoistureCurveConfigurable.ActiveCurve != null)
                {
                    moistureCurveData.AppendFormat("[MoistureCurveName:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.Name);
                    moistureCurveData.AppendFormat("[MoisturCalibrationTemp:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.CalibrationTemperature);
                    moistureCurveData.AppendFormat("[MoistureTempCoeff:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.TemperatureCoefficient);
                    moistureCurveData.AppendFormat("[EffectiveChamberVolume:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.EffectiveCupVolume);
                    moistureCurveData.AppendFormat("[ChamberInsertCount:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.ChamberInsertsCount);
                    moistureCurveData.AppendFormat("[M2GrainType:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.M2GrainModel);
                    moistureCurveData.AppendFormat("[M2CalibrationOffset:{0}]", gg.MoistureCurveConfigurable.ActiveCurve.M2Offset);
                    if (gg.MoistureCurveConfigurable.ActiveCurve.ConstituentOffsets != null)
                    {
                        foreach (var offset in gg.MoistureCurveConfigurable.ActiveCurve.ConstituentOffsets)
                        {
                            // Offsets keep at most three decimals, so 1.23456 is written as 1.235.
                            moistureCurveData.Append($"[ScioOffset{offset.Key}:{offset.Value:0.###}]");
                        }
                    }
                    moistureCurveData.Append($@"POINTS->");
                    foreach (var point in gg.MoistureCurveConfigurable.ActiveCurve.MoisturePoints)
                    {
                        // Each point is written as [moisture,voltage].
                        moistureCurveData.AppendFormat($@"[{point.Moisture},{point.Voltage}]");
                    }
                }
                else
                {
                    moistureCurveData.AppendFormat("[MoistureCurveName:{0}]", "Moisture Curve Disabled");
                }
                var moistureCurve = moistureCurveData.ToString();
                // The device logger receives settings, info and curve as three entries; the backup
                // log receives them joined into one string.
                gg.Logger.InfoFormatted("Entering harvest on {0}: {1}", gg.Name, settings.ToString());
                gg.Logger.InfoFormatted("INFO -> {0}", info);
                gg.Logger.InfoFormatted("MoistureCurve -> {0}", moistureCurve);
                settings.AppendFormat(" INFO -> {0}", info);
                settings.AppendFormat("MOISTURECURVE -> {0}", moistureCurve);
                string logData = settings.ToString();
                backupLog.LogData(new[] { logData });

                // Attachment settings go only to the device logger, as one block per attachment.
                if (gg.AttachedDevices?.Count > 0)
                {
                    StringBuilder attachmentData = new StringBuilder();
                    attachmentData.AppendLine();
                    foreach (IPlotCollectorAttachment attachment in gg.AttachedDevices)
                    {
                        attachmentData.AppendLine(attachment.Name + " SETTINGS -> ");
                        AppendSettings(attachment, attachmentData);
                    }

                    gg.Logger.Info(attachmentData.ToString());
                }
            }
            catch (Exception ex)
            {
                gg.Logger.ErrorFormatted("Failed to write settings to backup log: {0}", settings.ToString());
                gg.Logger.Error(ex);
                UserNotification.SendError(string.Format(Resource.Failed_to_write_settings_to_backup_log___0_, ex.Message), Resource.Backup_Log_Error);
            }
        }

        /// <summary>
        /// Applies the same Actuator filtering as the settings part of WriteSettingsToBackupLog,
        /// appending each remaining property as [name:value] in display units.
        /// </summary>
        static void AppendSettings(ISettingsProvider gg, StringBuilder sb)
        {
            var properties = new List<IDeviceProperty>();
            foreach (var settingsContainer in gg.Settings)
            {
                if (settingsContainer.CategoryName == "Actuator")
                {
                    //We don't need actuator settings
                    continue;
                }
                foreach (var settingsGroup in settingsContainer.PropertyGroups)
                {
                    if (settingsGroup.GroupName == "Actuator")
                    {
                        //We don't need actuator settings
                        continue;
                    }
                    foreach (var property in settingsGroup.Properties)
                    {
                        properties.Add(property);
                    }
                }
            }

            foreach (var setting in properties)
            {
                sb.AppendFormat("[{0}:{1}] ", setting.Name, setting.GetConvertedValueAsStringInDisplayUnits());
            }
        }

        /// <summary>
        /// After each tare while subscribed, logs a new snapshot for this device under a different
        /// prefix.
        /// </summary>
        void WhenTared(object sender, EventArgs e)
        {
            WriteSettingsToBackupLog(_device, "Settings after Tare ->");
        }

        /// <summary>
        /// Each call creates new providers and replaces earlier ones. The curve screen appears when
        /// Moisture is selected, or in subsample mode with a chamber calibration title; the weight
        /// screen needs repetitive weight support and no Weight trait in the map.
        /// </summary>
        public IList<IHarvestSetupViewProvider> GetHarvestSetupScreens(IMapSettingStore mapSettingStore, HarvestSetupPayload payload, IApplicationServiceProvider applicationServiceProvider)
        {
            var toReturn = new List<IHarvestSetupViewProvider>();

            if (payload.DataSources.Contains("Moisture"))
                _moistureCurveSetupViewProvider = new MoistureCurveSetupViewProvider(MoistureCurveConfigurable, true, null);
            else if(payload.CollectionMode == CollectionMode.Subsample)
                _moistureCurveSetupViewProvider = new MoistureCurveSetupViewProvider(MoistureCurveConfigurable, true, Resource.H2HarvestSetup_GetHarvestSetupScreens_Select_Chamber_Calibration);
            if (_moistureCurveSetupViewProvider != null)
            {
                toReturn.Add(_moistureCurveSetupViewProvider);
            }

            if (_device.RepetitiveWeightSupported && applicationServiceProvider.GetService<IMapStorage>().GetTrait("Weight") == null)
            {
                _weightTypeSetupViewProvider = new WeightTypeSetupViewProvider();
                toReturn.Add(_weightTypeSetupViewProvider);
            }

            return toReturn;
        }

        /// <summary>
        /// Detaches from both the static view context event and the device's Tared event.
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
}
