/*
 * Adapts the HM800 device to H2 hardware whose analog module is a DSP module, and splits each
 * collection cycle into numbered sub-samples. The constructor takes the analog module as the DSP
 * module and sets up the DSP, M2 and main firmware installers with extra search paths.
 * SetupH2Device must then run to name and re-range the actuators, add the tilt-settings module and
 * settle-time alias, publish script variables and register the H2 properties. During collection,
 * OnCycleStarted resets the sub-cycle counter and OnSubSampleStart and OnSubSampleComplete advance
 * it and raise events. Weight, moisture and test-weight readings go to the base handling or to a
 * sub-sample aggregator, chosen by the stored sub-sample count.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using JS.Common.Units;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Abstract base for H2 devices. The sub-sample state (CurrentSubCycle, CurrentCycle) is shared
    /// between the cycle callbacks, the public sub-sample methods and the data routing, so callers
    /// must follow the order cycle start, then pairs of sub-sample start and complete, then cycle
    /// complete.
    /// </summary>
    public abstract class H2LegacyDevice : HM800Device, IH2LegacyDevice
    {
        #region IH2Device implementation

        /// <summary>
        /// Minimum DSP firmware of 1.1.0, handed to the DSP installer in the constructor and
        /// exposed through DspFirmwareVersionRequirement.
        /// </summary>
        private readonly FirmwareVersionRequirement _minimumDspFirmwareVersion = FirmwareVersionRequirement
            .ForMinimumVersion(new FirmwareVersion(new Version(1, 1, 0)));

        /// <summary>
        /// Minimum main-board firmware of 6.22. It replaces the base installer's requirement
        /// through OverrideVersionRequirement at the end of the constructor.
        /// </summary>
        private readonly FirmwareVersionRequirement _minimumFhmFirmwareVersion = FirmwareVersionRequirement
            .ForMinimumVersion(new FirmwareVersion(new Version(6, 22)), true);

        /// <summary>
        /// M2 minimum of 0.0.0, handed to the M2 installer and exposed through
        /// M2FirmwareVersionRequirement.
        /// </summary>
        private readonly FirmwareVersionRequirement _minimumM2FirmwareVersion = FirmwareVersionRequirement
            .ForMinimumVersion(new FirmwareVersion(new Version(0, 0, 0)));

        protected H2LegacyDevice(
            DeviceScriptRunner scriptRunner,
            HM800ModuleBuilder moduleBuilder,
            IDeviceLogger logger) : base(scriptRunner, moduleBuilder, logger)
        {
            // The as-cast leaves DspModule null when the analog module is some other type.
            // SetupH2Device and AddActuatorScriptVariables test for null before using it.
            DspModule = AnalogModule as DspModule;
            DspFirmwareInstaller = new DspFirmwareInstaller(this, _minimumDspFirmwareVersion);
            // string.Replace swaps every "v3" in the root path, so a root like ...\v3\... is also
            // searched as ...\v4\.... A root without "v3" is added again unchanged.
            DspFirmwareInstaller.AddSearchPath(FirmwareRoot.Replace(@"v3", @"v4"));

            M2FirmwareInstaller = new M2FirmwareInstaller(this, _minimumM2FirmwareVersion);
            M2FirmwareInstaller.AddSearchPath(FirmwareRoot.Replace(@"v3", @"v4"));

            // The device-level firmware search also looks in the v4 and v6 variants of the root,
            // built the same way as the installer paths above.
            AddFirmwareSearchPath(FirmwareRoot.Replace(@"v3", @"v4"));
            AddFirmwareSearchPath(FirmwareRoot.Replace(@"v3", @"v6"));
            // This runs after the base constructor, so it replaces whatever requirement the base
            // installer was given.
            HM800FirmwareInstaller.OverrideVersionRequirement(_minimumFhmFirmwareVersion);
        }

        public override ELBELIA.Devices.HM800.CAN.IO.ICanCommunication CommunicationProvider
        {
            // The as-cast yields null if MessageProvider does not implement the CAN interface.
            // SetupH2Device, by contrast, uses a hard cast on the same object.
            get { return MessageProvider as ELBELIA.Devices.HM800.CAN.IO.ICanCommunication; }
        }

        public override IList<IFirmwareInstaller> FirmwareInstallers
        {
            get
            {
                // The DSP and M2 installers are appended on each read to the list the base
                // property returns. Callers should therefore read this once per use, not cache and
                // re-read it expecting a fixed count.
                var installers = base.FirmwareInstallers;
                installers.Add(DspFirmwareInstaller);
                installers.Add(M2FirmwareInstaller);
                return installers;
            }
        }

        public int CurrentSubSample
        {
            // Same counter as CurrentSubCycle: 0 after a cycle starts and 1 after the first
            // OnSubSampleStart.
            get { return CurrentSubCycle; }
        }

        public override IDataSourceProperty TestWeightDataSource
        {
            get
            {
                // Test weight is read from the DSP module's "DSPTestWeight" property, so this
                // needs DspModule to be non-null.
                return DspModule.GetProperty("DSPTestWeight");
            }
        }

        public override TestWeightType TestWeightType
        {
            get { return TestWeightType.Analog; }
        }
        public FirmwareVersionRequirement DspFirmwareVersionRequirement { get { return _minimumDspFirmwareVersion; } }
        public FirmwareVersionRequirement M2FirmwareVersionRequirement { get { return _minimumM2FirmwareVersion; } }
        /// <summary>
        /// Set once in the constructor from AnalogModule. It is the DSP module used by the
        /// firmware, tilt-settings, actuator and streaming code below.
        /// </summary>
        public DspModule DspModule { get; private set; }

        /// <summary>
        /// Explicit interface member that exposes the same DspModule through its interface type.
        /// </summary>
        IDspModule IH2Device.DspModule
        {
            get { return DspModule; }
        }

        // There is no system type so this is trick to add the built in property settings supported by H2 devices.
        public DspTiltSettingsModule DspTiltSettingsModule
        {
            get;
            private set;
        }

        /// <summary>
        /// Created in the constructor and returned by FirmwareInstallers along with the base
        /// installers.
        /// </summary>
        protected DspFirmwareInstaller DspFirmwareInstaller { get; private set; }
        protected M2FirmwareInstaller M2FirmwareInstaller { get; private set; }

        public int EvacuationTime
        {
            // Backed by the property registered in RegisterAdditionalH2Properties, which limits it
            // to 1100–20000 ms.
            get { return GetPropertyValue(() => EvacuationTime); }
            set { SetPropertyValue(() => EvacuationTime, value); }
        }

        public double CycleTime
        {
            // Set from CycleTimer when a cycle or sub-sample completes and when UpdateCycleTime is
            // run as the property's refresh action.
            get { return GetPropertyValue(() => CycleTime); }
            set { SetPropertyValue(() => CycleTime, value); }
        }

        public double RemainingWeight
        {
            // RemainingWeight is handed to the sub-sample aggregator as a property, and that
            // aggregator is what feeds it.
            get { return GetPropertyValue(() => RemainingWeight); }
            set { SetPropertyValue(() => RemainingWeight, value); }
        }

        public int TotalSubSampleCount
        {
            get
            {
                // Only when collecting with more than one configured sub-sample can the effective
                // count drop below the stored one.
                if (CollectionEnabled && MaxSubSampleCount > 1)
                {
                    // The cast assumes the aggregator is the sub-sample kind, which
                    // GetGrainMeasurementAggregator builds whenever the count is above one. A null
                    // result makes the comparison below false, so the stored count is returned.
                    double? weightSubSample = ((SubSampleGrainMeasurementAggregator)GrainMeasurementAggregator).GetLastWeightSubSampleValue(CurrentObserver, CurrentCycle);
                    var adjustedMinimumWeight = MinimumWeightThreshold;
                    // A last sub-sample lighter than the threshold ends the cycle early. Example:
                    // stored count 4, CurrentSubCycle 2, last weight 1500 against 2270 returns 2
                    // instead of 4.
                    if (weightSubSample < adjustedMinimumWeight)
                    {
                        return CurrentSubCycle;
                    }
                }

                return MaxSubSampleCount;
            }
            // The setter writes the stored value, which MaxSubSampleCount and the routing methods
            // read. The getter above can report less during collection.
            set { SetPropertyValue(() => TotalSubSampleCount, value); }
        }

        public event EventHandler<SubSampleEventArgs> SubSampleStarted;
        public event EventHandler<SubSampleEventArgs> SubSampleCompleted;

        /// <summary>
        /// Sub-sample index within the current cycle. OnCycleStarted resets it to 0 and each
        /// OnSubSampleStart adds one.
        /// </summary>
        public int CurrentSubCycle
        {
            get;
            private set;
        }

        public int MaxSubSampleCount
        {
            get
            {
                // Reads the stored property value directly, bypassing the early-stop logic in the
                // TotalSubSampleCount getter.
                return GetPropertyValue(() => TotalSubSampleCount);
            }
        }

        protected override void OnDiagnosticsEnable()
        {
            base.OnDiagnosticsEnable();
            // After diagnostics are enabled, Actuator3 is told to open whenever it reports any
            // state other than Closed.
            if (ActuatorModule1.Actuator3.State != ActuatorState.Closed)
            {
                ActuatorModule1.Actuator3.Open();
            }
        }

        /// <summary>
        /// Default threshold applied when sub-sampling is switched on and cleared again when it
        /// goes back to one. See WhenTotalSubSampleCountPropertyValueChanges.
        /// </summary>
        private const double DefaultMinimumWeightThresholdGrams = 2270;

        /// <summary>
        /// Name of the alias that SetupH2Device registers over Actuator3's open-state time.
        /// </summary>
        public const string SettleTimePropertyName = "SettleTime";

        /// <summary>
        /// Called from SetupH2Device. It removes analog properties from their UI groupings, hides
        /// the GHM and EM test weights from diagnostics and data sources, and narrows actuator
        /// timing ranges.
        /// </summary>
        protected virtual void OverrideH2Properties()
        {
            var prop = AnalogModule.GetProperty("WeightHoldOffTime");
            // UnregisterSetting takes the grouping each property was listed under, so the grouping
            // passed must match the one used at registration.
            AnalogModule.UnregisterSetting(prop, ReservedPropertyGroupings.WeightSensorGrouping);

            var prop2 = AnalogModule.GetProperty("LevelCloseThreshold");
            AnalogModule.UnregisterSetting(prop2, ReservedPropertyGroupings.LevelSensorGrouping);
            AnalogModule.UnregisterSetting(AnalogModule.GetProperty("LevelTripTrigger"), ReservedPropertyGroupings.LevelSensorGrouping);

            var prop3 = AnalogModule.GetProperty("HopperDelay");
            AnalogModule.UnregisterSetting(prop3, ReservedPropertyGroupings.LevelSensorGrouping);

            var prop4 = AnalogModule.GetProperty("LoadCell3Coefficient");
            AnalogModule.UnregisterSetting(prop4, ReservedPropertyGroupings.WeightSensorGrouping);

            // Hide GHM Test Weight as it is not used in H2.
            var prop5 = AnalogModule.GetProperty("GHMTestWeight");
            AnalogModule.UnregisterDiagnostic(prop5, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(prop5, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(prop5);

            // Hide EM Test Weight as it is not used in H2.
            var prop6 = AnalogModule.GetProperty("EMTestWeight");
            AnalogModule.UnregisterDiagnostic(prop6, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(prop6, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(prop6);

            // Removing the flaps override since not there
            var flapsProperty = ActuatorModule1.Actuator4.GetProperty(Actuator.OpenStateTimePropertyName);
            // Actuator4's open-state time is taken out of its settings grouping, yet its range is
            // still overridden further down in this method.
            ActuatorModule1.Actuator4.UnregisterSetting(flapsProperty, ActuatorModule1.Actuator4.PropertyGrouping);

            // The HaltOnLimitSwitchTimeout property must already exist on the device, because
            // GetProperty is used here and not registration.
            GetProperty<bool>(() => HaltOnLimitSwitchTimeout).ValueReceived += WhenHaltOnLimitSwitchTimeoutValueChanges;

            // Refresh action for WeighTime that reloads the analog module's settings from the
            // hardware.
            Func<IDeviceCommandResult> updateDspWeighTimeSettings = () => AnalogModule.RetrieveSettings();

            // WeighTime is limited to 800–2500 ms in steps of 25, so 810 is not a valid step while
            // 825 is.
            AnalogModule.OverrideMetadata(
                "WeighTime",
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(800, 2500) { IncrementSize = 25},
                    updateDspWeighTimeSettings,
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // Actuator1 through Actuator4 get the ranges below for open transition, open state and
            // close transition, all in 25 ms steps.
            ActuatorModule1.Actuator1.OverrideMetadata(
                GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator1.OverrideMetadata(
                Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator1.OverrideMetadata(
                GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 1600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator2.OverrideMetadata(
                GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator2.OverrideMetadata(
                Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(500, 1000) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator2.OverrideMetadata(
                GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(800, 1600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // A range of 300 to 300 fixes Actuator3's open transition at 300 ms.
            ActuatorModule1.Actuator3.OverrideMetadata(
                GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(300, 300) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator3.OverrideMetadata(
                Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(600, 1000) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator3.OverrideMetadata(
                GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator4.OverrideMetadata(
                GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // Actuator4's open-state range of 1100–2000 ms starts at the same lower bound as
            // EvacuationTime.
            ActuatorModule1.Actuator4.OverrideMetadata(
                Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(1100, 2000) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator4.OverrideMetadata(
                GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(800, 1600) { IncrementSize = 25 },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
        }

        /// <summary>
        /// The parameterless override saves every module, as if the ignore list were empty.
        /// </summary>
        public override void SaveSettings()
        {
            SaveSettings(null);
        }

        /// <summary>
        /// Modules are saved only while the device is enabled, yet SettingsSaved is raised even
        /// when it is not. A null ignoreModules saves every module, and a module in the list is
        /// skipped.
        /// </summary>
        public void SaveSettings(ICollection<IDeviceModule> ignoreModules)
        {
            if (IsEnabled)
            {
                foreach (var module in DeviceModules)
                {
                    if (ignoreModules != null)
                    {
                        if (!ignoreModules.Contains(module))
                        {
                            module.SaveSettings();
                        }
                    }
                    else
                    {
                        module.SaveSettings();
                    }
                }
            }

            RaiseSettingsSaved();
        }

        /// <summary>
        /// Passes the halt-on-limit-switch-timeout flag to all five DSP actuators each time the
        /// property's value is received. The cast assumes a bool payload.
        /// </summary>
        private void WhenHaltOnLimitSwitchTimeoutValueChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            var haltOnTimeout = (bool)e.Value;
            DspModule.DspActuator1.FailActuatorCommandsOnLimitSwitchTimeout = haltOnTimeout;
            DspModule.DspActuator2.FailActuatorCommandsOnLimitSwitchTimeout = haltOnTimeout;
            DspModule.DspActuator3.FailActuatorCommandsOnLimitSwitchTimeout = haltOnTimeout;
            DspModule.DspActuator4.FailActuatorCommandsOnLimitSwitchTimeout = haltOnTimeout;
            DspModule.DspActuator5.FailActuatorCommandsOnLimitSwitchTimeout = haltOnTimeout;
        }

        /// <summary>
        /// Collection streaming is set up before base.StartCollection so that the poller already
        /// runs at the right rate when collection begins.
        /// </summary>
        protected override void StartCollection(CollectionMode collectionMode)
        {
            if (DspModule.CollectionWeightStreamingRate != DspStreamingRate.Off)
            {
                IsRealTimeDataRequested = true;
                // Any enabled rate below OneHertz is raised to OneHertz and written back to the
                // DSP module, so the chosen rate persists past this call.
                if (DspModule.CollectionWeightStreamingRate < DspStreamingRate.OneHertz)
                {
                    DspModule.CollectionWeightStreamingRate = DspStreamingRate.OneHertz;
                }
                AnalogModule.WeightPoller.StreamingRate = DspModule.CollectionWeightStreamingRate;
            }
            base.StartCollection(collectionMode);
        }

        protected override void StopCollection(CollectionMode collectionMode)
        {
            // The base stop runs first, and then the weight poller returns to the diagnostics
            // streaming rate.
            base.StopCollection(collectionMode);
            AnalogModule.WeightPoller.StreamingRate = DspModule.DiagnosticsWeightStreamingRate;
        }

        #endregion

        /// <summary>
        /// Must run after construction and before collection. Later steps rely on earlier ones:
        /// properties are overridden before the DSP-specific ranges are set, and script variables
        /// come after the actuators are named.
        /// </summary>
        public virtual void SetupH2Device()
        {
            ActuatorModule1.Actuator1.SetActuatorName(Resource.TopGateActuatorName);
            ActuatorModule1.Actuator2.SetActuatorName(Resource.BottomGateActuatorName);
            ActuatorModule1.Actuator3.SetActuatorName(Resource.SeparatorActuatorName);
            ActuatorModule1.Actuator4.SetActuatorName(Resource.EvacuationGateActuatorName);

            OverrideH2Properties();

            if (DspModule != null)
            {
                // The tilt-settings commands go to the DSP module's CAN address over the device's
                // message provider. The hard cast throws if that provider is not the CAN
                // interface.
                var dspTiltSettingsCommand = new CanDspTiltSettingsCommands(DspModule.Address, (ELBELIA.Devices.HM800.CAN.IO.ICanCommunication)MessageProvider, Logger);
                // The tilt executor wraps the DSP module's own command executor, so tilt commands
                // share its execution path.
                var dspTiltSettingsCommandExecutor = new DspTiltSettingsCommandExecutor(DspModule.CommandExecutor, dspTiltSettingsCommand);
                var dspModule = new DspTiltSettingsModule(dspTiltSettingsCommandExecutor, DspModule);
                // The module is stored for callers before it is added to the device's module list,
                // so it is also covered by SaveSettings.
                DspTiltSettingsModule = dspModule;
                AddModule(dspModule);
            }

            // The i.e Open Time is basically the settle time.
            var actuator3Property = ActuatorModule1.Actuator3.GetProperty(Actuator.OpenStateTimePropertyName);
            RegisterAlias<int>(
                    SettleTimePropertyName,
                    new DevicePropertyMetadata(
                        Resource.Settle_Time,
                        Resource.Amount_of_time_for_the_grain_to_settle_before_weight_is_captured_,
                                true),
                    actuator3Property,
                    DevicePropertySyncMode.Immediate)
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            // DSP actuators 1 and 2 are re-ranged only when actuator 1 exists, and actuator 2 is
            // then assumed to exist as well.
            if (DspModule != null && DspModule.DspActuator1 != null)
            {
                DspModule.DspActuator1.OverrideMetadata(
                    GateActuator.OpenTransitionTimePropertyName,
                    new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                         new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                // These DSP ranges are far wider than the ActuatorModule1 ranges: 25–5000 ms
                // transitions and 0–20000 ms open state.
                DspModule.DspActuator1.OverrideMetadata(
                    Actuator.OpenStateTimePropertyName,
                    new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(0, 20000) { IncrementSize = 25 },
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                DspModule.DspActuator1.OverrideMetadata(
                    GateActuator.CloseTransitionTimePropertyName,
                    new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                DspModule.DspActuator2.OverrideMetadata(
                    GateActuator.OpenTransitionTimePropertyName,
                    new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                DspModule.DspActuator2.OverrideMetadata(
                    Actuator.OpenStateTimePropertyName,
                    new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(0, 20000) { IncrementSize = 25 },
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                DspModule.DspActuator2.OverrideMetadata(
                    GateActuator.CloseTransitionTimePropertyName,
                    new DevicePropertyValueMetadata(
                        new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                // Actuator4 is handled under actuator3's null check, so the two are treated as a
                // pair.
                if (DspModule.DspActuator3 != null)
                {
                    DspModule.DspActuator3.OverrideMetadata(
                        GateActuator.OpenTransitionTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    // DSP actuators 3 and 4 allow open-state times up to 40000 ms.
                    DspModule.DspActuator3.OverrideMetadata(
                        Actuator.OpenStateTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(0, 40000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    DspModule.DspActuator3.OverrideMetadata(
                        GateActuator.CloseTransitionTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    DspModule.DspActuator4.OverrideMetadata(
                        GateActuator.OpenTransitionTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    DspModule.DspActuator4.OverrideMetadata(
                        Actuator.OpenStateTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(0, 40000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    DspModule.DspActuator4.OverrideMetadata(
                        GateActuator.CloseTransitionTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(25, 5000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                }

                // Actuator5 is optional and its transition ranges start at 0 rather than 25 ms.
                if (DspModule.DspActuator5 != null)
                {
                    DspModule.DspActuator5.OverrideMetadata(
                        GateActuator.OpenTransitionTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(0, 5000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    DspModule.DspActuator5.OverrideMetadata(
                        Actuator.OpenStateTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(0, 40000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                    DspModule.DspActuator5.OverrideMetadata(
                        GateActuator.CloseTransitionTimePropertyName,
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(0, 5000) { IncrementSize = 25 },
                            new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                }
            }

            // Script variables and additional properties come last, after the DSP module and
            // aliases exist.
            AddActuatorScriptVariables();
            RegisterAdditionalH2Properties();
        }

        /// <summary>
        /// Registers the sub-sample count, remaining weight, cycle time and evacuation time.
        /// Subclasses that override this must call it or register their own equivalents.
        /// </summary>
        protected virtual void RegisterAdditionalH2Properties()
        {
            // The sub-sample count accepts 1–99. Its ValueReceived handler keeps the minimum
            // weight threshold in step with sub-sampling.
            RegisterProperty(
                    () => TotalSubSampleCount,
                    new DevicePropertyMetadata(Resource.H2Device_Max_SubSample_Count, Resource.Max_SubSample_Description),
                    new DevicePropertyValueMetadata(new NumericPropertyValueValidator(1, 99), new NumericValueFormatter()), 1)
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping)
                .ValueReceived += WhenTotalSubSampleCountPropertyValueChanges;

            // RemainingWeight borrows the weight data source's validator, formatter and units, so
            // it validates, displays and converts like a weight reading.
            RegisterProperty(
                    () => RemainingWeight,
                    new DevicePropertyMetadata(Resource.RemainingWeight),
                    new DevicePropertyValueMetadata(WeightDataSource.Validator, WeightDataSource.Formatter, WeightDataSource.DevicePropertyUnits))
                .AsDependency(AnalogModule.GetProperty("AnalogWeight"));

            // CycleTime allows 0 up to double.MaxValue with two decimals, and UpdateCycleTime is
            // its refresh action.
            RegisterProperty(
                    () => CycleTime,
                    new DevicePropertyMetadata(Resource.CycleTime, Resource.TheTimeElapsedDuringACycle),
                    new DevicePropertyValueMetadata(
                        new DecimalPropertyValueValidator(0, double.MaxValue, 2),
                        new DecimalValueFormatter(4, 2),
                        UpdateCycleTime,
                        new DevicePropertyUnits(Unit.Milliseconds)))
               .AsDependency(AnalogModule.GetProperty("AnalogWeight"));

            RegisterProperty(
                        () => EvacuationTime,
                        new DevicePropertyMetadata(Resource.H2Device_EvacuationTime, Resource.Evacuation_Time_Description),
                        new DevicePropertyValueMetadata(
                            new NumericPropertyValueValidator(1100,20000),
                            new NumericValueFormatter(),
                            new DevicePropertyUnits(Unit.Milliseconds)))
                    .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
        }

        /// <summary>
        /// Applies the default threshold only when it is currently zero (within 0.0001) and clears
        /// it only when it still equals the default. Example: count 1→3 with threshold 0 sets 2270,
        /// and 3→1 with threshold 2270 sets 0, while a user value such as 1500 is left alone both
        /// ways.
        /// </summary>
        private void WhenTotalSubSampleCountPropertyValueChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            var currentSubSampleCount = (int) e.Value;
            if (currentSubSampleCount > 1 && Math.Abs(MinimumWeightThreshold) < .0001)
            {
                TrySetPropertyValue(MinimumWeightThresholdPropertyName, DefaultMinimumWeightThresholdGrams);
            }
            else if (currentSubSampleCount == 1 && Math.Abs(MinimumWeightThreshold - DefaultMinimumWeightThresholdGrams) < .0000001)
            {
                TrySetPropertyValue(MinimumWeightThresholdPropertyName, 0d);
            }
        }

        /// <summary>
        /// Synchronous refresh action: it copies CycleTimer's elapsed milliseconds into CycleTime
        /// and returns a result already marked complete and successful.
        /// </summary>
        private IDeviceCommandResult UpdateCycleTime()
        {
            CycleTime = CycleTimer.Elapsed.TotalMilliseconds;
	        var result = new DeviceCommandResult();
	        result.Complete(true);
	        return result;
        }

        /// <summary>
        /// Publishes actuators to device scripts under several names. plot and bottom both refer to
        /// Actuator2, and evac, side and bypass all refer to Actuator4.
        /// </summary>
        protected virtual void AddActuatorScriptVariables()
        {
            ScriptRunner.AddVariable(new ScriptVariable("top", ActuatorModule1.Actuator1));
            ScriptRunner.AddVariable(new ScriptVariable("plot", ActuatorModule1.Actuator2));
            ScriptRunner.AddVariable(new ScriptVariable("bottom", ActuatorModule1.Actuator2));
            ScriptRunner.AddVariable(new ScriptVariable("separator", ActuatorModule1.Actuator3));
            ScriptRunner.AddVariable(new ScriptVariable("evac", ActuatorModule1.Actuator4));
            ScriptRunner.AddVariable(new ScriptVariable("side", ActuatorModule1.Actuator4));
            ScriptRunner.AddVariable(new ScriptVariable("bypass", ActuatorModule1.Actuator4));
            // These header lines import the DSP helpers and create a DspControl over the device
            // and logger, available to scripts as both dsp_control and dsp.
            ScriptRunner.Header.Add("from hm800dsp import *");
            ScriptRunner.Header.Add("dsp_control = DspControl(device, logger)");
            ScriptRunner.Header.Add("dsp = dsp_control");

            if (DspModule != null)
            {
                // dsp_act2 is added only alongside dsp_act1, and dsp_act4 only alongside dsp_act3,
                // matching the paired checks in SetupH2Device.
                if (DspModule.DspActuator1 != null)
                {
                    ScriptRunner.AddVariable(new ScriptVariable("dsp_act1", DspModule.DspActuator1));
                    ScriptRunner.AddVariable(new ScriptVariable("dsp_act2", DspModule.DspActuator2));
                }

                if (DspModule.DspActuator3 != null)
                {
                    ScriptRunner.AddVariable(new ScriptVariable("dsp_act3", DspModule.DspActuator3));
                    ScriptRunner.AddVariable(new ScriptVariable("dsp_act4", DspModule.DspActuator4));
                }

                if (DspModule.DspActuator5 != null)
                {
                    ScriptRunner.AddVariable(new ScriptVariable("dsp_act5", DspModule.DspActuator5));
                }
            }
        }

        /// <summary>
        /// The aggregator is chosen from the effective TotalSubSampleCount at the time this is
        /// called. The casts in the routing methods therefore assume that a count above one was in
        /// effect when it was built.
        /// </summary>
        protected override IGrainMeasurementAggregator GetGrainMeasurementAggregator(DevicePropertyUnits weightUnits,
            Dictionary<string, IDeviceProperty> weightDependencyUnits, DevicePropertyUnits moistureUnits,
            Dictionary<string, IDeviceProperty> moistureDependencyUnits, DevicePropertyUnits testWeightUnits,
            Dictionary<string, IDeviceProperty> testWeightDependencyUnits)
        {
            if (TotalSubSampleCount == 1)
            {
                return base.GetGrainMeasurementAggregator(weightUnits, weightDependencyUnits, moistureUnits, moistureDependencyUnits, testWeightUnits, testWeightDependencyUnits);
            }

            // The sub-sample aggregator takes the minimum weight threshold as a value at build
            // time, so later threshold changes do not reach an aggregator already built.
            return new SubSampleGrainMeasurementAggregator(
                weightUnits,
                weightDependencyUnits,
                moistureUnits,
                moistureDependencyUnits,
                testWeightUnits,
                testWeightDependencyUnits,
                MinimumWeightThreshold,
                "TestWeightWeight",
                GetProperty(() => CycleTime),
                GetProperty(() => RemainingWeight));
        }

        protected override void OnCycleCompleted(int observer, int currentCycle, bool flush)
        {
            // CycleTime is captured before base completion so that handlers run by the base see
            // the final elapsed time.
            CycleTime = CycleTimer.Elapsed.TotalMilliseconds;
            base.OnCycleCompleted(observer, currentCycle, flush);
        }

        protected override void SetWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
        {
            // Routing reads the stored count, not the early-stop getter. A value of 1 keeps base
            // per-cycle handling, and anything higher records the reading under the current
            // sub-cycle index.
            if (GetPropertyValue(() => TotalSubSampleCount) == 1)
            {
                base.SetWeightCycleData(e, observer, cycleNumber);
            }
            else
            {
                ((SubSampleGrainMeasurementAggregator)GrainMeasurementAggregator).SetWeightSubSampleData(e, observer, CurrentSubCycle, cycleNumber);
            }
        }

        /// <summary>
        /// Same routing as for weight, applied to moisture readings.
        /// </summary>
        protected override void SetMoistureCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
        {
            if (GetPropertyValue(() => TotalSubSampleCount) == 1)
            {
                base.SetMoistureCycleData(e, observer, cycleNumber);
            }
            else
            {
                ((SubSampleGrainMeasurementAggregator)GrainMeasurementAggregator).SetMoistureSubSampleData(e, observer, CurrentSubCycle, cycleNumber);
            }
        }

        /// <summary>
        /// Same routing as for weight, applied to test-weight readings.
        /// </summary>
        protected override void SetTestWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
        {
            if (GetPropertyValue(() => TotalSubSampleCount) == 1)
            {
                base.SetTestWeightCycleData(e, observer, cycleNumber);
            }
            else
            {
                ((SubSampleGrainMeasurementAggregator)GrainMeasurementAggregator).SetTestWeightSubSampleData(e, observer, CurrentSubCycle, cycleNumber);
            }
        }

        /// <summary>
        /// Non-flush form of OnSubSampleStart.
        /// </summary>
        public void OnSubSampleStart()
        {
            OnSubSampleStart(false);
        }

        protected override void OnCycleStarted(int observer, int currentCycle, bool flush)
        {
            // The sub-cycle counter is reset and CurrentCycle is set before the base call, so the
            // first OnSubSampleStart of this cycle yields index 1.
            CurrentSubCycle = 0;
            CurrentCycle = currentCycle;
            base.OnCycleStarted(observer, currentCycle, flush);
        }

        public void OnSubSampleStart(bool isFlush)
        {
            // The counter is advanced before the event args are built. Example: the first
            // sub-sample of cycle 5 gives current cycle 5, previous 4, sub-cycle 1 and previous
            // sub-cycle 0.
            CurrentSubCycle += 1;
            var subCycleStartedEventArgs = new SubSampleEventArgs(CurrentObserver, CurrentCycle, CurrentCycle - 1, isFlush, CurrentSubCycle, CurrentSubCycle - 1);
            RaiseSubSampleStarted(subCycleStartedEventArgs);
        }

        /// <summary>
        /// Non-flush form of OnSubSampleComplete.
        /// </summary>
        public void OnSubSampleComplete()
        {
            OnSubSampleComplete(false);
        }

        public void OnSubSampleComplete(bool isFlush)
        {
            // Elapsed cycle time is captured before the event so handlers see it. Both sub-cycle
            // fields in the args are the current index, because completion does not advance the
            // counter.
            CycleTime = CycleTimer.Elapsed.TotalMilliseconds;
            var subCycleCompletedEventArgs = new SubSampleEventArgs(CurrentObserver, CurrentCycle, CurrentCycle - 1, isFlush, CurrentSubCycle, CurrentSubCycle);
            RaiseSubSampleCompleted(subCycleCompletedEventArgs);
            // Invalidating received data for this observer and cycle after the event lets the next
            // sub-sample's readings be taken as new.
            InvalidateDataReceived(CurrentObserver, CurrentCycle);
        }

        protected virtual void RaiseSubSampleStarted(SubSampleEventArgs e)
        {
            // The handler is copied to a local so an unsubscription between the null check and the
            // call cannot cause a null invocation.
            var subCycleStarted = SubSampleStarted;
            if (subCycleStarted != null)
            {
                subCycleStarted(this, e);
            }
        }

        protected virtual void RaiseSubSampleCompleted(SubSampleEventArgs e)
        {
            // Same local-copy pattern as RaiseSubSampleStarted.
            var subCycleCompleted = SubSampleCompleted;
            if (subCycleCompleted != null)
            {
                subCycleCompleted(this, e);
            }
        }

        #region IHM800Device

        /// <summary>
        /// Explicit IHM800Device members forward to the inherited event and properties of the same
        /// names.
        /// </summary>
        event EventHandler<PrintErrorEventArgs> IHM800Device.PrintError
        {
            add { PrintError += value; }
            remove { PrintError -= value; }
        }

        int IHM800Device.CurrentCycle
        {
            get { return CurrentCycle; }
        }

        bool IHM800Device.MoistureEnabled
        {
            get { return MoistureEnabled; }
        }

        bool IHM800Device.TestWeightEnabled
        {
            get { return TestWeightEnabled; }
        }

        event EventHandler IHM800Device.SettingsChanged
        {
            add { SettingsChanged += value; }
            remove { SettingsChanged -= value; }
        }

        #endregion
    }
}
