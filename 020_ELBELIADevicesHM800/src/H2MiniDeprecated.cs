/*
 * Runs a strip-plot grain device built on the shared HM800 legacy device, hides and retargets
 * module properties, and decides after each flush whether a second flush is needed. Collection
 * runs through a small state machine held in State: a closed state closes the DSP gates and waits
 * for a level-detect trip, then a cycling state queues the observer-1 strip script and returns to
 * closed when that script completes. Each transition goes through SetState, which cleans up the
 * outgoing state, subscribes to the incoming one and initializes it. The device's _gate lock
 * serializes state swaps against clear-delay triggers. Flush counting is reset in OnPlotStarted,
 * raised in OnCycleStarted, judged in EvaluateSmartFlush and checked in IsFlushComplete and
 * OnPlotCompleted.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.Patterns;
using IronPython.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Commands.Handlers;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.HM800.Python.HM800ActuatorControlModule;
using ELBELIA.Devices.Scripting;
using JS.Common.Units;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.PropertyGrouping;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;
using Resource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Device with a single observer that collects only in strip-plot mode. Both constructors
    /// finish in SetupDevice, so module properties are already overridden and script variables
    /// registered when construction returns.
    /// </summary>
    [Obsolete]
    public class H2MiniDeprecated : H2LegacyDevice
    {
        private const string DeviceName = "H2 Mini";

        /// <summary>
        /// Returned by TotalObservers; the cycling state and the flush logic address observer 1.
        /// </summary>
        private const int ObserversCount = 1;
        /// <summary>
        /// Filled once in SetupDevice from the executing assembly's informational version; it is
        /// not the firmware version.
        /// </summary>
        private string _version;
        /// <summary>
        /// Passed to the firmware installer in SetupDevice so that firmware below 4.80 fails the
        /// version check for this device.
        /// </summary>
        private readonly FirmwareVersionRequirement _minimumH2MiniVersion = FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion( new Version(4,80)));

        /// <summary>
        /// Builds a CAN-backed module builder with AdditionalDspActuators set, which the DSP
        /// actuators 1 to 4 used throughout this class depend on.
        /// </summary>
        public H2MiniDeprecated(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName),
             new CanH2ModuleBuilder(new CanCommunication(logger), logger) { AdditionalDspActuators = true }, logger)
        {
        }

        public H2MiniDeprecated(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // Runs after the base constructor, because it uses AnalogModule, DspModule and
            // ActuatorModule1, which the base sets up from the module builder.
            SetupDevice();
        }

        protected override void Dispose(bool disposing)
        {
            // The state is cancelled with force after base disposal; the cycling state only
            // releases its script subscription when force is true.
            base.Dispose(disposing);
            if (State != null)
                State.Cancel(true);
        }

        protected override bool EnableDevice()
        {
            // Level-detect handling runs only when the base enable succeeded; a failed enable
            // returns false untouched.
            var baseResult = base.EnableDevice();
            if (baseResult)
            {
                // Blocks for up to ModulePingTimeout for fresh level readings, so the
                // missing-detect flags below reflect the current hardware; if the wait times out
                // the flags keep their earlier values.
                AnalogModule.CommandExecutor.RetrieveLevelReadings().CommandWaitHandle.WaitOne(ModulePingTimeout);
                // When both level detects are missing, the branches below are not reached, so
                // LevelTripTrigger is only changed while at least one detect is present. With both
                // detects missing, a warning is raised, but the device still reports that it is
                // enabled.
                if (AnalogModule.IsLeftLevelDetectMissing && AnalogModule.IsRightLevelDetectMissing)
                {
                    Logger.Warn("No level detect appears to be connected");
                    if (AnalogModule.IsRightLevelDetectMissing)
                    {
                        RaiseWarningOccurred(new WarningEventArgs(Properties.Resources.H2MiniDeprecated_EnableDevice_Level_detect_missing_or_disconnected));
                        return baseResult;
                    }
                }
                else if (AnalogModule.IsLeftLevelDetectMissing && !AnalogModule.IsRightLevelDetectMissing)
                {
                    // Only the right detect is present, so trips are taken from the right side.
                    AnalogModule.LevelTripTrigger = TripTrigger.Right;
                }
                else if (AnalogModule.IsRightLevelDetectMissing)
                {
                    // Reached when only the right detect is missing (the both-missing case was
                    // handled above), so the left side triggers.
                    AnalogModule.LevelTripTrigger = TripTrigger.Left;
                }
                else
                {
                    // Both detects present: the left side is used, matching the left-only
                    // labelling set up in OverrideProperties.
                    AnalogModule.LevelTripTrigger = TripTrigger.Left;
                }
            }

            return baseResult;
        }

        /// <summary>
        /// Serializes state swaps in WhenStateChanges against WhenClearDelayTriggers, so a
        /// clear-delay trigger never sees State half-replaced.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// With smart flush off this is always 2. With it on, it follows _smartFlushCount: 1 after
        /// OnPlotStarted, and 2 once EvaluateSmartFlush queues a second flush. Example: percentage
        /// 20, first flush judged light, so the count stays 1 and one flush completes the strip.
        /// </summary>
        public override int FlushesDuringStrip { get { return SmartFlushPercentage > 0 ? _smartFlushCount : 2; } }
        public override string Name { get { return DeviceName; } }
        public override int TotalObservers { get { return ObserversCount; } }
        public override string Version { get { return _version; } }

        /// <summary>
        /// Current collection state; null before collection starts and after a transition whose new
        /// state is null.
        /// </summary>
        public H2MiniState State { get; private set; }
        /// <summary>
        /// HM800 Python module for accessing convenience method for sepeare open and close, as well as gates
        /// </summary>
        internal ActuatorControl ActuatorControl { get; private set; }

        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            // Only strip-plot collection is supported; SetupDevice also forces CollectionMode to
            // StripPlot.
            return collectionMode == CollectionMode.StripPlot;
        }

        protected override void StartCollection(CollectionMode collectionMode)
        {
            // Collection is marked halted before the background work starts, so consumers see
            // "Initializing" until the closed state is in place.
            CollectionHaltedMessage = "Initializing";
            IsCollectionHalted = true;
            RaiseIsCollectionHaltedChanged();
            // The base start and the closed state's initialization run on a pool thread. Closing
            // the gates can wait on the actuator control call in InitializeState, so
            // StartCollection returns at once and the halted flag is cleared only after both steps
            // finish.
            Task.Factory.StartNew(() =>
            {
                base.StartCollection(collectionMode);

                // Entering the closed state closes any open DSP gate and arms the level-detect
                // trip that starts the first cycle.
                SetState(new H2MiniClosedState(this));

                IsCollectionHalted = false;
                RaiseIsCollectionHaltedChanged();
            });
        }

        public override void StopCollection()
        {
            base.StopCollection();
            if (State != null)
            {
                // Unsubscribing first means a transition raised while cleaning up no longer
                // reaches SetState. State itself is kept, so Dispose can still cancel it.
                State.StateChanged -= WhenStateChanges;
                State.CleanupState();
            }
        }

        protected override void WhenClearDelayTriggers(object sender, EventArgs e)
        {
            lock (_gate)
            {
                // Cancel(false) succeeds only for a closed state that has not yet moved on: the
                // closed state then stops waiting for a trip and flushing begins through the base
                // handler. A cycling state refuses a non-forced cancel, so the clear delay is
                // re-armed instead and the running cycle is left alone.
                if (State.Cancel(false))
                {
                    IsFlushing = true;
                    base.WhenClearDelayTriggers(sender, e);
                }
                else
                {
                    // Re-enables the clear delay so the trigger can fire again once the current
                    // cycle ends.
                    AnalogModule.EnableClearDelay(UseLevelDetectsForStripMode);
                }
            }
            
        }

        protected override void OnCycleStarted(int observer, int currentCycle, bool flush)
        {
            if (flush)
            {
                // Counts each flush cycle as it starts; OnPlotStarted resets the count and
                // EvaluateSmartFlush, IsFlushComplete and OnPlotCompleted compare against it.
                FlushCount++;
            }
            base.OnCycleStarted(observer, currentCycle, flush);
        }

        protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            // Runs before the base handler so a second flush is queued and FlushesDuringStrip
            // updated before the base decides what happens next.
            EvaluateSmartFlush(e);
            base.WhenCycleScriptCompletes(sender, e);
        }

        /// <summary>
        /// Decides after each flush script whether to queue another flush. The threshold is the
        /// larger of the mean weight of earlier cycles and MinimumWeightThreshold, each scaled by
        /// SmartFlushPercentage, plus 0.01. Example: percentage 20 gives a multiplier of 0.2. With
        /// a mean of 50 and a minimum of 30, the threshold is max(10, 6) + 0.01 = 10.01. A flush
        /// weight of 12 queues a second flush, while 8 leaves _smartFlushCount at 1.
        /// </summary>
        private void EvaluateSmartFlush(CycleScriptCompletedEventArgs e)
        {
            if (e.ScriptType != CycleScriptType.Flush)
            {
                return;
            }

            bool needsAdditionalFlush;
            // The second flush of a plot never asks for a third.
            if (FlushCount == 2)
            {
                needsAdditionalFlush = false;
                Logger.Info("Completed double flush");
            }
            else if (SmartFlushPercentage <= 0)
            {
                // With smart flush off, every first flush is followed by a second one.
                Logger.DebugFormatted("Smart flush is disabled, 2nd flush will be run automatically");
                needsAdditionalFlush = true;
            }
            else
            {
                // The flush's own weight is read for the event's observer and the current cycle
                // number.
                var flushWeightData = GrainMeasurementAggregator.GetWeightData(e.Observer, CurrentCycle);

                var count = 0;
                double total = 0;
                // Averages cycles 1 to CurrentCycle - 1 and skips cycles with no weight data, so
                // count can be 0 even when earlier cycles ran.
                for (var x = 1; x < CurrentCycle; x++)
                {
                    var data = GrainMeasurementAggregator.GetWeightData(CurrentObserver, x);
                    if (data == null)
                    {
                        continue;
                    }
                    total += data.Data;
                    count++;
                }

                var percentageMultiplier = SmartFlushPercentage * 0.01;

                if (count > 0 && flushWeightData != null)
                {

                    var average = total / count;
                    // The 0.01 margin keeps a flush weight exactly equal to the scaled value from
                    // forcing a second flush.
                    var weightThreshold =
                        Math.Max(average*percentageMultiplier, MinimumWeightThreshold*percentageMultiplier) + 0.01;

                    if (flushWeightData.Data > weightThreshold)
                    {
                        Logger.InfoFormatted("The flush weight {0:N2} exceeded the smart weight {1:N2}. Double flush required",
                            flushWeightData.Data, weightThreshold);
                        needsAdditionalFlush = true;
                    }
                    else
                    {
                        Logger.InfoFormatted(
                            "Flush weight {0:N2} was less than smart weight requirement {1:N2} (avg: {2:N2} cycles: {3}) only 1 flush needed",
                            flushWeightData.Data, weightThreshold, average, count);
                        needsAdditionalFlush = false;
                        // Keeps FlushesDuringStrip at 1 so IsFlushComplete accepts the single
                        // flush.
                        _smartFlushCount = 1;
                    }
                }
                else if (flushWeightData == null || flushWeightData.Data > MinimumWeightThreshold*percentageMultiplier)
                {
                    Logger.Warn("Additional cycle data could not be determined for smart flush assessment.  Assuming double flush is neccessary");
                    needsAdditionalFlush = true;
                }
                else
                {
                    needsAdditionalFlush = false;
                    Logger.InfoFormatted("Additional flush is not required because flush weight did not exceed minimum weight threshold");
                    // The flush weight is known and within the scaled minimum, so one flush is
                    // enough.
                    _smartFlushCount = 1;
                }
            }


            if (needsAdditionalFlush)
            {
                // FlushesRemaining is raised and the flush target set to 2 before the script is
                // queued, so the base cycle logic and IsFlushComplete see the pending flush.
                FlushesRemaining++;
                _smartFlushCount = 2;
                Logger.InfoFormatted("Flush count is at {0}/{1}. Queuing additional flush. Remaining: {2}", FlushCount,
                    FlushesDuringStrip, FlushesRemaining);
                QueueScript(CycleScriptType.Flush, CurrentObserver);
            }


        }


        protected override void OnPlotCompleted(int observer, int currentCycle)
        {
            // More flushes than expected is logged as an error but does not stop completion.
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

            // Returning to the closed state closes the gates and waits for the next level trip
            // before the base completes the plot.
            SetState(new H2MiniClosedState(this));
            IsFlushing = false;
            base.OnPlotCompleted(observer, currentCycle);
            Logger.InfoFormatted("Completed plot. Flush count: {0}", FlushCount);
        }

        protected override bool IsFlushComplete(CycleScriptCompletedEventArgs e)
        {
            // Keeps the plot open until the flush target is reached: with a target of 2 and one
            // flush done, this returns false.
            if (FlushCount < FlushesDuringStrip)
            {
                Logger.InfoFormatted("Flush not yet complete. {0} remaining, {1}/{2}", FlushesRemaining, FlushCount, FlushesDuringStrip);
                return false;
            }
            return true;
        }

        protected override void OnPlotStarted(int observer, int currentCycle)
        {
            Logger.Info("Starting plot and resetting flush count");
            // Starts each plot at zero flushes and a target of one; EvaluateSmartFlush raises the
            // target to 2 when needed.
            FlushCount = 0;
            _smartFlushCount = 1;

            base.OnPlotStarted(observer, currentCycle);
        }

        private bool _isFlushing;
        /// <summary>
        /// Starts at 2 so FlushesDuringStrip reads 2 before the first plot; OnPlotStarted lowers it
        /// to 1.
        /// </summary>
        private int _smartFlushCount = 2;

        public bool IsFlushing { get { return _isFlushing; } private set { _isFlushing = value; } }

        public int FlushCount { get; private set; }

        /// <summary>
        /// Order matters: the old state is cleaned up before the new one is wired in, and
        /// InitializeState runs only after State points at the new state. When a transition is in
        /// progress, the old state's cleanup also runs again in TryToChangeState after its event
        /// returns.
        /// </summary>
        private void SetState(H2MiniState state)
        {
            if (State != null)
            {
                State.CleanupState();
            }
            state.StateChanged += WhenStateChanges;
            State = state;
            State.InitializeState();
        }

        private void SetupDevice()
        {
            // Lowers the firmware version check to the H2 Mini minimum for this device.
            HM800FirmwareInstaller.OverrideVersionRequirement(_minimumH2MiniVersion);
            // ActuatorModule1 is allowed to be absent without failing the device, although its
            // actuators are still named below.
            IgnoreMissingModule(ActuatorModule1);

            AnalogModule.GrainGageSystem = GrainGageSystem.MiniH2;
            // First throws InvalidOperationException if the assembly has no informational-version
            // attribute, which would make construction fail.
            var version = (AssemblyInformationalVersionAttribute[])
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            _version = version.First().InformationalVersion;
            ActuatorControl = new ActuatorControl(this, Logger);
            CollectionMode = CollectionMode.StripPlot;
            UseLevelDetectsForStripMode = true;
            // Exposes the flush state to cycle scripts under these names, using the values current
            // at construction: false and 0.
            ScriptRunner.AddVariable(new ScriptVariable("is_flushing", IsFlushing));
            ScriptRunner.AddVariable(new ScriptVariable("flush_count", FlushCount));
            // Runs before the actuator names below, so the Aux name given to
            // ActuatorModule1.Actuator4 inside it is followed by the numbered auxiliary name.
            OverrideProperties();
            ActuatorModule1.Actuator1.SetActuatorName(string.Format("{0} {1}", Resource.Auxilliary, 1));
            ActuatorModule1.Actuator2.SetActuatorName(string.Format("{0} {1}", Resource.Auxilliary, 2));
            ActuatorModule1.Actuator3.SetActuatorName(string.Format("{0} {1}", Resource.Auxilliary, 3));
            ActuatorModule1.Actuator4.SetActuatorName(string.Format("{0} {1}", Resource.Auxilliary, 4));
            DspModule.DspActuator1.SetActuatorName(Resource.TopGateActuatorName);
            DspModule.DspActuator2.SetActuatorName(Resource.BottomGateActuatorName);
            DspModule.DspActuator3.SetActuatorName(Resource.SeparatorActuatorName);
            DspModule.DspActuator4.SetActuatorName(Resource.Auxilliary);
            // Registers the smart-flush setting as a 0 to 100 value in steps of 1, in percent,
            // grouped with the weight sensor settings; a value of 0 turns smart flush off
            // throughout this class.
            RegisterProperty(() => SmartFlushPercentage, 
                   new DevicePropertyMetadata(Properties.Resources.H2MiniDeprecated_SetupDevice_Smart_Flush_Percentage,
                      Properties.Resources.H2MiniDeprecated_SetupDevice_A_2nd_flush_will_only_be_run_if_it_appears_neccessary_based_on_the_percentage_of_weight_in_the_previous_flush__Reduces_the_total_cycle_time_by_avoiding_an_unneccessary_double_flush_,
                        new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(0,100,1),
                        new DecimalValueFormatter(3,1),
                        new DevicePropertyUnits(Unit.Percent)))).AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
        }

        public double SmartFlushPercentage
        {
            // Backed by the property store, so values set through the settings grid and through
            // this property are the same value.
            get { return GetPropertyValue(() => SmartFlushPercentage); }
            set { SetPropertyValue(() => SmartFlushPercentage, value); }
        }

        protected override void OnDiagnosticsEnable()
        {
            // Diagnostics open the DSP actuator scripts know as "separator", if it is not already
            // open.
            if (DspModule.DspActuator3.State != ActuatorState.Opened)
            {
                DspModule.DspActuator3.Open();
            }
        }

        public override void DisableDiagnostics()
        {
            base.DisableDiagnostics();

            if (DspModule.DspActuator3.State != ActuatorState.Closed)
            {
                // Closes the separator and waits for its close transition time plus 100 ms. A
                // timeout or a command exception is logged; diagnostics are still disabled.
                var result =  DspModule.DspActuator3.Close();

                if (!result.CommandWaitHandle.WaitOne(DspModule.DspActuator3.CloseTransitionTime + 100) ||
                    result.Exception != null)
                {
                    Logger.ErrorFormatted("Failed to close separator upon disabling diagnostics");
                }
            }
        }

        protected override void AddActuatorScriptVariables()
        {
            // Without a DSP module the base variables are used and none of the DSP aliases or
            // header lines are added.
            if (DspModule == null)
            {
                base.AddActuatorScriptVariables();
                return;
            }

            // The DSP actuator 2 aliases are added under the check on actuator 1, so they depend
            // on actuator 1 being present.
            if (DspModule.DspActuator1 != null)
            {
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act1", DspModule.DspActuator1));
                ScriptRunner.AddVariable(new ScriptVariable("top", DspModule.DspActuator1));
                ScriptRunner.AddVariable(new ScriptVariable("plot", DspModule.DspActuator2));
                ScriptRunner.AddVariable(new ScriptVariable("bottom", DspModule.DspActuator2));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act2", DspModule.DspActuator2));

            }

            if (DspModule.DspActuator3 != null)
            {
                ScriptRunner.AddVariable(new ScriptVariable("separator", DspModule.DspActuator3));
                // Likewise, actuator 4 aliases hang on the actuator 3 check.
                ScriptRunner.AddVariable(new ScriptVariable("dsp_aux", DspModule.DspActuator4));
                ScriptRunner.AddVariable(new ScriptVariable("aux", DspModule.DspActuator4));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act3", DspModule.DspActuator3));
                ScriptRunner.AddVariable(new ScriptVariable("dsp_act4", DspModule.DspActuator4));
            }

            // The auxiliary module actuators are always exposed, even though that module may be
            // missing.
            ScriptRunner.AddVariable(new ScriptVariable("aux1", ActuatorModule1.Actuator1));
            ScriptRunner.AddVariable(new ScriptVariable("aux2", ActuatorModule1.Actuator2));
            ScriptRunner.AddVariable(new ScriptVariable("aux3", ActuatorModule1.Actuator3));
            ScriptRunner.AddVariable(new ScriptVariable("aux4", ActuatorModule1.Actuator4));
            // Header lines are prepended to scripts, so every script can use the DSP control
            // helpers as dsp_control or dsp.
            ScriptRunner.Header.Add("from hm800dsp import *");
            ScriptRunner.Header.Add("dsp_control = DspControl(device, logger)");
            ScriptRunner.Header.Add("dsp = dsp_control");

        }







        /// <summary>
        /// Routes weight readings from the DSP module into the analog module and trims the property
        /// groups to what this device uses. Streaming is switched off and the analog weight
        /// property is queried from the DSP on demand. Right-level, load-cell and streaming
        /// properties are hidden, and the gate timing ranges are narrowed.
        /// </summary>
        private void OverrideProperties()
        {
            // Installs the DSP-aware handler for reply 122 on the analog module's command
            // executor.
            AnalogModule.CommandExecutor.RegisterReplyHandler(122,
                    new H2MiniWeightDataCommandHandler(DspModule)); //weight data command handler needed to override treatment of TestWeightWeight value


            // These three handlers copy DSP values into analog-module properties, so code reading
            // the analog module sees DSP weights.
            DspModule.GetProperty("TestWeightWeight").ValueReceived += WhenTestWeightWeightValueIsReceived;
            DspModule.GetProperty(DspModule.TestWeightTareCheckPropertyName).ValueReceived += WhenTestWeightTareCheckReceived;
            DspModule.GetProperty("TestWeightUncompensatedWeight").ValueReceived += WhenUncompensatedTestWeightWeightReceived;



            // Streaming is off in every mode; weight now arrives only through the query function
            // set below.
            DspModule.WeightPoller.DisableStreaming();
            DspModule.CollectionWeightStreamingRate = DspStreamingRate.Off;
            DspModule.DiagnosticsWeightStreamingRate = DspStreamingRate.Off;

            var grainVolumeDeviceProperty = AnalogModule.GetProperty("AnalogWeight");
            // Clearing the poller and replacing the query makes each read of AnalogWeight a
            // request to the DSP for test-weight data.
            grainVolumeDeviceProperty.Poller = null;
            grainVolumeDeviceProperty.QueryFunc = () => DspModule.RetrieveTestWeightData();

            var testWeightProperty = AnalogModule.GetProperty("EMTestWeight");


            // The electromechanical test weight is removed from diagnostics and data sources;
            // GHMTestWeight takes the plain test-weight label.
            AnalogModule.UnregisterDiagnostic(testWeightProperty, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(testWeightProperty, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(testWeightProperty);
            AnalogModule.OverrideMetadata("GHMTestWeight", new DevicePropertyMetadata(Resource.TestWeight));

            // Left-level properties are relabelled with index 1; only the tare is marked true.
            AnalogModule.OverrideMetadata("LeftLevelThreshold",
                        new DevicePropertyMetadata(string.Format(Resource.LevelOpenThresholdFormat, 1), false));
            AnalogModule.OverrideMetadata("LeftLevelReading",
                        new DevicePropertyMetadata(string.Format(Resource.LevelReadingFormat, 1), false));
            AnalogModule.OverrideMetadata("LeftLevelTare",
                        new DevicePropertyMetadata(string.Format(Resource.LevelTareFormat, 1), true));
            // The right-level properties are hidden from settings and diagnostics.
            AnalogModule.UnregisterSetting(AnalogModule.GetProperty("RightLevelThreshold"),
                ReservedPropertyGroupings.LevelSensorGrouping);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("RightLevelTare"),
                ReservedPropertyGroupings.LevelCategory);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("RightLevelReading"),
                ReservedPropertyGroupings.LevelCategory);


            var volumeProperty = AnalogModule.GetProperty("TestWeightVolume");
            AnalogModule.RegisterSetting(volumeProperty, ReservedPropertyGroupings.TestWeightSensorGrouping);



            var levelTripProperty = AnalogModule.GetProperty("LevelTripTrigger");
            // The trip side is not user-settable here; EnableDevice picks it from which detects
            // are present.
            AnalogModule.UnregisterSetting(levelTripProperty, ReservedPropertyGroupings.LevelSensorGrouping);



            var levelCloseProperty = AnalogModule.GetProperty("LevelCloseThreshold");
            AnalogModule.RegisterSetting(levelCloseProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            var hopperProperty = AnalogModule.GetProperty("HopperDelay");
            AnalogModule.RegisterSetting(hopperProperty, ReservedPropertyGroupings.LevelSensorGrouping);


            // Load-cell and end-of-period weight diagnostics are hidden from the weight category.
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("LoadCell1Voltage"), ReservedPropertyGroupings.WeightCategory);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("LoadCell2Voltage"), ReservedPropertyGroupings.WeightCategory);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("LoadCell3Voltage"), ReservedPropertyGroupings.WeightCategory);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("CompensatedWeightEop"), ReservedPropertyGroupings.WeightCategory);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("UncompensatedWeightEop"), ReservedPropertyGroupings.WeightCategory);
            AnalogModule.UnregisterDiagnostic(AnalogModule.GetProperty("WeightTare"), ReservedPropertyGroupings.WeightCategory);
          
            ActuatorModule1.Actuator4.SetActuatorName(Resource.AuxActuatorName);
         
            DspModule.UnregisterSetting(DspModule.GetProperty("CollectionWeightStreamingRate"),
                ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting(DspModule.GetProperty("DiagnosticsWeightStreamingRate"),
                ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting(DspModule.GetProperty("LoadCell1Coefficient"),
                ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting(DspModule.GetProperty("LoadCell2Coefficient"),
                ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting(DspModule.GetProperty("WeightTareWarningThreshold"),
                ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting(DspModule.GetProperty("LoadCellCount"),
                ReservedPropertyGroupings.WeightSensorGrouping);

            // AnalogWeight no longer depends on the load-cell and weight-status properties, since
            // its value now comes from the DSP.
            grainVolumeDeviceProperty.UnregisterDependency("LoadCell1Voltage");
            grainVolumeDeviceProperty.UnregisterDependency("LoadCell2Voltage");
            grainVolumeDeviceProperty.UnregisterDependency("LoadCell3Voltage");
            grainVolumeDeviceProperty.UnregisterDependency("CompensatedWeightEop");
            grainVolumeDeviceProperty.UnregisterDependency("UncompensatedWeightEop");
            grainVolumeDeviceProperty.UnregisterDependency("WeightErrorStatus");

            // Gate timing limits follow, all in 25 ms steps and milliseconds. Top gate: open
            // transition 300 to 600, open time 400 to 800, close transition 400 to 1600.
            DspModule.DspActuator1.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600)
                {IncrementSize = 25},
                  new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator1.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800)
                 {IncrementSize = 25},
                  new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator1.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
               new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 1600)
               {IncrementSize = 25},
                 new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            // Bottom gate: open transition 300 to 600, open time 0 to 1000, close transition 500
            // to 1600.
            DspModule.DspActuator2.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,
               new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600)
               {IncrementSize = 25},
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator2.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(0, 1000)
                  {IncrementSize = 25},
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator2.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
               new DevicePropertyValueMetadata(new NumericPropertyValueValidator(500, 1600)
               {IncrementSize = 25},
                        new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            // Separator: open transition 275 to 325, open time 600 to 1000, close transition 300
            // to 850.
            DspModule.DspActuator3.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(275, 325)
                {IncrementSize = 25},
                         new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator3.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(600, 1000)
                  {IncrementSize = 25},
                         new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            DspModule.DspActuator3.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
                 new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 850)
                  {IncrementSize = 25},
                         new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

        }

        private void WhenUncompensatedTestWeightWeightReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Copies the DSP uncompensated test weight into the analog module's
            // UncompensatedWeight, keeping its diagnostic flag.
            AnalogModule.TrySetPropertyValue("UncompensatedWeight", e.Value, e.Diagnostic);
        }

        private void WhenTestWeightTareCheckReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Forwards the DSP tare-check value to the analog module's tare-check property.
            AnalogModule.TrySetPropertyValue(AnalogModule.WeightTareCheckPropertyName, e.Value,
                e.Diagnostic);
        }


        /// <summary>
        /// Only logs; trips are acted on by the closed state's own subscription to
        /// LevelDetectTripped, which moves collection into cycling.
        /// </summary>
        protected override void WhenLevelDetectTrips(object sender, LevelDetectEventArgs e)
        {
            Logger.Info("Received level detect trip");
        }


        /// <summary>
        /// Raised by a state from TryToChangeState. The old state's subscription is removed under
        /// the device lock, then the new state is wired in through SetState; a null new state
        /// clears State.
        /// </summary>
        private void WhenStateChanges(object sender, H2MiniStateTransitionEventArgs e)
        {
            lock (_gate)
            {
                if (e.OldState != null)
                {
                    e.OldState.StateChanged -= WhenStateChanges;
                }

                if (e.NewState != null)
                {
                    SetState(e.NewState);
                }
                else
                {
                    State = null;
                }
            }
        }

        private void WhenTestWeightWeightValueIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Copies the DSP test weight into AnalogWeight with the extra true argument, unlike
            // the other two forwarders.
            AnalogModule.TrySetPropertyValue("AnalogWeight", e.Value, true, e.Diagnostic);
        }




        /// <summary>
        /// Base of the collection states. Each state moves on once: the first TryToChangeState sets
        /// HasTransitioned, and later calls throw. A cancel before that marks it cancelled, after
        /// which transitions are ignored. Both flags are read and set under the state's own Gate.
        /// </summary>
        public abstract class H2MiniState
        {
            /// <summary>
            /// A per-state lock, separate from the device's _gate.
            /// </summary>
            private readonly object _gate = new object();

            protected H2MiniState()
            {
            }


            public bool HasTransitioned { get; private set; }

            public bool IsCancelled { get; private set; }

            protected object Gate
            {
                get { return _gate; }
            }

            public abstract void InitializeState();
            protected internal abstract void CleanupState();

            /// <summary>
            /// Cancels pending plot operation, forces device to stop immediately
            /// </summary>
            /// <param name="force"></param>
            /// <returns>True if operation was cancelled, otherwise false.</returns>
            public virtual bool Cancel(bool force)
            {
                lock (Gate)
                {
                    // Only a state that has not moved on can be cancelled; force is ignored here
                    // and cleanup runs under the state's lock.
                    if (!HasTransitioned)
                    {
                        IsCancelled = true;
                        CleanupState();
                        return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// Calls CleanupState(), transition to next state
            /// </summary>
            protected void TryToChangeState(Func<H2MiniState> newStateCreator)
            {
                H2MiniState newState;
                lock (Gate)
                {
                    // A cancelled state drops the transition and raises no event.
                    if (IsCancelled)
                    {
                        return;
                    }

                    if (HasTransitioned)
                    {
                        // A second transition from the same state is an error.
                        throw new InvalidOperationException();
                    }

                    HasTransitioned = true;

                    // The new state is created under the lock, but the event is raised after the
                    // lock is released. The device handler takes the device lock, so the state
                    // lock is never held while waiting for it.
                    newState = newStateCreator();
                }

                RaiseStateChanged(new H2MiniStateTransitionEventArgs(this, newState));
                // Cleanup runs after the event, by which time the device has already cleaned up
                // this state and initialized the new one in SetState.
                CleanupState();
            }

            public event EventHandler<H2MiniStateTransitionEventArgs> StateChanged;

            private void RaiseStateChanged(H2MiniStateTransitionEventArgs args)
            {
                // Copying the delegate first keeps an unsubscribe between the check and the call
                // from causing a null call.
                var handler = StateChanged;
                if (handler != null)
                {
                    handler(this, args);
                }
            }


        }

        /// <summary>
        /// Waits with all DSP gates closed for a level-detect trip, then hands over to the cycling
        /// state.
        /// </summary>
        public class H2MiniClosedState : H2MiniState
        {

            private readonly H2MiniDeprecated _h2Mini;

            public H2MiniClosedState(H2MiniDeprecated h2Mini)
            {
                if (h2Mini == null)
                {
                    throw new ArgumentNullException("h2Mini");
                }

                _h2Mini = h2Mini;
            }

            public override void InitializeState()
            {
                // Collects each DSP actuator not already closed as an (actuator, 1) tuple for the
                // Python actuator control.
                var releaseActuators = new List<PythonTuple>();
                if (_h2Mini.DspModule.DspActuator1.State != ActuatorState.Closed)
                {
                    releaseActuators.Add(new PythonTuple(new object[] { _h2Mini.DspModule.DspActuator1, 1}));
                }

                if (_h2Mini.DspModule.DspActuator2.State != ActuatorState.Closed)
                {
                    releaseActuators.Add(new PythonTuple(new object[] {_h2Mini.DspModule.DspActuator2, 1}));
                }

                if (_h2Mini.DspModule.DspActuator3.State != ActuatorState.Closed)
                {
                    releaseActuators.Add(new PythonTuple(new object[] {_h2Mini.DspModule.DspActuator3, 1}));
                }
                if (_h2Mini.DspModule.DspActuator4.State != ActuatorState.Closed)
                {
                    releaseActuators.Add(new PythonTuple(new object[] {_h2Mini.DspModule.DspActuator4, 1}));
                }

                if (releaseActuators.Count > 0)
                {
                    // Closes all collected actuators in one call, with 15000 as its second
                    // argument; skipped when every actuator is already closed.
                    _h2Mini.ActuatorControl.multiple(releaseActuators, 15000);
                }

                // The subscription is made after the gates are closed, and CleanupState removes it
                // on transition or cancel.
                _h2Mini.AnalogModule.LevelDetectTripped += WhenLevelDetectTrips;

                // Level triggering may have been turned off by an earlier cycle, so it is
                // re-enabled for the next trip.
                if (_h2Mini.AnalogModule.IsLevelTriggerEnabled == false)
                {
                    _h2Mini.Logger.Info("Re-enabling enabling level detects");
                    _h2Mini.AnalogModule.EnableLevelTrigger();
                
                }
            }

            protected void WhenLevelDetectTrips(object sender, LevelDetectEventArgs e)
            {
                // Ignores trips that arrive after a cancel or a transition; TryToChangeState
                // checks again under the lock.
                if (IsCancelled || HasTransitioned)
                {
                    return;
                }
                TryToChangeState(() => new H2MiniCyclingState(_h2Mini));
            }

            protected internal override void CleanupState()
            {
                _h2Mini.AnalogModule.LevelDetectTripped -= WhenLevelDetectTrips;
            }



        }

        /// <summary>
        /// Runs one strip-observer script for observer 1 and returns to the closed state when it
        /// completes.
        /// </summary>
        public class H2MiniCyclingState : H2MiniState
        {
            private readonly H2MiniDeprecated _h2Mini;

            public H2MiniCyclingState(H2MiniDeprecated h2Mini)
            {
                if (h2Mini == null)
                {
                    throw new ArgumentNullException("h2Mini");
                }
                _h2Mini = h2Mini;
            }

            public override bool Cancel(bool force)
            {
                // A running cycle cannot be interrupted without force. Forced cancel only drops
                // the script subscription: it does not set IsCancelled, so the running script is
                // not stopped.
                if (force)
                {
                    CleanupState();
                    return true;
                }
                return false;
            }

            public override void InitializeState()
            {
                // The subscription is made before queuing, so the completion event of the queued
                // script is not missed.
                _h2Mini.ScriptRunner.CycleScriptCompleted += WhenScriptCompletes;
                _h2Mini.QueueScript(CycleScriptType.StripObserver, 1);
            }

            protected internal override void CleanupState()
            {
                _h2Mini.ScriptRunner.CycleScriptCompleted -= WhenScriptCompletes;
            }

            private void WhenScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
            {
                // Only the strip-observer script for observer 1 ends the cycle; flush and other
                // scripts are ignored here.
                if (e.ScriptType == CycleScriptType.StripObserver && e.Observer == 1)
                {
                    if (IsCancelled || HasTransitioned)
                    {
                        return;
                    }
                    TryToChangeState(() => new H2MiniClosedState(_h2Mini));
                }
            }
        }

        /// <summary>
        /// Carries the outgoing and incoming state from TryToChangeState to WhenStateChanges;
        /// NewState may be null.
        /// </summary>
        public class H2MiniStateTransitionEventArgs : EventArgs
        {
            public H2MiniStateTransitionEventArgs(H2MiniState oldState, H2MiniState newState)
            {
                OldState = oldState;
                NewState = newState;
            }

            public H2MiniState NewState { get; private set; }

            public H2MiniState OldState { get; private set; }
        }


    }
}
