/*
 * Adapts a weight-and-level H2 device with DSP gate actuators to a single-observer machine that
 * collects only in Shake mode. Setup names the actuators, narrows their timing ranges, hides some
 * settings, and makes settle time an alias of the separator's open-state time. Flush bookkeeping
 * runs across several overrides. A plot start resets FlushCount, each flush cycle start increments
 * it, and Shake cycle requests or countdown expiry set a pending-flush flag. When a script
 * completes, an Action script may enable the analog clear delay. A WeightStabilizing script runs
 * the smart-flush check, which can queue one more WeightStabilizing script before the base handler
 * runs.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using JS.Common.Units;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Representation of a MiniH2
    /// </summary>
    public class MiniH2 : WeightLevelH2Device
    {
        /// <summary>
        /// Display name returned by Name, and also the name given to the default script runner.
        /// </summary>
        private const string DeviceName = "H2 Classic";
        /// <summary>
        /// Firmware requirement with a minimum version of 6.0.
        /// </summary>
        private readonly FirmwareVersionRequirement _minimumH2MiniVersion = FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion(new Version(6, 0)));
        /// <summary>
        /// Set by Shake-mode Cycle and countdown expiry, and cleared when a WeightStabilizing
        /// script completes or a Shake plot completes; while set, a finished Action script may
        /// enable the clear delay.
        /// </summary>
        private bool _flushRequested;
        /// <summary>
        /// Set to 1 at plot start and when the smart check finds one flush enough, and to 2
        /// whenever an extra flush is queued.
        /// </summary>
        private int _smartFlushCount = 2;

        /// <summary>
        /// Returned by TotalObservers, so the device reports exactly one observer.
        /// </summary>
        private const int ObserversCount = 1;

        /// <summary>
        /// Create a MiniH2 and setup the device
        /// </summary>
        public MiniH2(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName),
                   new CanH2ModuleBuilder(new CanCommunication(logger), logger),
                   logger)
        {

        }

        /// <summary>
        /// Constructor for making a MiniH2. For testing purposes only
        /// </summary>
        /// <param name="scriptRunner">The script runner to use for managing pico python scripts</param>
        /// <param name="moduleBuilder">The module builder to use for creating modules</param>
        /// <param name="logger"></param>
        public MiniH2(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
        }

        /// <summary>
        /// Override to perform setup once modules have been attached
        /// </summary>
        public override void SetupH2Device()
        {
            // Base setup runs first; every step below reads or configures AnalogModule,
            // ActuatorModule1 or DspModule.
            base.SetupH2Device();

            AnalogModule.GrainGageSystem = GrainGageSystem.MiniH2;

            // The auxiliary module is passed to IgnoreMissingModule, then its four actuators are
            // named with the resource prefix and the suffixes 1.1 to 1.4.
            IgnoreMissingModule(ActuatorModule1);
            ActuatorModule1.Actuator1.SetActuatorName(String.Format("{0} {1}", Resource.Auxilliary, "1.1"));
            ActuatorModule1.Actuator2.SetActuatorName(String.Format("{0} {1}", Resource.Auxilliary, "1.2"));
            ActuatorModule1.Actuator3.SetActuatorName(String.Format("{0} {1}", Resource.Auxilliary, "1.3"));
            ActuatorModule1.Actuator4.SetActuatorName(String.Format("{0} {1}", Resource.Auxilliary, "1.4"));

            // DSP actuators 1 to 3 are the top gate, bottom gate and separator, and 4 is
            // auxiliary; the script aliases "top", "bottom", "separator" and "aux" use the same
            // mapping.
            DspModule.DspActuator1.SetActuatorName(Resource.TopGateActuatorName);
            DspModule.DspActuator2.SetActuatorName(Resource.BottomGateActuatorName);
            DspModule.DspActuator3.SetActuatorName(Resource.SeparatorActuatorName);
            DspModule.DspActuator4.SetActuatorName(Resource.Auxilliary);

            // All four DSP actuators share one timeout handler, which only logs and raises a
            // warning.
            DspModule.DspActuator1.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            DspModule.DspActuator2.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            DspModule.DspActuator3.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            DspModule.DspActuator4.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;

            // Runs after naming; it narrows timing ranges, hides settings and reroutes settle time
            // to the separator.
            OverrideProperties();
            
            // The percentage is validated with the bounds 0 and 100 and shown in percent; a value
            // of 0 or less makes EvaluateSmartFlush always queue the second flush.
            RegisterProperty(() => SmartFlushPercentage, new DevicePropertyMetadata(Resources.H2MiniDeprecated_SetupDevice_Smart_Flush_Percentage, Resources.MiniH2_SetupH2Device_A_2nd_flush_will_only_be_run_if_it_appears_neccessary_based_on_the_percentage_of_weight_in_the_previous_flush__Reduces_the_total_cycle_time_by_avoiding_an_unneccessary_double_flush__Default_0__2_flush_cycles_), new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(0, 100, 1), new DecimalValueFormatter(3, 1), new DevicePropertyUnits(Unit.Percent)));
            
        }

        /// <summary>
        /// Overriding to preserve legacy interface
        /// </summary>
        protected override void AddActuatorScriptVariables()
        {
            // Without a DSP module only the base variables are added; with one, base is not
            // called, so scripts get exactly the names registered below.
            if (DspModule == null)
            {
                base.AddActuatorScriptVariables();
                return;
            }

            if (DspModule.DspActuator1 != null)
            {
                // Several script names are aliases for one object; "dsp_act1" and "top" both bind
                // DspActuator1, and "plot", "bottom" and "dsp_act2" all bind DspActuator2.
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act1", DspModule.DspActuator1));
                ScriptRunner.AddVariable(new ScriptVariable("top", DspModule.DspActuator1));
                ScriptRunner.AddVariable(new ScriptVariable("plot", DspModule.DspActuator2));
                ScriptRunner.AddVariable(new ScriptVariable("bottom", DspModule.DspActuator2));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act2", DspModule.DspActuator2));
            }

            if (DspModule.DspActuator3 != null)
            {
                // "aux" and "dsp_aux" are the same object as "dsp_act4".
                ScriptRunner.AddVariable(new ScriptVariable("separator", DspModule.DspActuator3));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_aux", DspModule.DspActuator4));
                ScriptRunner.AddVariable(new ScriptVariable("aux", DspModule.DspActuator4));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act3", DspModule.DspActuator3));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act4", DspModule.DspActuator4));
            }

            // The fifth DSP actuator is exposed only when the module provides one.
            if (DspModule.DspActuator5 != null)
            {
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act5", DspModule.DspActuator5));
            }

            // The four auxiliary names are bound unconditionally to ActuatorModule1, whether or
            // not the DSP module has actuators.
            ScriptRunner.AddVariable(new ScriptVariable("aux1", ActuatorModule1.Actuator1));
            ScriptRunner.AddVariable(new ScriptVariable("aux2", ActuatorModule1.Actuator2));
            ScriptRunner.AddVariable(new ScriptVariable("aux3", ActuatorModule1.Actuator3));
            ScriptRunner.AddVariable(new ScriptVariable("aux4", ActuatorModule1.Actuator4));

            // These lines are added to the runner's Header; they import the DSP helpers and create
            // dsp_control from the device and logger, with dsp as a second name for it.
            ScriptRunner.Header.Add("from hm800dsp import *");
            ScriptRunner.Header.Add("dsp_control = DspControl(device, logger)");
            ScriptRunner.Header.Add("dsp = dsp_control");
        }

        private void OverrideProperties()
        {
            // All DSP timing ranges are in milliseconds with steps of 25; the top gate opens in
            // 300–600, stays open 400–800 and closes in 400–1600.
            DspModule.DspActuator1.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator1.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator1.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 1600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // The bottom gate opens in 300–600, stays open 500–1000 and closes in 300–1600.
            DspModule.DspActuator2.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator2.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(500, 1000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator2.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 1600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // Equal bounds fix the separator's open transition at 300 ms; its open-state range of
            // 600–1000 also governs settle time through the alias set below.
            DspModule.DspActuator3.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 300) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator3.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(600, 1000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator3.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // The third load cell voltage is removed from the weight diagnostics.
            DspModule.UnregisterDiagnostic(DspModule.GetProperty("LoadCell3Voltage"), ReservedPropertyGroupings.WeightGroupings);

            // The actuator type setting is hidden on each of the four DSP actuators.
            DspModule.DspActuator1.UnregisterSetting(DspModule.DspActuator1.GetProperty(GateActuator.ActuatorTypePropertyName), DspModule.DspActuator1.PropertyGrouping);
            DspModule.DspActuator2.UnregisterSetting(DspModule.DspActuator2.GetProperty(GateActuator.ActuatorTypePropertyName), DspModule.DspActuator2.PropertyGrouping);
            DspModule.DspActuator3.UnregisterSetting(DspModule.DspActuator3.GetProperty(GateActuator.ActuatorTypePropertyName), DspModule.DspActuator3.PropertyGrouping);
            DspModule.DspActuator4.UnregisterSetting(DspModule.DspActuator4.GetProperty(GateActuator.ActuatorTypePropertyName), DspModule.DspActuator4.PropertyGrouping);

            // The existing settle time setting and its alias are removed before settle time is
            // registered again as a new alias.
            var settleTimeProperty = GetProperty(SettleTimePropertyName);
            UnregisterSetting(settleTimeProperty, ReservedPropertyGroupings.WeightSensorGrouping);
            UnregisterAlias(settleTimeProperty);

            var dspActuator3OpenStateTime = DspModule.DspActuator3.GetProperty(Actuator.OpenStateTimePropertyName);
            
            // Settle time becomes an alias of the separator's open-state time with UseAliasValue
            // sync mode, and it is listed again under the weight sensor grouping.
            RegisterAlias(SettleTimePropertyName, new DevicePropertyMetadata(Resource.Settle_Time, Resource.Amount_of_time_for_the_grain_to_settle_before_weight_is_captured_, settable: true), dspActuator3OpenStateTime, DevicePropertySyncMode.UseAliasValue).AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

        }

        private void WhenLimitSwitchTimesOut(object sender, LimitSwitchTimedOutEventArgs e)
        {
            string message;

            // Oscillating actuations use the two-argument message. Any other type uses a third
            // argument, and any type other than Opening is reported as "closing". The first format
            // argument is always empty.
            if (e.ActuationType == ActuationType.Oscillating)
            {
                message = string.Format(CultureInfo.InvariantCulture, Resource.HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_, string.Empty, e.ActuatorName);
            }
            else
            {
                message = string.Format(CultureInfo.InvariantCulture, Resource.HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_while__2__, string.Empty, e.ActuatorName, e.ActuationType == ActuationType.Opening ? "opening" : "closing");
            }

            // The timeout is logged at Info and raised as a warning; nothing here stops the
            // actuator or the cycle.
            Logger.Info(message);
            RaiseWarningOccurred(new WarningEventArgs(message));
        }

        #region Overrides of Device

        /// <summary>
        /// The display name of the device
        /// </summary>
        public override string Name
        {
            // Fixed to the DeviceName constant.
            get { return DeviceName; }
        }

        /// <summary>
        ///  Gets the total number of observers on this device
        /// </summary>
        public override int TotalObservers
        {
            // Always one observer.
            get { return ObserversCount; }
        }

        /// <summary>
        /// If the weight difference between flush 1 and flush 2 exceeds this percentage,
        /// then a second flush will automatically get run for that sample. 
        /// </summary>
        public double SmartFlushPercentage
        {
            // Reads and writes go through the property store entry registered in SetupH2Device,
            // keyed by this property expression.
            get { return GetPropertyValue(() => SmartFlushPercentage); }
            set { SetPropertyValue(() => SmartFlushPercentage, value); }
        }

        /// <summary>
        ///  Gets the number of flushes during a sampling cycle.
        /// </summary>
        public override int FlushesDuringStrip
        {
            // Fixed at 1; a second flush happens only when EvaluateSmartFlush queues one.
            get { return 1; }
        }

        /// <summary>
        /// The number of flushes that have occurred (resets at the start of a plot). Normally this will be 0 (Shake) or 2 (Strip).
        /// </summary>
        public int FlushCount { get; private set; }

        /// <summary>
        /// Indicates whether the device can operate in the specified <paramref name="collectionMode" />.
        /// </summary>
        /// <param name="collectionMode">The collection mode.</param>
        /// <returns>A value indicating whether the device can operate in the specified <paramref name="collectionMode" />.</returns>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            // Only Shake is accepted, which is why the flush logic below acts only in Shake mode.
            return collectionMode == CollectionMode.Shake;
        }

        #region Overrides of H2CollectionProvider

        /// <summary>
        /// Override to add custom action when diagnostics enabled
        /// </summary>
        protected override void OnDiagnosticsEnable()
        {
            // The separator is opened without waiting for it; base is not called here.
            if (DspModule.DspActuator3.State != ActuatorState.Open)
            {
                DspModule.DspActuator3.Open();
            }

            if (DspModule.DspActuator4.State != ActuatorState.Closed)
            {
                // The wait is capped at twice the close transition time, so 400 gives at most 800;
                // execution continues whether or not the wait timed out.
                DspModule.DspActuator4.Close().CommandWaitHandle.WaitOne(DspModule.DspActuator4.CloseTransitionTime * 2);
            }

            
        }

        /// <summary>
        /// Override to add custom action when diagnostics disabled
        /// </summary>
        protected override void OnDiagnosticsDisable()
        {
            // Base runs first, then the auxiliary actuator is reopened with the same
            // double-transition-time cap on the wait.
            base.OnDiagnosticsDisable();
            
            if (DspModule.DspActuator4.State != ActuatorState.Open)
            {
                DspModule.DspActuator4.Open().CommandWaitHandle.WaitOne(DspModule.DspActuator4.OpenTransitionTime * 2);
            }
        }

        /// <summary>
        /// Overridden to set default actuator values when starting a new sample
        /// </summary>
        public override void ExitGlean()
        {
            // After base handling, the separator is reopened if it is in any state other than
            // Open.
            base.ExitGlean();
            
            if (DspModule.DspActuator3.State != ActuatorState.Open)
            {
                DspModule.DspActuator3.Open();
            }
        }

        /// <summary>
        /// Callback for when a cycle starts
        /// </summary>
        /// <param name="observer">The observer for the cycle starting</param>
        /// <param name="currentCycle">The cycle that is starting</param>
        /// <param name="flush">Whether or not it's a flush that is starting</param>
        protected override void OnCycleStarted(int observer, int currentCycle, bool flush)
        {
            // FlushCount counts flush cycle starts since the last plot start; it is incremented
            // before base so base handling already sees the new count.
            if (flush)
            {
                FlushCount++;
            }
            base.OnCycleStarted(observer, currentCycle, flush);
        }

        /// <summary>
        /// Override for flush specific handling
        /// </summary>
        /// <param name="collectionMode"></param>
        protected override void Cycle(CollectionMode collectionMode)
        {
            // In Shake mode, if an Action cycle script is running or queued, base cycling is
            // skipped and only the pending-flush flag is set, so the clear delay is left to
            // WhenCycleScriptCompletes.
            if (collectionMode == CollectionMode.Shake && ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Action, 1))
            {
                _flushRequested = true;
                Logger.Warn("Flush requested but cycle in progress. Clear delay will not be enabled until cycle completes");
            }
            else
            {
                base.Cycle(collectionMode);
            }

            // In Shake mode the flag is set on both branches, so every Shake cycle request marks a
            // flush as pending.
            if (collectionMode == CollectionMode.Shake)
            {
                _flushRequested = true;
                Logger.Debug("Cycle called flush requested set true.");
            }
        }

        /// <summary>
        /// Override to queue flush cycles on H2 models if necessary. Called on H2 devices only
        /// </summary>
        /// <param name="collectionMode">The current collection mode</param>
        protected override void OnCountdownTimerExpired(CollectionMode collectionMode)
        {
            // Same pattern as Cycle: a running or queued Action script defers base handling, and
            // Shake mode always sets the pending-flush flag.
            if (collectionMode == CollectionMode.Shake && ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Action, 1))
            {
                _flushRequested = true;
                Logger.Warn("Countdown expired but cycle in progress. Clear delay will not be enabled until cycle completes");
            }
            else
            {
                base.OnCountdownTimerExpired(collectionMode);
            }

            if (collectionMode == CollectionMode.Shake)
            {
                _flushRequested = true;
                Logger.Debug("On Countdown Timer Expired flush requested set true.");
            }
        }

        /// <summary>
        /// Callback for when the plot is completed on the device
        /// </summary>
        /// <param name="observer">Observer on which the plot completed</param>
        /// <param name="currentCycle">The current cycle</param>
        protected override void OnPlotCompleted(int observer, int currentCycle)
        {
            // Base handling runs before the flush flag is cleared and the counts are checked.
            base.OnPlotCompleted(observer, currentCycle);

            // With FlushesDuringStrip at 1, a count of 2 logs the exceeded error and also the
            // final-flush debug line, because both checks pass. A count of 0 logs the less-than
            // error. These checks only log and never change state.
            if (CollectionMode == CollectionMode.Shake)
            {
                _flushRequested = false;
                Logger.Debug("On Plot completed flush requested set false.");

                if (FlushCount > FlushesDuringStrip)
                {
                    Logger.ErrorFormatted("Flush count {0} exceeded the expected number of flushes {1}", FlushCount, FlushesDuringStrip);
                }

                if (FlushCount >= FlushesDuringStrip)
                {
                    Logger.DebugFormatted("Completed final flush {0}/{1}", FlushCount, FlushesDuringStrip);
                }
                else
                {
                    Logger.ErrorFormatted("Completing plot but flush count {0} is less than required {1} flushes during strip", FlushCount, FlushesDuringStrip);
                }

                Logger.InfoFormatted("Completed plot. Flush count: {0}", FlushCount);
            }
        }

        /// <summary>
        /// When a cycle script completes, decide what to do next
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            // Skip evaluation of flush count once we're waiting for weight stabilization
            if (e.ScriptType != CycleScriptType.WeightStabilizing)
            {
                // Every script type except WeightStabilizing goes to base first; WeightStabilizing
                // calls base after EvaluateSmartFlush, so base sees the updated FlushesRemaining
                // and any newly queued script.
                base.WhenCycleScriptCompletes(sender, e);
            }

            switch (e.ScriptType)
            {
                // When cycle completes, if we require flush, enable the clear delay
                case CycleScriptType.Action:
                {
                    // Real-time data is re-enabled after each Action script when it has been
                    // requested.
                    if (this.IsRealTimeDataRequested)
                    {
                        this.EnableRealTimeData();
                    }

                    // The clear delay is enabled only when a flush is pending, the delay is not
                    // already on, and no WeightStabilizing script is running or queued; otherwise
                    // only a message is logged.
                    if (_flushRequested)
                    {
                        if (AnalogModule.IsClearDelayEnabled == false)
                        {
                            if (ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.WeightStabilizing, 1) == false)
                            {
                                Logger.Debug("Cycle Script Completed Enabling clear delay.");
                                AnalogModule.EnableClearDelay(false);
                            }
                            else
                            {
                                Logger.Warn("Flush script was already queued when cycle script completed");
                            }
                        }
                        else
                        {
                            Logger.Info("Clear delay was already enabled when cycle completed");
                        }
                    }
                    break;
                }
                case CycleScriptType.WeightStabilizing:
                {
                    // The pending flag is cleared before the evaluation, which may queue another
                    // flush.
                    _flushRequested = false;
                    Logger.Debug("Cycle Script Completed evaluating smart flush.");
                    EvaluateSmartFlush(e);
                    base.WhenCycleScriptCompletes(sender, e);
                    break;
                }
            }
        }

        private void EvaluateSmartFlush(CycleScriptCompletedEventArgs e)
        {
            // The only caller passes WeightStabilizing events, so this check returns early only if
            // it is called another way.
            if (e.ScriptType != CycleScriptType.WeightStabilizing)
            {
                return;
            }

            bool additionalFlushRequired;

            // If we've hit 2 flushes we don't need to check anything else
            if (FlushCount == 2)
            {
                // Two flush cycles since plot start end the check with no further flush.
                additionalFlushRequired = false;
                Logger.Info("Completed double flush");
            }
            else if (SmartFlushPercentage <= 0)
            {
                // A percentage of 0 or less always queues the second flush.
                Logger.DebugFormatted("Smart flush is disabled, 2nd flush will be run automatically");
                additionalFlushRequired = true;
            }
            else
            {
                // The cast throws InvalidCastException if the aggregator is any other type.
                var aggregator = (SubSampleGrainMeasurementAggregator)GrainMeasurementAggregator;

                // The weight for the current observer, cycle and sub-cycle is compared with an
                // average of the DSP "TestWeightWeight" property, looked up with FlushCount as the
                // cycle index.
                var cycleValue = aggregator.GetSubSampleWeightData(CurrentObserver, CurrentCycle, this.CurrentSubCycle);
                var testWeightValue = aggregator.GetSubSampleDependencyPropertyAverage(
                    CurrentObserver,
                    FlushCount,
                    DspModule.GetProperty("TestWeightWeight"));

                // Converts a percentage to a fraction; 25 becomes 0.25.
                var flushRatio = SmartFlushPercentage * 0.01;

                if (testWeightValue != null && cycleValue != null)
                {
                    double testWeight = testWeightValue.Data;
                    // Example: a test weight of 4.0, a MinimumWeightThreshold of 2.0 and a ratio
                    // of 0.25 give max(1.0, 0.5) + 0.01 = 1.01. A flush weight of 1.2 then queues
                    // a second flush, while 0.9 does not.
                    double smartWeight = Math.Max(testWeight * flushRatio, MinimumWeightThreshold * flushRatio) + 0.01;

                    if (cycleValue.Data > smartWeight)
                    {
                        Logger.InfoFormatted("The flush weight {0:N2} exceeded the smart weight {1:N2}. Double flush required", cycleValue.Data, smartWeight);
                        additionalFlushRequired = true;
                    }
                    else
                    {
                        Logger.InfoFormatted("Flush weight {0:N2} was less than smart weight requirement {1:N2} (avg: {2:N2}) only 1 flush needed", cycleValue.Data, smartWeight, testWeight);
                        additionalFlushRequired = false;
                        _smartFlushCount = 1;
                    }
                }
                else if (cycleValue == null || cycleValue.Data > (MinimumWeightThreshold * flushRatio))
                {
                    // Reached when either value is null. A missing flush weight, or one above
                    // threshold × ratio, is treated as needing a second flush.
                    Logger.Warn("Additional cycle data could not be determined for smart flush assessment.  Assuming double flush is neccessary");
                    if (cycleValue == null)
                    {
                        Logger.Info("FlushWeightData was null.");
                    }
                    else
                    {
                        Logger.InfoFormatted("Data {0} was greater than MinimumWeightThreshold {1} x SmartFlushRatio {2}, {3}", cycleValue.Data, MinimumWeightThreshold, flushRatio, MinimumWeightThreshold * flushRatio);
                    }
                    additionalFlushRequired = true;
                }
                else
                {
                    // The test weight was missing, but the flush weight was at or below threshold
                    // × ratio, so one flush is enough.
                    additionalFlushRequired = false;
                    Logger.InfoFormatted("Additional flush is not required because flush weight did not exceed minimum weight threshold");
                    _smartFlushCount = 1;
                }
            }

            if (additionalFlushRequired)
            {
                // FlushesRemaining rises by one and one more WeightStabilizing script is queued
                // for the current observer.
                FlushesRemaining++;
                _smartFlushCount = 2;
                Logger.InfoFormatted("Flush count is at {0}/{1}. Queuing additional flush. Remaining: {2}", FlushCount, FlushesDuringStrip, FlushesRemaining);
                // Add flush scripts until we've seen the correct number of flushes again, then end sample.
                QueueScript(CycleScriptType.WeightStabilizing, CurrentObserver);
            }
        }

        /// <summary>
        /// Callback for when a cycle script completes
        /// </summary>
        /// <param name="e"></param>
        protected override bool IsFlushComplete(CycleScriptCompletedEventArgs e)
        {
            // With FlushesDuringStrip at 1, the flush counts as complete once at least one flush
            // cycle has started since the plot began.
            if (FlushCount < FlushesDuringStrip)
            {
                Logger.InfoFormatted("Flush not yet complete. {0} remaining, {1}/{2}", FlushesRemaining, FlushCount, FlushesDuringStrip);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Callback for when a plot starts
        /// </summary>
        /// <param name="observer">The observer for the plot that is starting</param>
        /// <param name="currentCycle">The cycle where the plot is starting.</param>
        protected override void OnPlotStarted(int observer, int currentCycle)
        {
            // The counters are reset before base handling, so the new plot starts from zero
            // flushes.
            Logger.Info("Starting plot and resetting flush count");
            FlushCount = 0;
            _smartFlushCount = 1;
            base.OnPlotStarted(observer, currentCycle);
        }

        #endregion

        #endregion
    }
}
