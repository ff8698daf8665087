/*
 * Drives a three-hopper grain gage with two observers on an H2 legacy device, and adds strip-cycle
 * sequencing for verification mode to the base class. In verification, each level-detect trip on
 * an armed sensor queues a strip-verification script for both observers and then toggles which
 * right level sensor is armed. Completion counts decide when flush scripts are queued for both
 * observers, and the observer-2 flush completion toggles the trigger again. TotalCyclesStarted and
 * TotalCyclesCompleted are shared counters that plot start and plot completion reset, and
 * ManualFlush presets them. SetupH2Device must run first, because it reads the version and wires
 * ActuatorModule2.
 */
using System;
using System.Linq;
using System.Reflection;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Units;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
    public class TripleH2 : H2LegacyDevice, ITriHopperDevice, IHMGrainGage
    {
        #region Private Constants
        /// <summary>
        /// Used as the display Name and also as the name of the script runner built by the
        /// logger-only constructor.
        /// </summary>
        private const string DeviceName = "Triple H2";
        /// <summary>
        /// Returned by TotalObservers. The verification logic below always addresses observers 1
        /// and 2 by number.
        /// </summary>
        private const int ObserversCount = 2;
        #endregion

        #region Private Fields
        /// <summary>
        /// Null until SetupH2Device reads the assembly's informational version, so Version returns
        /// null before setup.
        /// </summary>
        private string _version;
        /// <summary>
        /// Set by ManualFlush and consumed and cleared by the next observer-1 plot start in
        /// verification mode.
        /// </summary>
        private bool _manualFlush;
        #endregion

        //Triple H has 4 actuators, 2 Observers
        public TripleH2(IDeviceLogger logger) : this(new DeviceScriptRunner(DeviceName), new CanH2ModuleBuilder(new CanCommunication(logger), logger), logger) { }

        /// <summary>
        /// Starts true and is flipped only by DisableManualCycle and EnableManualcycle. It is read
        /// by IsManualCycleAllowed and by the unsolicited-reply filter.
        /// </summary>
        private bool _isManualCycleAllowed = true;

        /// <summary>
        /// The logger-only constructor chains here with a script runner named after the device and
        /// a CAN module builder that shares the same logger.
        /// </summary>
        public TripleH2(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // Real-time data is not requested by default on this device.
            IsRealTimeDataRequested = false;
        }        


        /// <summary>
        /// Widens the accepted timing ranges only when the version string contains "dev", compared
        /// case-insensitively. Otherwise it does nothing and the ranges set elsewhere stay in
        /// force. It calls Version.ToLower, so it must run after _version is assigned;
        /// SetupH2Device calls it last for this reason.
        /// </summary>
        private void OverrideTimings()
        {
            if (Version.ToLower().Contains("dev"))
            {
                Logger.Warn("Opening up timings so Dana can play with things on the Triple H2 for Brightfield stuff");
                // The settings retrieval is only wrapped in a delegate here and is handed to the
                // WeighTime metadata, not called now. WeighTime may be set from 500 to 4000 ms in
                // 25 ms steps.
                Func<IDeviceCommandResult> getWeighTime = () => AnalogModule.RetrieveSettings(null);
                AnalogModule.OverrideMetadata("WeighTime", new DevicePropertyValueMetadata(new NumericPropertyValueValidator(500, 4000) { IncrementSize = 25}, getWeighTime, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

                // Each gate actuator on ActuatorModule1 gets its own open-transition, open-state
                // and close-transition range in milliseconds, all with 25 ms steps. For example,
                // Actuator1 opens in 100–1000 ms.
                ActuatorModule1.Actuator1.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 1000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator1.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(25, 4000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator1.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 2500) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator2.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 1500) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator2.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator2.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator3.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator3.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator3.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 8000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator4.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 8000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator4.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 4000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
                ActuatorModule1.Actuator4.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            }
        }

        /// <summary>
        /// Name of the device.
        /// </summary>
        /// 
        public override string Name
        {
            get { return DeviceName; }
        }

        /// <summary>
        /// Triple H2 has 2 observers.
        /// </summary>
        /// 
        public override int TotalObservers
        {
            get { return ObserversCount; }
        }

        /// <summary>
        /// Informational version of this assembly
        /// </summary>
        /// 
        public override string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Only calibration and verification are accepted. Every other collection mode returns
        /// false.
        /// </summary>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            return collectionMode == CollectionMode.Calibration || collectionMode == CollectionMode.Verification;
        }

        /// <summary>
        /// Incremented once for each script that queues successfully, whether strip or flush.
        /// ManualFlush presets it, and it returns to 0 when observer 2 completes a plot in
        /// verification.
        /// </summary>
        public int TotalCyclesStarted { get; protected set; }
        
        protected override void WhenLevelDetectTrips(object sender, LevelDetectEventArgs e)
        {
            // Trips are acted on only while collection is enabled in verification mode.
            // Calibration trips are logged and dropped here.
            if (!CollectionEnabled || CollectionMode != CollectionMode.Verification)
            {
                Logger.Warn("Received level trip but was ignored because collection is not in correct state");
                return;
            }

            Logger.InfoFormatted("Level detect trip received. L: {0} R: {1} R2: {2}", e.LeftTriggered, e.RightTriggered, e.Right2Triggered);

           // A right-side trip counts only if that sensor is armed in the current trigger flags:
           // Right needs the Right flag and Right2 needs the Right2 flag. A left trip is accepted
           // regardless of the flags.
           var rightTriggered = (AnalogModule.LevelTripTrigger.HasFlag(TripTrigger.Right) && e.RightTriggered)
                                || (AnalogModule.LevelTripTrigger.HasFlag(TripTrigger.Right2) && e.Right2Triggered);

            // Both operands are plain booleans that are already computed, so the non-short-circuit
            // | gives the same result as ||.
            if (e.LeftTriggered | rightTriggered)
            {
                // A failed queue is only logged, and the started count is not raised. When both
                // observers queue, one trip adds 2 to TotalCyclesStarted.
                if (QueueScript(CycleScriptType.StripVerification, 1))
                {
                    TotalCyclesStarted++;
                }
                else
                {
                    Logger.Warn("Left observer strip script not queued");
                }

                Logger.InfoFormatted("Queuing script for observer {0}. Total Started {1}", 1, TotalCyclesStarted);

                if (QueueScript(CycleScriptType.StripVerification, 2))
                {
                    TotalCyclesStarted++;
                }
                else
                {
                    Logger.Warn("Right observer strip script not queued");
                }

                Logger.InfoFormatted("Queuing script for observer {0}. Total Started {1}", 2, TotalCyclesStarted);

                // Runs after both observers are queued, so the next trip must come from the other
                // right sensor.
                ToggleTripTrigger();
            }
            else
            {
                // A trip on a sensor that is not armed starts no cycle. It logs each level against
                // its tare and raises a warning.
                Logger.Warn("Received a trip but it was not for the active trip triggers.  Ignoring trip");
                Logger.WarnFormatted("Level readings: L: {0}/{3} R: {1}/{4} R2: {2}/{5}",
                                     e.LeftLevel,
                                     e.RightLevel,
                                     e.Right2Level,
                                     AnalogModule.LeftLevelTare,
                                     AnalogModule.RightLevelTare,
                                     AnalogModule.Right2LevelTare);
                RaiseWarningOccurred(new WarningEventArgs(Resources.TripleH2_WhenLevelDetectTrips_Received_a_level_trip_for_inactive_level_sensor));
            }
        }

        public override void StartCollection()
        {
            // Verification always begins with the LeftOrRight trigger, the same value
            // ToggleTripTrigger returns to.
            if (CollectionMode == CollectionMode.Verification)
            {
                AnalogModule.LevelTripTrigger = TripTrigger.LeftOrRight;
                Logger.Debug("Updating the Trip Trigger to Left/R1");
            }

            // Warns when the Right2 tare is below 1, or when its reading exceeds the tare plus the
            // right-level threshold. For example, tare 100, threshold 20 and reading 125 gives a
            // warning. Collection still starts.
            if (AnalogModule.Right2LevelTare < 1 || AnalogModule.Right2LevelReading > AnalogModule.Right2LevelTare + AnalogModule.RightLevelThreshold)
            {
                RaiseWarningOccurred(new WarningEventArgs(Resources.TripleH2_StartCollection_Right_2_Level_is_out_of_tare));
            }

            base.StartCollection();
        }

        /// <summary>
        /// Incremented for every completed script in any mode, before the base class sees the
        /// completion.
        /// </summary>
        public int TotalCyclesCompleted { get; protected set; }

        protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            // Counting happens before the base call, so any completion handling reached through
            // the base sees the updated total.
            TotalCyclesCompleted++;

            base.WhenCycleScriptCompletes(sender, e);
        }

        public void ManualFlush()
        {
            // Flushes are rejected outright unless collection is enabled. Cycles that have already
            // started only produce a warning.
            if (!CollectionEnabled)
            {
                throw new InvalidOperationException(Resources.TripleH2_ManualFlush_Flushes_cannot_be_queued_when_collection_is_not_enabled);
            }

            if (TotalCyclesStarted > 0)
            {
                Logger.Warn("Flushes queued manually but cycles have already started.");
            }

            // The level trigger is disabled before the flushes are queued.
            AnalogModule.DisableLevelTrigger();

            // Jumps the started count to the flush point. With CyclesPerPlot 5 it becomes 8, and
            // QueueFlushes then adds up to 2 for a total of 10, which is CyclesPerPlot × 2.
            TotalCyclesStarted = CyclesPerPlot * 2 - 2;

            //we reset the counter to 0 in OnPlotStarted if verification
            //but for manual flushes we only reset when its complete
            _manualFlush = true;

            QueueFlushes();
        }

        /// <summary>
        /// Calibration is passed straight to the base. In verification, a plot needs CyclesPerPlot
        /// × 2 completions because both observers run each cycle, and the last two of those are the
        /// flushes.
        /// </summary>
        protected override void HandleCycleScriptCompletion(CycleScriptCompletedEventArgs e)
        {
            if (CollectionMode == CollectionMode.Calibration)
            {
                base.HandleCycleScriptCompletion(e);
                return;
            }

            var requiredCycles = CyclesPerPlot * 2;

            Logger.DebugFormatted("Completed cycle {0} of {1}", TotalCyclesCompleted, requiredCycles);

            // Fires only when the count equals exactly two short of the total. For example, with
            // CyclesPerPlot 4 the flushes are queued when the sixth script completes, and the
            // seventh and eighth completions are the flushes.
            if (TotalCyclesCompleted == requiredCycles - 2)
            {
                if (e.ScriptType != CycleScriptType.StripVerification)
                {
                    Logger.ErrorFormatted("Unexpected script type {0} completed", e.ScriptType);
                }

                QueueFlushes();
            }

            // The observer-2 flush completion toggles the trigger as well, just like a handled
            // strip trip.
            if (e.ScriptType == CycleScriptType.Flush && e.Observer == 2)
            {
                ToggleTripTrigger();
            }

            base.HandleCycleScriptCompletion(e);
        }

        /// <summary>
        /// Queues a flush for observer 1 and then for observer 2, counting only the successes.
        /// FlushesRemaining is set to 2 even if either queue fails.
        /// </summary>
        private void QueueFlushes()
        {
            Logger.Info("Queuing flush scripts");

            if (QueueScript(CycleScriptType.Flush, 1))
            {
                TotalCyclesStarted++;
            }
            else
            {
                Logger.Warn("Failed to queue flush for observer 1");
            }

            if (QueueScript(CycleScriptType.Flush, 2))
            {
                TotalCyclesStarted++;
            }
            else
            {
                Logger.Warn("Failed to queue flush for observer 2");
            }

            FlushesRemaining = 2;
        }

        /// <summary>
        /// If Right is armed, Left plus Right2 becomes armed; otherwise the trigger resets to
        /// LeftOrRight. Left stays armed in the first branch.
        /// </summary>
        private void ToggleTripTrigger()
        {
            if (AnalogModule.LevelTripTrigger.HasFlag(TripTrigger.Right))
            {
                AnalogModule.LevelTripTrigger = TripTrigger.Left | TripTrigger.Right2;
            }
            else
            {
                AnalogModule.LevelTripTrigger = TripTrigger.LeftOrRight;
            }

            Logger.DebugFormatted("Updated level trip trigger to {0}", AnalogModule.LevelTripTrigger);
        }

        /// <summary>
        /// In verification, the observer-1 plot start resets the completed count. Observer 2 plot
        /// starts leave it alone.
        /// </summary>
        protected override void OnPlotStarted(int observer, int currentCycle)
        {
            if (observer == 1 && CollectionMode == CollectionMode.Verification)
            {
                Logger.Debug("Resetting Cycle counts");

                if (_manualFlush)
                {
                    // A manual flush presets the completion count to the flush point. For example,
                    // with CyclesPerPlot 3 it becomes 4, and the two flush completions take it to
                    // 5 and 6. Because the count is raised before it is checked, the equality
                    // check at 4 does not queue flushes again.
                    TotalCyclesCompleted = CyclesPerPlot * 2 - 2;
                    Logger.InfoFormatted("Starting manual flush plot started: {0} completed: {1}", TotalCyclesStarted, TotalCyclesCompleted);
                    _manualFlush = false;
                }
                else
                {
                    TotalCyclesCompleted = 0;
                }
            }

            base.OnPlotStarted(observer, currentCycle);
        }

        protected override void WhenUnsolicitedReplyIsReceived(object sender, UnsolicitedReplyEventArgs e)
        {
            var command = e.CommandId;

            // Command id 126, which the log calls a remote enter press, is marked handled when
            // manual cycling is off. The base handler is still called either way.
            if (command == 126 && !IsManualCycleAllowed)
            {
                Logger.Warn("Received remote enter press but ignoring it because cycling is not enabled");
                e.Handled = true;
            }

            base.WhenUnsolicitedReplyIsReceived(sender, e);
        }

        protected override void OnPlotCompleted(int observer, int currentCycle)
        {
            // In verification, only the observer-2 plot completion clears the started count. By
            // then both observers have finished the plot.
            if (observer == 2 && CollectionMode == CollectionMode.Verification)
            {
                Logger.Debug("Resetting cycles started count");
                TotalCyclesStarted = 0;
            }

            base.OnPlotCompleted(observer, currentCycle);
        }

        /// <summary>
        /// Setup the device for H2 operation.
        /// </summary>
        /// 
        public override void SetupH2Device()
        {
            // The base setup runs first; everything below depends on the modules it prepares.
            base.SetupH2Device();

            AnalogModule.GrainGageSystem = GrainGageSystem.TripleH2;

            //get the version
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);

            // First throws if the assembly carries no informational version attribute. The array
            // cast is valid because GetCustomAttributes is asked for that attribute type.
            var latestVersion = ((AssemblyInformationalVersionAttribute[])attributes).First();

            _version = latestVersion.InformationalVersion;

            // ActuatorModule2 holds the hopper and diverter actuators, in the order left, right 1,
            // right 2, diverter. The properties at the end of the class follow the same mapping.
            ActuatorModule2.Actuator1.SetActuatorName(Resource.LeftHopperActuatorName);
            ActuatorModule2.Actuator2.SetActuatorName(Resource.RightHopper1ActuatorName);
            ActuatorModule2.Actuator3.SetActuatorName(Resource.RightHopper2ActuatorName);
            ActuatorModule2.Actuator4.SetActuatorName(Resource.DiverterActuatorName);
            // The diverter's open and close actions are labelled with the two right-hopper names
            // instead of generic verbs.
            ActuatorModule2.Actuator4.OpenVerb = Resource.Right1;
            ActuatorModule2.Actuator4.CloseVerb = Resource.Right2;

            RequireModule(ActuatorModule2);

            // Scripts reach the actuators through these four variable names, so renaming one would
            // break any script that uses it.
            ScriptRunner.AddVariable(new ScriptVariable("left", ActuatorModule2.Actuator1));
            ScriptRunner.AddVariable(new ScriptVariable("right1", ActuatorModule2.Actuator2));
            ScriptRunner.AddVariable(new ScriptVariable("right2", ActuatorModule2.Actuator3));
            ScriptRunner.AddVariable(new ScriptVariable("diverter", ActuatorModule2.Actuator4));

            // These fixed ranges apply to ActuatorModule2. OverrideTimings later changes only
            // ActuatorModule1 and WeighTime, so these ranges stay as set here.
            ActuatorModule2.Actuator1.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator1.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator1.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator2.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator2.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator2.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator3.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator3.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator3.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 800) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator4.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 1000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator4.OverrideMetadata(Actuator.OpenStateTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(300, 600) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
            ActuatorModule2.Actuator4.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName, new DevicePropertyValueMetadata(new NumericPropertyValueValidator(400, 1000) { IncrementSize = 25 }, new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            AnalogModule.RegisterRight2LevelProperties();

            // CyclesPerPlot becomes a level-sensor setting limited to 2–20. At the minimum of 2, a
            // plot needs 4 completions and the flushes are queued after 2.
            RegisterProperty(() => CyclesPerPlot, new DevicePropertyMetadata(Resource.Cycles_Per_Plot_DisplayName, Resource.The_number_of_cycles_required_per_plot_in_strip_mode_including_the_flush_Description), 
                                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(2, 20), new NumericValueFormatter())).AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);
            // Removes three settings from their groupings on this device: LevelClearDelay,
            // TotalSubSampleCount and the DSP CollectionWeightStreamingRate.
            AnalogModule.UnregisterSetting((IDeviceSetting) AnalogModule.GetProperty("LevelClearDelay"),
                                           ReservedPropertyGroupings.LevelSensorGrouping);

            var totalSubSampleCountProperty = GetProperty(() => TotalSubSampleCount);
            UnregisterSetting(totalSubSampleCountProperty,
                              ReservedPropertyGroupings.WeightSensorGrouping);
            DspModule.UnregisterSetting((IDeviceSetting) DspModule.GetProperty("CollectionWeightStreamingRate"),
                                              ReservedPropertyGroupings.WeightSensorGrouping);


            // Runs last, because it reads the version assigned above.
            OverrideTimings();
        }

        /// <summary>
        /// Backed by the registered property store rather than a field. It drives the flush point
        /// in ManualFlush, HandleCycleScriptCompletion and OnPlotStarted.
        /// </summary>
        public int CyclesPerPlot
        {
            get { return GetPropertyValue(() => CyclesPerPlot); }
            set { SetPropertyValue(() => CyclesPerPlot, value); }
        }
        
        public override bool IsManualCycleAllowed
        {
            get { return _isManualCycleAllowed; }
        }

        public void DisableManualCycle()
        {
            _isManualCycleAllowed = false;
        }

        public void EnableManualcycle()
        {
            _isManualCycleAllowed = true;
        }

        /// <summary>
        /// The message is always replaced, but the change event is raised only when the halted
        /// state actually flips.
        /// </summary>
        public void SetCollectionHalted(bool isHalted, string message)
        {
            CollectionHaltedMessage = message;
            var oldVal = IsCollectionHalted;
            IsCollectionHalted = isHalted;
            if (oldVal != IsCollectionHalted)
            {
            RaiseIsCollectionHaltedChanged();
        }
        }

        /// <summary>
        /// Each hopper accessor returns the same ActuatorModule2 actuator that SetupH2Device named
        /// and exposed to scripts.
        /// </summary>
        public IActuator Diverter
        {
            get { return ActuatorModule2.Actuator4; }
        }

        public IActuator LeftHopper
        {
            get { return ActuatorModule2.Actuator1; }
        }

        public IActuator RightHopper1
        {
            get { return ActuatorModule2.Actuator2; }
        }

        public IActuator RightHopper2
        {
            get { return ActuatorModule2.Actuator3; }
        }

        public string CyclesPerPlotPropertyName
        {
            // Gives the registered name of CyclesPerPlot so callers can refer to the setting
            // without a hard-coded string.
            get { return GetPropertyName(() => CyclesPerPlot); }
        }
    }
}
