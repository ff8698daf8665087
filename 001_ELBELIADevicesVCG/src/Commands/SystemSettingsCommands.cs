/*
 * Reads and writes the grain gage system settings over SDO and keeps the exposed settings in step
 * with the gage type. The constructor registers each setting once. ProcessSdoReply decodes each
 * reply as a 4-byte little-endian value, pushes it into the matching setting and then completes
 * the command. Unless ConfirmTypeChange is false, writes at subindex 0 are diverted into a
 * confirmation prompt on a background task. If the user does not abort, the type change runs: it
 * suppresses the heartbeat timeout, saves settings, waits for the module reset and then disables
 * the device. When the type changes, OnGrainGageTypeChanged unregisters the type-dependent
 * settings and re-registers those that suit the new type.
 */
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ELBELIA.Devices.VCG.Commands
{

    public class SystemSettingsCommands : SDOCommand<IVCGDevice, Sdo.SystemSettings>, IGrainGageTypeMonitor
    {
        /// <summary>
        /// Holds the most recent earlier value of GrainGageType that differed from the new one. It
        /// is used to roll the setting back when the user aborts a type change.
        /// </summary>
        private GrainGageType _previousType;

        /// <summary>
        /// When false, subindex 0 writes skip the confirmation prompt and go straight to the base
        /// SDO write.
        /// </summary>
        internal bool ConfirmTypeChange { get; set; } = true;

        public SystemSettingsCommands(IVCGDevice grainGageDevice)
            : base(20791, 7, grainGageDevice)
        {
            GrainGageType = RegisterSetting<GrainGageType, int>(Sdo.SystemSettings.GrainGageSystemType, nameof(GrainGageType), Resources.SystemSettingsCommands_SystemSettingsCommands_GrainGage_Type, Resources.SystemSettingsCommands_SystemSettingsCommands_The_type_of_GrainGage, VCGPropertyGroups.SystemSettings, false, new GrainGageTypeValidator(), new EnumPickListValueFormatter<GrainGageType>(ToDisplay, ShouldDisplay));

            // The diagnostic grouping and the change tracking that fills _previousType are
            // attached only when registration produced a setting.
            if (GrainGageType != null)
            {
                GrainGageType.AsDiagnostic(VCGPropertyGroups.SystemDiagnosticsGroup);
                GrainGageType.ValueReceived += OnGrainGageTypeChanged;
            }

            // Valid values run from 1 to 20. The setting is advanced unless the device is Classic
            // or Single.
            MaxSubCycleCount = RegisterSetting<int>(
                Sdo.SystemSettings.MaxSubSampleCount,
                nameof(MaxSubCycleCount),
                Resource.H2Device_Max_SubSample_Count,
                Resource.Max_SubSample_Description,
                VCGPropertyGroups.SystemSettings,
                null,
                grainGageDevice.GrainGageType != Devices.VCG.GrainGageType.Classic && grainGageDevice.GrainGageType != Devices.VCG.GrainGageType.Single,
                new NumericPropertyValueValidator(1, 20),
                null,
                null,
                1);

            HaltOnTareWarning = RegisterSetting<bool>(Sdo.SystemSettings.HaltOnTareWarning, nameof(HaltOnTareWarning), Resource.HaltOnTareWarning, Resource.HaltOnTareWarning_Description, VCGPropertyGroups.SystemSettings, isAdvanced: true, valueFormatter: new YesNoBooleanFormatter());

            HaltOnLimitSwitchTimeout = RegisterSetting<bool>(Sdo.SystemSettings.HaltOnLimitSwitchTimeout, nameof(HaltOnLimitSwitchTimeout), Resource.HaltOnLimitSwitchTimeout, Resource.HaltOnLimitSwitchTimeout_Description, VCGPropertyGroups.SystemSettings, isAdvanced: true, valueFormatter: new YesNoBooleanFormatter());

            // Insert count accepts 0 to 3. It is also shown as chamber info and as a test-weight
            // diagnostic.
            InsertCount = RegisterSetting<int>(Sdo.SystemSettings.InsertCount, nameof(InsertCount), Resource.Insert_Count_DisplayName, Resource.The_number_of_inserts_present_in_the_chamber_Description, null, null, false, new NumericPropertyValueValidator(0,3)).AsInfo(ReservedPropertyGroupings.ChamberInfoGrouping).AsDiagnostic(ReservedPropertyGroupings.TestWeightCategory);

            DspBoardType = RegisterProperty<int>(Sdo.SystemSettings.DspBoardType, nameof(DspBoardType),
                Resources.SystemSettingsCommands_SystemSettingsCommands_DSP_Board_Type)?.AsInfo();
            
            OverrideThreshold = RegisterSetting<bool>(Sdo.SystemSettings.OverrideThreshold, nameof(OverrideThreshold),
                    Resources.SystemSettingsCommands_SystemSettingsCommands_Override_Threshold,
                    Resources.SystemSettingsCommands_SystemSettingsCommands_Bypass_the_minimum_weight_threshold_check_on_the_first_subcycle_of_each_cycle__This_allows_for_capturing_moisture_and_test_weight_data_in_low_yielding_plots_at_the_risk_of_reduced_data_quality_,
                    VCGPropertyGroups.SystemSettings);
            // OverrideThreshold is flagged advanced after registration rather than through the
            // registration call.
            OverrideThreshold.Advanced = true;

            // The mode is written as a 4-byte little-endian int. The pick-list formatter throws
            // for any value other than NormallyOpen or NormallyClosed.
            IsolationGateMode = RegisterSetting<IsolationGateMode>(Sdo.SystemSettings.IsolationGateMode, nameof(IsolationGateMode),
                Resources.SystemSettingsCommands_SystemSettingsCommands_Isolation_Gate_Mode, Resources.SystemSettingsCommands_SystemSettingsCommands_Isolation_Gate_Mode_Description, VCGPropertyGroups.SystemSettings, v => EndianAwareBitConverter.GetBytes((int)v, Endianness.LittleEndian), valueFormatter: new EnumPickListValueFormatter<IsolationGateMode>(mode =>
                {
                    switch (mode)
                    {
                        case Devices.VCG.IsolationGateMode.NormallyOpen:
                            return Resources.SystemSettingsCommands_SystemSettingsCommands_Normally_Open;
                        case Devices.VCG.IsolationGateMode.NormallyClosed:
                            return
                                Resources.SystemSettingsCommands_SystemSettingsCommands_Normally_Closed;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                    }
                }));

            AutoTareCheckDisabled = RegisterSetting<bool>(Sdo.SystemSettings.AutoTareCheckDisabled, nameof(AutoTareCheckDisabled),
                Resources.AutoTareCheckDisabled, Resources.DisableTheAutoTareCheckThatOccursOnTheModuleWhenExecutingCycleDefaultFalse, VCGPropertyGroups.SystemSettings, isAdvanced: true);

            AutoTareWeightEnabled = RegisterSetting<bool>(Sdo.SystemSettings.AutoTareWeightEnabled, nameof(AutoTareWeightEnabled),
                Resource.AutoTareWeight, Resource.WeightAutoTareEnabled_Description, VCGPropertyGroups.SystemSettings, isAdvanced: true);

        }

        private void OnGrainGageTypeChanged(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // A null previous value or an unchanged value leaves _previousType untouched, so it
            // keeps the last real prior type.
            if (e.Previous != null && e.Previous != e.Value)
            {
                _previousType = (GrainGageType)e.Previous;
            }
        }

        protected override DeviceCommandResult ExecuteSdoWrite(short sdoIndex, byte subIndex, byte[] data, int? timeout = null)
        {
            // Only subindex 0 writes are intercepted, and only while ConfirmTypeChange is true.
            // All other writes follow the normal base path.
            if (subIndex != 0 || !ConfirmTypeChange)
            {
                return base.ExecuteSdoWrite(sdoIndex, subIndex, data, timeout);
            }
            return ConfirmGrainGageTypeChange(sdoIndex, subIndex, data);
        }

        private DeviceCommandResult ConfirmGrainGageTypeChange(short sdoIndex, byte subIndex, byte[] data)
        {
            // The result is returned at once with ErrorDecisionPending set. The background task
            // completes it or hands it on, and clears the pending flag.
            DeviceCommandResult result = new DeviceCommandResult(CommandKey) { ErrorDecisionPending = true };
            Logger.Debug($"Intercepting GrainGage type change command before it sends");
            Task.Run(() =>
            {
                var ev = new ErrorEventArgs(Resources.SystemSettingsCommands_ConfirmGrainGageTypeChange_Changing_the_GrainGage_type_will_cause_the_graingage_to_reset_to_factory_settings_and_require_recalibration___Do_you_want_to_continue_)
                {
                    IgnoreText = Resources.SystemSettingsCommands_ConfirmGrainGageTypeChange_Reset,
                    AbortText = Resource.Cancel,
                    CanRetry = false,
                    CanAbort = true,
                    IsWarning = true
                };
                ((IVCGCommunication)Device).NotifyErrorOccurred(ev);
                // Abort is read right after NotifyErrorOccurred returns, so the user's decision
                // must already be set on the event args by then.
                if (ev.Abort)
                {
                    // The local setting is reverted only when an earlier type is known. Otherwise
                    // it keeps the value the user tried to set.
                    if (_previousType != Devices.VCG.GrainGageType.Unknown)
                    {
                        GrainGageType.SetValue(_previousType);
                    }

                    CompleteCommand(false);
                    result.Complete(false);
                    result.ErrorDecisionPending = false;
                    return;
                }
                // Continuing runs the type change with an 8000 ms write timeout.
                ExecuteGrainGageTypeChange(sdoIndex, subIndex, data, 8000, result);
            });
            return result;
        }

        private void ExecuteGrainGageTypeChange(short sdoIndex, byte subIndex, byte[] data, int timeout, DeviceCommandResult result)
        {
            // The heartbeat timeout is suppressed while the module resets, and the finally block
            // turns it back on.
            var heartbeatCommands = ((IVCGCommunication)Device).CommandRegistry.Get<HeartbeatCommands>();
            heartbeatCommands.SuppressHeartbeatTimeout = true;
            try
            {
                // Actuator names go back to their defaults before settings are persisted, so the
                // saved settings hold the default names.
                foreach (var actuatorCommandse in Device.VcgCommands.ActuatorCommands.Commands)
                {
                    actuatorCommandse.RestoreDefaultActuatorName();
                }

                Logger.Debug($"Saving settings prior to graingage type change");
                (Device as H2GrainGage)?.PersistSettings(false);
                Logger.Debug($"Sending GrainGage type change command");
                var cmd = base.ExecuteSdoWrite(sdoIndex, subIndex, data, timeout);

                Logger.Debug($"Awaiting module reset");
                // Waits up to the write timeout plus 5000 ms, which is 13000 ms for the 8000 ms
                // timeout passed by the confirmation path.
                cmd.Wait(true, timeout + 5000);

                // A failed write is only logged. It still falls through to disabling the device
                // below.
                if (cmd.Exception != null)
                {
                    Logger.Warn("GrainGage type command failed", cmd.Exception);
                }

                // On success, the device raises a disabled event whose message names the new type.
                // Otherwise it is simply disabled.
                if (Device is Device d && cmd.CompletedSuccessfully)
                {
                    d.RaiseDeviceDisabled(new DisabledEventArgs(d, string.Format(Resources.SystemSettingsCommands_ExecuteGrainGageTypeChange_GrainGage_type_changed_to__0__which_required_a_module_reset, GrainGageType.Value), true, false));
                }
                else
                {
                    ((IEnableable)Device).Disable(true);
                }

                result.Complete(false);
            }
            finally
            {
                heartbeatCommands.SuppressHeartbeatTimeout = false;
                result.ErrorDecisionPending = false;
                result.Dispose();
            }
        }

        public DeviceSetting<GrainGageType> GrainGageType { get; }
        public DeviceSetting<bool> HaltOnTareWarning { get; }
        public DeviceSetting<bool> HaltOnLimitSwitchTimeout { get; }
        public DeviceSetting<int> MaxSubCycleCount { get; }
        public DeviceProperty<int> DspBoardType { get; }
        public DeviceSetting<int> InsertCount { get; }
        public DeviceSetting<bool> OverrideThreshold { get; }

        public DeviceSetting<bool> AutoTareCheckDisabled { get; }

        public DeviceSetting<IsolationGateMode> IsolationGateMode { get; }

        public DeviceSetting<bool> AutoTareWeightEnabled { get; }


        /// <summary>
        /// Keeps Unknown out of the type pick list.
        /// </summary>
        private bool ShouldDisplay(GrainGageType arg) =>
            arg != Devices.VCG.GrainGageType.Unknown;

        private string ToDisplay(GrainGageType arg)
        {
            // Every defined type maps to a display string. Any other value throws.
            switch (arg)
            {
                case Devices.VCG.GrainGageType.Unknown:
                    return arg.ToString();
                case Devices.VCG.GrainGageType.Classic:
                    return Resources.Classic;
                case Devices.VCG.GrainGageType.Single:
                    return Resource.Single;
                case Devices.VCG.GrainGageType.Twin:
                    return Resource.Twin;
                case Devices.VCG.GrainGageType.Triple:
                    return Resource.Triple;
                case Devices.VCG.GrainGageType.Stationary:
                    return Resources.Stationary;
                case Devices.VCG.GrainGageType.ELWS:
                    return Resources.Entry_Level_Weigh_System;
                case Devices.VCG.GrainGageType.Generic:
                    return Resource.H2Generic_DeviceDisplayName;
                default:
                    throw new ArgumentOutOfRangeException(nameof(arg), arg, null);
            }
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            CanData data = args.Data;
            // Every reply is read as a 4-byte little-endian int from the start of the payload, for
            // example bytes 01 00 00 00 give 1.
            int setting = EndianAwareBitConverter.ToInt32(data.Data, 0, Endianness.LittleEndian);
            switch ((Sdo.SystemSettings)data.SubIndex)
            {
                case Sdo.SystemSettings.GrainGageSystemType:
                    // Undefined or Unknown types are reported and the device is disabled. The
                    // early return leaves the reply unhandled and the command uncompleted.
                    if (!Enum.IsDefined(typeof(GrainGageType), setting) || setting == (int)Devices.VCG.GrainGageType.Unknown)
                    {
                        ((IVCGCommunication)Device).NotifyErrorOccurred(new ErrorEventArgs(string.Format(Resources.GrainGageTypeValidator_ValidateValue_The_GrainGage_type__0__is_currently_not_supported_in_this_version_, Convert.ToInt32(setting))));
                        ((IEnableable)Device).Disable();
                        return;
                    }
                    GrainGageType.TrySetValue((GrainGageType)setting);
                    break;
                case Sdo.SystemSettings.MaxSubSampleCount:
                    MaxSubCycleCount.TrySetValue(setting, true);
                    break;
                case Sdo.SystemSettings.HaltOnLimitSwitchTimeout:
                    // The two halt flags use setting >= 1, while the other boolean settings use !=
                    // 0. A value of -1 therefore reads as false here but as true for
                    // OverrideThreshold.
                    HaltOnLimitSwitchTimeout.TrySetValue(setting >= 1, true);
                    break;
                case Sdo.SystemSettings.HaltOnTareWarning:
                    HaltOnTareWarning.TrySetValue(setting >= 1, true);
                    break;
                case Sdo.SystemSettings.DspBoardType:
                    DspBoardType.TrySetValue(setting, true);
                    // A positive DSP board type on a non-Stationary H2 gage marks actuators 5 and
                    // 6 as connected, then recomputes the connected actuator set.
                    if (DspBoardType.Value > 0 && GrainGageType.Value != Devices.VCG.GrainGageType.Stationary && Device is IH2GrainGage)
                    {
                        foreach (var actCmd in Device.VcgCommands.ActuatorCommands.Commands.Where(a => a.AbsoluteActuatorNumber == 5 || a.AbsoluteActuatorNumber == 6))
                        {
                            actCmd.InvalidateConnected(true);
                        }
                        Device.VcgCommands.ActuatorCommands.InvalidateConnectedActuators();
                    }

                    break;
                case Sdo.SystemSettings.InsertCount:
                    InsertCount.TrySetValue(setting, true);
                    break;
                case Sdo.SystemSettings.OverrideThreshold:
                    OverrideThreshold.TrySetValue(setting != 0, true);
                    break;
                case Sdo.SystemSettings.AutoTareCheckDisabled:
                    AutoTareCheckDisabled.TrySetValue(setting != 0, true);
                    break;
                case Sdo.SystemSettings.IsolationGateMode:
                    IsolationGateMode.TrySetValue((IsolationGateMode) setting, true);
                    break;
                case Sdo.SystemSettings.AutoTareWeightEnabled:
                    AutoTareWeightEnabled.TrySetValue(setting != 0, true);
                    break;
                default:
                    // An unrecognised subindex throws, so such a reply is never marked handled.
                    throw new ArgumentOutOfRangeException();
            }

            // The reply is marked handled and the pending command completed only after a
            // recognised setting was applied.
            args.Handled = true;
            CompleteCommand();
        }

        private void ResetGrainGageSettings()
        {
            // This is a hard cast: a device that is not a ComponentContainer throws here, and only
            // a null device reaches the early return.
            var cc = (ComponentContainer)Device;
            if (cc == null)
                return;
            // Removes the three settings whose visibility depends on the gage type, so the caller
            // can re-register only the ones that apply.
            cc.UnregisterSetting(MaxSubCycleCount);
            cc.UnregisterSetting(HaltOnLimitSwitchTimeout);
            cc.UnregisterSetting(InsertCount);
        }

        /// <summary>
        /// Runs on every type change. It first clears the type-dependent settings, then rebuilds
        /// them from e.NewValue.
        /// </summary>
        public void OnGrainGageTypeChanged(IVCGDevice gg, DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            var container = (ComponentContainer)Device;
            if (container == null)
                return;

            ResetGrainGageSettings();
            // The advanced flag is taken from the device's current type rather than from
            // e.NewValue.
            MaxSubCycleCount.Advanced = gg.GrainGageType != Devices.VCG.GrainGageType.Classic && gg.GrainGageType != Devices.VCG.GrainGageType.Single;
            switch (e.NewValue)
            {
                // ELWS gets back only the limit-switch halt. MaxSubCycleCount stays unregistered.
                case Devices.VCG.GrainGageType.ELWS:
                    container.RegisterSetting(HaltOnLimitSwitchTimeout, VCGPropertyGroups.SystemSettings);
                    break;
                // Triple keeps MaxSubCycleCount and drops both halt settings.
                case Devices.VCG.GrainGageType.Triple:
                    container.UnregisterSetting(HaltOnTareWarning);
                    container.UnregisterSetting(HaltOnLimitSwitchTimeout);
                    container.RegisterSetting(MaxSubCycleCount, VCGPropertyGroups.SystemSettings);
                    break;
                case Devices.VCG.GrainGageType.Stationary:
                    // Stationary re-registers none of the three reset settings.
                    break;
                // Generic also removes InsertCount from the diagnostic and info listings, along
                // with both halt settings.
                case Devices.VCG.GrainGageType.Generic:
                    container.UnregisterSetting(HaltOnTareWarning);
                    container.UnregisterSetting(HaltOnLimitSwitchTimeout);
                    container.UnregisterDiagnostic(InsertCount);
                    container.UnregisterInfo(InsertCount);
                    container.UnregisterSetting(InsertCount);
                    break;
                default:
                    // All remaining types, such as Classic, Single and Twin, get back
                    // MaxSubCycleCount and the limit-switch halt.
                    container.RegisterSetting(MaxSubCycleCount, VCGPropertyGroups.SystemSettings);
                    container.RegisterSetting(HaltOnLimitSwitchTimeout, VCGPropertyGroups.SystemSettings);
                    break;
            }

        }
    }
}
