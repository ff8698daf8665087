using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.CAN;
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
    ///     A ZALVEZO device that represents a classic (pre-pro) device.
    /// </summary>
    public class Classic : HM800Device
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Classic" /> class with a specified logger.
        /// </summary>
        /// <param name="logger">
        ///     (Required) The device's logger.
        /// </param>
        public Classic(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName), new CanModuleBuilder(new CanCommunication(logger), logger),
                logger)
        {
        }

        #endregion

        #region Fields

        private readonly object _lock = new object();

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="Classic" /> class with specified arguments for unit testing.
        /// </summary>
        /// <param name="scriptRunner">
        ///     (Required) A <see cref="DeviceScriptRunner" />
        /// </param>
        /// <param name="moduleBuilder">
        ///     (Required) An <see cref="HM800ModuleBuilder" />.
        /// </param>
        /// <param name="logger">
        ///     (Required) The device's logger.
        /// </param>
        public Classic(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger) :
            base(scriptRunner, moduleBuilder, logger)
        {
            // Properties, actuator names, event handlers and script variables are set up before
            // the console module is marked as required.
            SetUpDevice();
            RequireModule(ConsoleModule);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the number of flush cycles that must complete before a strip completes.
        /// </summary>
        public override int FlushesDuringStrip
        {
            get { return 2; }
        }

        /// <summary>
        ///     Gets the name of the device.
        /// </summary>
        public override string Name
        {
            get { return DeviceName; }
        }


        /// <summary>
        ///     Gets or sets a value indicating whether or not the console supports countdown.
        /// </summary>
        public override bool SupportsCountdown
        {
            get { return false; }
        }

        /// <summary>
        ///     Gets the test weight value for this device.
        /// </summary>
        public override IDataSourceProperty TestWeightDataSource
        {
            get { return AnalogModule.GetProperty("GHMTestWeight"); }
        }

        /// <summary>
        ///     Gets the type of test weight measurement recorded by this device.
        /// </summary>
        public override TestWeightType TestWeightType
        {
            get { return TestWeightType.NotSupported; }
        }

        /// <summary>
        ///     Gets the number of observers on this device.  For a classic USB GrainGage, this value will always be 1.
        /// </summary>
        public override int TotalObservers
        {
            get { return ObserversCount; }
        }


        /// <summary>
        ///     Gets the version of the device.
        /// </summary>
        public override string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Delay between resetting the actuator and restarting the classic state machine during reconnect
        /// </summary>
        public int ReconnectActuatorSetupDelay { get; set; }

        /// <summary>
        /// Delay after resetting the device during reconnect
        /// </summary>
        public int ReconnectResetDelay { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determines whether a device can start a plot in the specified <paramref name="collectionMode"/>
        /// </summary>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            return collectionMode == CollectionMode.Strip;
        }

        /// <summary>
        ///     The event handler for when a cycle finishes.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments</param>
        protected virtual void WhenClassicCycleCompletes(object sender, EventArgs e)
        {
            lock (_lock)
            {
                int currentCycle = GetCurrentCycleCount();
                // The bottom counter catching up with the top counter means no cycle is still in
                // the stack, so cycling has stopped.
                if (currentCycle == GetCurrentTopCycleCount())
                {
                    IsCycling = false;
                }

                // A cycle counts as a flush only while flushes are pending and the cycle has
                // reached _startingFlush; with _startingFlush 5, cycle 4 completes as a normal
                // cycle and cycle 5 as the first flush.
                bool flush = _flushCyclesPending > 0 && !(currentCycle < _startingFlush);

                OnCycleCompleted(Observer1, currentCycle, flush);
                Logger.InfoFormatted(CultureInfo.InvariantCulture,
                    flush ? Resource.Finishing_cycle__0___flush : Resource.Finishing_cycle__0__, currentCycle);

                if (flush)
                {
                    _flushCyclesPending--;
                    if (_flushCyclesPending > 0)
                    {
                        Logger.InfoFormatted(CultureInfo.InvariantCulture, Resource.__0__flush_remaining_,
                            _flushCyclesPending);
                    }
                }

                // When the last pending flush completes the cycle counter is not advanced, so
                // FinishPlot reports the final cycle number before resetting the counters to zero.
                if (flush)
                {
                    if (_flushCyclesPending == 0)
                    {
                        // Only finish here if the flush-completed event already arrived; otherwise
                        // WhenClassicFlushCompletes sees zero pending and finishes the plot
                        // itself.
                        if (_signalPlotCompleted)
                        {
                            // plot end was already signaled
                            FinishPlot();
                        }
                    }
                    else
                    {
                        IncrementCycleCount();
                    }
                }
                else
                {
                    IncrementCycleCount();
                }
            }
        }


        /// <summary>
        ///     The event handler for when a cycle starts.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments</param>
        protected virtual void WhenClassicCycleStarts(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (!_plotStarted)
                {
                    StartPlot();
                }

                // The first cycle of a plot lifts the completion counter from 0 to 1 so
                // completions and starts line up on cycle numbers from 1.
                if (GetCurrentCycleCount() == 0)
                {
                    IncrementCycleCount();
                }

                // The top counter tracks cycles entering the stack and the plain counter tracks
                // cycles leaving it, so the top counter is the one reported here.
                int currentCycle = IncrementTopCycleCount();

                IsCycling = true;
                bool flush = _flushCyclesPending > 0 && !(currentCycle < _startingFlush);

                OnCycleStarted(Observer1, currentCycle, flush);
                Logger.InfoFormatted(CultureInfo.InvariantCulture, flush ? Resource.Starting_cycle__0___flush : Resource.Starting_cycle__0__, currentCycle);
            }
        }
        

        /// <summary>
        ///     The event handler for when a classic state machine flush cycle completes.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments</param>
        protected virtual void WhenClassicFlushCompletes(object sender, EventArgs e)
        {
            // the ccle complete event will be the final one, and this is processed before that event is raised.

            lock (_lock)
            {
                // Zero pending means the flush cycles already completed, so nothing else will
                // finish the plot.
                if (_flushCyclesPending == 0)
                {
                    // the flush finished lagging the plot, so we finish it here
                    FinishPlot();
                }
                else
                {
                    // we must wait until the flush is done lagging the plot before finishing it, so mark it here
                    _signalPlotCompleted = true;
                }

                // Clearing this lets the next cycle or flush start event open a new plot.
                _plotStarted = false;
            }
        }

        /// <summary>
        /// The event handler for then a flush cycle starts.
        /// </summary>
        /// <param name="sender">The object raises the event.</param>
        /// <param name="e">Any event arguments</param>
        protected virtual void WhenClassicFlushStarts(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (!_plotStarted)
                {
                    StartPlot();
                }

                // Two flush cycles must complete before the plot ends, matching
                // FlushesDuringStrip.
                _flushCyclesPending = 2;

                int currentTopCycle = GetCurrentTopCycleCount();
                // If the top actuator is already open the grain for the current top cycle is part
                // of the flush, so flushing begins on that cycle; otherwise it begins on the next
                // one.
                if (ActuatorModule1.Actuator3.State == ActuatorState.Open)
                {
                    _startingFlush = currentTopCycle;
                }
                else
                {
                    _startingFlush = currentTopCycle + 1;
                }

                // The flush script always runs for Observer1 because this console has a single
                // observer.
                QueueScript(CycleScriptType.Flush, Observer1);

                Logger.InfoFormatted(CultureInfo.InvariantCulture, Resource.Flush_starts_on_cycle__0,
                    _startingFlush);
            }
        }

        /// <summary>
        ///     Starts a cycle.
        /// </summary>
        protected override void Cycle(CollectionMode collectionMode)
        {
            // handles case where device requires manual stop cycle
            if (collectionMode == CollectionMode.None)
            {
                return;
            }

            // The halt is reported and the flush command below is not sent.
            if (CycleStartLocked || WeighBucketLocked)
            {
                IsPlotInProgress = false;
                IsCycling = false;

                Logger.Warn("The flush cycle start was prevented by the sub-sampler (CCI)");
                CollectionHaltedMessage = Resources.Classic_Cycle_Flush_cycle_locked_by_Sub_Sampler;
                IsCollectionHalted = true;
                RaiseIsCollectionHaltedChanged();
                return;
            }

            ConsoleModule.FlushClassic(false, FlushCallback);
        }

        /// <summary>
        /// Reconnect doesn't work with this device as all plot data is lost due to the controller not working correctly
        /// </summary>
        protected override void HandleSuccessfulReconnect()
        {
            base.HandleSuccessfulReconnect();
            // Recovery only runs if a collection was under way and at least one cycle had begun;
            // otherwise the base reconnect handling is enough.
            if (CollectionEnabled && GetCurrentCycleCount() > 0)
            {
                // we are in the middle of a collection.
                // we will suspend script collection (actuators will still work)
                // we will shut the classic mode statemachine down and start it back up again

                // we have to wait until the middle of a cycle to do this as it breaks (host reset) if we kill the classic script because one is in progress

                if (ScriptRunner != null)
                {
                    ScriptRunner.Suspend();
                }

                Logger.Error(Resource.Classic_LostPlot);

                // While set, WhenModuleUnexpectedlyResets skips the base handling because this
                // reset is deliberate.
                _resetting = true;
                Logger.Error("Resetting the console. Due to cable disconnect.");
                using (IDeviceCommandResult result = ConsoleModule.ResetHard(null))
                {
                    // The wait is bounded to 6000 ms; a reset that has not finished by then is
                    // handled as a failure.
                    result.CommandWaitHandle.WaitOne(6000);
                    if (!result.CompletedSuccessfully)
                    {
                        Logger.Error("Resetting the console failed.");

                        CleanupAfterFailure(Resource.Classic_UnableToShutdown,
                            new DeviceEnableException(Resource.Classic_UnableToShutdown));

                        // Cleared on the failure path too, so later unexpected resets are handled
                        // again.
                        _resetting = false;
                        return;
                    }
                }

                // we need to wait between the reset and the first actuator setup command
                Thread.Sleep(ReconnectResetDelay);

                _resetting = false;

                Logger.Error("Setting up the actuators.");
                // Actuator settings must be sent again after the hard reset before any actuator is
                // commanded.
                using (IDeviceCommandResult result = ConsoleModule.SaveActuatorSettings(ActuatorModule1, null))
                {
                    result.CommandWaitHandle.WaitOne(3000);
                    if (!result.CompletedSuccessfully)
                    {
                        Logger.Error("Restarting the classic state machine failed.");

                        CleanupAfterFailure(Resource.Classic_UnableToStart,
                            new DeviceEnableException(Resource.Classic_UnableToStart));

                        return;
                    }
                }

                // we need to wait after resetting the actuator to let the console stabilize before issuing the first command to the actuators.
                // we need to wait a *lot* of time because it takes a while the actuators to stabilize their communication after being reset 
                Thread.Sleep(ReconnectActuatorSetupDelay);

                // close the actuators in parallel
                var keyResults = new List<IDeviceCommandResult>
                {
                    // we have to close it in the reverse order
                    ActuatorModule1.Actuator4.Close(null),
                    ActuatorModule1.Actuator3.Close(null),
                    ActuatorModule1.Actuator2.Close(null),
                    ActuatorModule1.Actuator1.Close(null)
                };

                // The order of these handles matches keyResults so each handle belongs to the
                // result at the same index.
                var waithandles = new List<WaitHandle>
                {
                    keyResults[0].CommandWaitHandle,
                    keyResults[1].CommandWaitHandle,
                    keyResults[2].CommandWaitHandle,
                    keyResults[3].CommandWaitHandle
                };

                try
                {
                    // WaitAll has no timeout here and blocks until all four close commands signal;
                    // it throws if the handles are not usable, which the catch treats as a failed
                    // setup.
                    WaitHandle.WaitAll(waithandles.ToArray());

                    foreach (IDeviceCommandResult setupresult in keyResults)
                    {
                        setupresult.Dispose();
                    }

                    // CompletedSuccessfully is read after Dispose, so it relies on the result
                    // keeping its status once disposed.
                    if (keyResults.Any(r => r.CompletedSuccessfully == false))
                    {
                        Logger.Error("Setting up actuators failed.");
                        CleanupAfterFailure(Resource.Classic_UnableToStart,
                            new DeviceEnableException(Resource.Classic_UnableToStart));

                        return;
                    }
                }
                catch
                {
                    Logger.Error("Setting up actuators failed.");
                    CleanupAfterFailure(Resource.Classic_UnableToStart,
                        new DeviceEnableException(Resource.Classic_UnableToStart));

                    return;
                }

                Logger.Error("Restarting the state machine.");
                var setup = ClassicStateMachineSetup.GetSetupForDevice(this);

                using (IDeviceCommandResult result = ConsoleModule.StartClassicStateMachine(setup, null))
                {
                    result.CommandWaitHandle.WaitOne(3000);
                    if (!result.CompletedSuccessfully)
                    {
                        Logger.Error("Restarting the classic state machine failed.");

                        CleanupAfterFailure(Resource.Classic_UnableToStart,
                            new DeviceEnableException(Resource.Classic_UnableToStart));

                        return;
                    }
                }

                // The plot in progress cannot be recovered, so the user is told and offered
                // neither retry nor abort.
                RaiseErrorOccurred(new ErrorEventArgs(Resource.Classic_LostPlot) {CanAbort = false, CanRetry = false});

                if (GrainMeasurementAggregator != null)
                {
                    // Measurements already gathered for the lost plot are discarded before the
                    // plot is closed.
                    GrainMeasurementAggregator.Reset(Observer1);
                }

                // Closes the lost plot and clears the cycle and flush counters so the restarted
                // state machine begins from cycle zero.
                lock (_lock)
                {
                    FinishPlot();
                    _plotStarted = false;
                }
            }
        }

        /// <summary>
        /// Classic so observer is always Observer1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnCycleScriptStarted(object sender, CycleScriptStartingEventArgs e)
        {
            // DO NOTHING
        }

        /// <summary>
        /// The method that starts the collection.
        /// </summary>
        /// <param name="collectionMode">The mode in which to start the collection.</param>
        protected override void StartCollection(CollectionMode collectionMode)
        {
            var processor = MessageProvider as CanCommunication;
            if (processor != null)
            {
                // The weigh-bucket and cycle-start lock frames arrive only as unprocessed data on
                // a serial CAN port, so other port types get no sub-sampler lock detection.
                if (processor.CanPort is SerialCanPort)
                {
                    ((SerialCanPort) processor.CanPort).UnprocessedDataReceived += OnUnprocessedDataReceived;
                }
            }

            // The base collection start runs even in data mode; only the state machine start below
            // is skipped.
            base.StartCollection(collectionMode);

            // for classic device, there is no need to start the actuator state machine
            // if the collection was started in data mode.

            if (collectionMode == CollectionMode.None)
            {
                return;
            }

            lock (_lock)
            {
                // A start already waiting on StartStateMachineCallback is not issued twice.
                if (_starting)
                {
                    return;
                }

                var setup = ClassicStateMachineSetup.GetSetupForDevice(this);
                try
                {
                    // Counters and flush state are cleared before the console is told to start so
                    // no events from the previous run are counted against the new one.
                    ResetCurrentCycle();
                    _plotStarted = false;
                    _starting = true;
                    _flushCyclesPending = 0;
                    _startingFlush = 0;
                    ConsoleModule.StartClassicStateMachine(setup, StartStateMachineCallback);
                }
                catch
                {
                    // If the start command throws, the flag is cleared so a later start is not
                    // blocked forever.
                    _starting = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Determines if weigh bucket is locked, and halts collection 
        /// if user is on classic console.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnprocessedDataReceived(object sender, CanFrameEventArgs e)
        {
            // Only frames with this header carry the sub-sampler lock bits; all other frames are
            // ignored.
            if (!e.Frame.StringPacket.StartsWith("1E-00-00-0C-60"))
            {
                return;
            }

            // Byte 7 is read below, so shorter frames are dropped to avoid an index out of range.
            if (e.Frame.Data.Length < 8)
            {
                return;
            }

            byte value = e.Frame.Data[7];
            // Bit 1 of byte 7 is the weigh-bucket lock and bit 2 is the cycle-start lock.
            bool weighbucketstate = value.IsBitSet(1);

            // Events are raised only on a change of state, so repeated frames with the same bits
            // do not raise the halt again.
            if (WeighBucketLocked != weighbucketstate)
            {
                // lock state changed
                if (weighbucketstate)
                {
                    Logger.InfoFormatted("Weigh bucket was locked by the sub-sampler");
                    CollectionHaltedMessage = "Weigh Bucket locked by Sub-Sampler";
                    IsCollectionHalted = true;
                    RaiseIsCollectionHaltedChanged();

                    RaiseWarningOccurred(
                        new WarningEventArgs(
                            Resources.Classic_OnUnprocessedDataReceived_A_CAN_device_has_halted_the_GrainGage_evacuation__CCI__));
                }
                else
                {
                    Logger.InfoFormatted("Weigh bucket was unlocked by the sub-sampler");
                    CollectionHaltedMessage = null;
                    IsCollectionHalted = false;
                    RaiseIsCollectionHaltedChanged();
                }


                WeighBucketLocked = weighbucketstate;
            }

            bool cyclestartstate = value.IsBitSet(2);


            if (CycleStartLocked != cyclestartstate)
            {
                if (cyclestartstate)
                {
                    Logger.InfoFormatted("Cycle start was locked by the sub-sampler");
                }
                else
                {
                    Logger.InfoFormatted("Cycle was unlocked by the sub-sampler");
                    // The halt is cleared only when the weigh bucket is also unlocked, since
                    // either lock keeps collection halted.
                    if (!weighbucketstate && IsCollectionHalted)
                    {
                        CollectionHaltedMessage = null;
                        IsCollectionHalted = false;
                        RaiseIsCollectionHaltedChanged();
                    }
                }
                CycleStartLocked = cyclestartstate;
            }

        }

        public bool WeighBucketLocked { get; private set; }

        public bool CycleStartLocked { get; private set; }

        /// <summary>
        ///     Ends a collection
        /// </summary>
        /// <param name="collectionMode">The mode in which to start stop the collection.</param>
        protected override void StopCollection(CollectionMode collectionMode)
        {
            var processor = MessageProvider as CanCommunication;
            if (processor != null)
            {
                // Unsubscribes the same handler StartCollection attached, so repeated start and
                // stop pairs do not stack handlers.
                if (processor.CanPort is SerialCanPort)
                {
                    ((SerialCanPort) processor.CanPort).UnprocessedDataReceived -= OnUnprocessedDataReceived;
                }
            }

            base.StopCollection(collectionMode);

            // for classic device, there is no need to start the actuator state machine
            // if the collection was started in data mode.

            if (collectionMode == CollectionMode.None)
            {
                return;
            }

            lock (_lock)
            {
                // No shutdown is issued while a start is still pending or another shutdown is
                // already in progress.
                if (_starting || _shuttingDown)
                {
                    return;
                }
                try
                {
                    ResetCurrentCycle();
                    _plotStarted = false;
                    _shuttingDown = true;
                    _flushCyclesPending = 0;
                    _startingFlush = 0;
                    ConsoleModule.ShutdownClassicStateMachine(ShutdownStateMachineCallback);
                }
                catch
                {
                    // Cleared if the shutdown command throws so a later stop can try again.
                    _shuttingDown = false;
                    throw;
                }
            }
        }

        /// <summary>
        ///     Handles a completed cycle spin.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments.</param>
        protected override void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            bool abortRequested = false;

            try
            {
                if (e.ScriptStatus == DeviceScriptStatus.Errored)
                {
                    string error =
                        string.Format(CultureInfo.CurrentCulture,
                            Resource.The__0__script_for_observer__1__failed___2_,
                            e.ScriptType,
                            e.Observer,
                            e.Exception.Message);

                    Logger.Error(error, e.Exception);

                    var args = new ErrorEventArgs(error, e.Exception) {CanRetry = false, CanAbort = false};
                    RaiseErrorOccurred(args);

                    abortRequested = args.Abort;
                }
                else if (e.ScriptStatus == DeviceScriptStatus.Aborted)
                {
                    Logger.ErrorFormatted(CultureInfo.InvariantCulture,
                        Resource.ClassicDevice_OnCycleScriptCompleted_Script_aborted_with_error_code__0__,
                        e.ErrorCode);

                    var args = new ErrorEventArgs(
                        string.Format(CultureInfo.CurrentCulture,
                            Resource.ClassicDevice_OnCycleScriptCompleted_Script_aborted_with_error_code__0__,
                            e.ErrorCode), e.Exception) {CanRetry = false, CanAbort = false};
                    RaiseErrorOccurred(args);

                    abortRequested = args.Abort;
                }
            }
            finally
            {
                // Flush script failures alone never stop collection; only an abort chosen in the
                // error event does.
                if (abortRequested || e.ScriptType == CycleScriptType.Flush)
                {
                    // Dont stop collection if anything went wrong with flush
                    // since that shouldnt necessary possibly
                    // force a plot halt
                    if (abortRequested)
                    {
                        // Scripts are suspended before stopping so no further cycle script runs
                        // during the stop.
                        ScriptRunner.Suspend();
                        StopCollection();
                    }
                }
            }


        }

        /// <summary>
        ///     The event handler for when the console unexpectedly resets.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments.</param>
        protected override void WhenModuleUnexpectedlyResets(object sender, EventArgs e)
        {
            // it is resetting on purpose to recover from a cable disconnect
            if (!_resetting)
            {
                base.WhenModuleUnexpectedlyResets(sender, e);
            }
        }

        /// <summary>
        ///     The event handler for when the message provider disconnects.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments</param>
        protected override void WhenMessageProviderDisconnects(object sender, DisabledEventArgs e)
        {
            base.WhenMessageProviderDisconnects(sender, e);

            // Collection stops only for a disconnect that is neither recoverable nor unexpected;
            // the other cases are left to reconnect handling.
            if (CollectionEnabled && !e.Recoverable && !e.Unexpected)
            {
                StopCollection();
            }
        }

        /// <summary>
        ///     The event handler for when a moisture value is retrieved from the sensor.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments.</param>
        protected override void WhenMoistureIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            lock (_lock)
            {
                if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
                {
                    return;
                }

                // Moisture is keyed by the top counter, unlike weight and test weight, which use
                // the completion counter.
                int currentCycle = GetCurrentTopCycleCount();

                // A reading before the first cycle, or one for a cycle that already has moisture
                // data, is stored on the next cycle; with top cycle 3 already filled the value
                // goes to cycle 4.
                if (currentCycle == 0 ||
                    GrainMeasurementAggregator.GetMoistureData(currentCycle, Observer1) != null)
                {
                    currentCycle += 1;
                }

                Logger.InfoFormatted(CultureInfo.InvariantCulture, "Saving moisture value ({0}) for cycle {1}", e.Value,
                    currentCycle);

                SetMoistureCycleData(e, CurrentObserver, currentCycle);
            }
        }

        /// <summary>
        ///     The event handler for when a test weight value is retrieved from the sensor.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments.</param>
        protected override void WhenTestWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            lock (_lock)
            {
                if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
                {
                    return;
                }

                int currentCycle = GetCurrentCycleCount();

                // A cycle that already has a test weight passes the new value to the following
                // cycle, so a cycle never receives two readings.
                if (currentCycle == 0 ||
                    GrainMeasurementAggregator.GetTestWeightData(currentCycle, Observer1) != null)
                {
                    currentCycle += 1;
                }

                Logger.InfoFormatted(CultureInfo.InvariantCulture,
                    Resource.ClassicDevice_WhenTestWeightIsRetrieved_Saving_test_weight_value___0___for_cycle__1_,
                    e.Value,
                    currentCycle);

                SetTestWeightCycleData(e,
                    CurrentObserver,
                    currentCycle);
            }
        }


        /// <summary>
        ///     The event handler for when a weight value is retrieved from the sensor.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments.</param>
        protected override void WhenWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            lock (_lock)
            {
                if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
                {
                    return;
                }

                int currentCycle = GetCurrentCycleCount();

                // Weight is stored on the next cycle when the count is 0 or the current cycle
                // already has a weight; with cycle 2 filled the value goes to cycle 3.
                if (currentCycle == 0 ||
                    GrainMeasurementAggregator.GetWeightData(currentCycle, Observer1) != null)
                {
                    currentCycle += 1;
                }

                Logger.InfoFormatted(CultureInfo.InvariantCulture,
                    Resource.ClassicDevice_WhenWeightIsRetrieved_Saving_weight_value___0___for_cycle__1_,
                    e.Value, currentCycle);

                SetWeightCycleData(e, CurrentObserver, currentCycle);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Completes the plot.
        /// </summary>
        private void FinishPlot()
        {
            // The cycle count is reported before the counters are reset at the end of this action.
            Action func = () =>
            {
                OnPlotCompleted(Observer1, GetCurrentCycleCount());
                IsCycling = false;
                Logger.Info("Finishing plot.");

                // There was a single occurrence of a NRE being thrown here
                // while MX Central was retrieving the calculated grain values
                // after the plot completed.  It was handled, but there was
                // an error log that was triggered
                _startingFlush = 0;
                _signalPlotCompleted = false;
                _flushCyclesPending = 0;
                ResetCurrentCycle();
            };

            // tweak for the specific case this is called on the CAN thread;
            // In that case OnPlotCompleted takes too long for the buffers to
            // keep up
            if (Thread.CurrentThread.Name == "CAN")
            {
                Logger.Debug("Completing cycle for classic graingage on thread separate from the CAN processing thread");
                Task.Run(func);
            }
            else
            {
                func();
            }
        }

        /// <summary>
        /// Callback for the Flush Command
        /// </summary>
        /// <param name="result"></param>
        private void FlushCallback(IDeviceCommandResult result)
        {
            if (result.CompletedSuccessfully == false)
            {
                DeviceCommandResult deviceCommandResult = result as DeviceCommandResult;
                if (deviceCommandResult != null)
                {
                    // Blocks the callback until a user decision for the failed flush is available,
                    // then disposes that handle.
                    using (WaitHandle waitHandle = deviceCommandResult.ErrorDecisionWaitHandle)
                    {
                        waitHandle.WaitOne();
                    }

                    if (deviceCommandResult.Abort)
                    {
                        StopCollection();
                    }
                    else if (deviceCommandResult.Retry)
                    {
                        // A retry reissues the flush with this same callback, so each further
                        // failure asks for a decision again.
                        ConsoleModule.FlushClassic(false, FlushCallback);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the current cycle count
        /// </summary>
        /// <returns>The current cycle count</returns>
        private int GetCurrentCycleCount()
        {
            lock (_lock)
            {
                return _currentCycle;
            }
        }

        /// <summary>
        ///     Gets the current cycle count
        /// </summary>
        /// <returns>The current cycle count</returns>
        private int GetCurrentTopCycleCount()
        {
            lock (_lock)
            {
                return _currentTopCycle;
            }
        }

        /// <summary>
        ///     Increments the cycle count.
        /// </summary>
        /// <returns>The current cycle count</returns>
        private int IncrementCycleCount()
        {
            lock (_lock)
            {
                return ++_currentCycle;
            }
        }

        /// <summary>
        ///     Increments the cycle count.
        /// </summary>
        /// <returns>The current cycle count</returns>
        private int IncrementTopCycleCount()
        {
            lock (_lock)
            {
                return ++_currentTopCycle;
            }
        }

        /// <summary>
        ///     Modifies existing device properties for classic configuration.
        /// </summary>
        /// <remarks>
        ///     Device properties may be added, removed, or modified for the current system type to match hardware.
        /// </remarks>
        private void OverrideProperties()
        {
            DeviceProperty emTestWeight = AnalogModule.GetProperty("EMTestWeight");

            AnalogModule.UnregisterDiagnostic(emTestWeight, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(emTestWeight, ReservedPropertyGroupings.TestWeightSensorGrouping);

            AnalogModule.UnregisterDataSource(emTestWeight);

            AnalogModule.OverrideMetadata("GHMTestWeight", new DevicePropertyMetadata(Resource.TestWeight));

            AnalogModule.OverrideMetadata("LeftLevelThreshold",
                new DevicePropertyMetadata(Resource.LevelOpenThreshold, false));
            AnalogModule.OverrideMetadata("LeftLevelReading", new DevicePropertyMetadata(Resource.LevelReading, false));
            AnalogModule.OverrideMetadata("LeftLevelTare", new DevicePropertyMetadata(Resource.LevelTare, true));

            DeviceProperty testWeightVolume = AnalogModule.GetProperty("TestWeightVolume");
            AnalogModule.RegisterSetting(testWeightVolume, ReservedPropertyGroupings.TestWeightSensorGrouping);

            DeviceProperty rightThreshold = AnalogModule.GetProperty("RightLevelThreshold");
            AnalogModule.UnregisterSetting(rightThreshold, ReservedPropertyGroupings.LevelSensorGrouping);

            DeviceProperty rightReading = AnalogModule.GetProperty("RightLevelReading");
            AnalogModule.UnregisterDiagnostic(rightReading, ReservedPropertyGroupings.LevelCategory);

            DeviceProperty rightTare = AnalogModule.GetProperty("RightLevelTare");
            AnalogModule.UnregisterDiagnostic(rightTare, ReservedPropertyGroupings.LevelCategory);

            DeviceProperty levelTripTrigger = AnalogModule.GetProperty("LevelTripTrigger");
            AnalogModule.UnregisterSetting(levelTripTrigger, ReservedPropertyGroupings.LevelSensorGrouping);

            DeviceProperty halTareWarn = GetProperty(HaltOnTareWarningPropertyName);
            UnregisterSetting(halTareWarn,ReservedPropertyGroupings.ErrorHandlingCategory);

            DeviceProperty haltswitchtimeout = GetProperty(HaltOnLimitSwitchTimeoutPropertyName);
            UnregisterSetting(haltswitchtimeout, ReservedPropertyGroupings.ErrorHandlingCategory);

            DeviceProperty testWeightThreshHold = GetProperty(MinimumWeightThresholdPropertyName);
            UnregisterSetting(testWeightThreshHold, ReservedPropertyGroupings.WeightSensorGrouping);
        }

        /// <summary>
        ///     Resets the cycle count.
        /// </summary>
        private void ResetCurrentCycle()
        {
            lock (_lock)
            {
                _currentCycle = 0;
                _currentTopCycle = 0;
            }
        }

        /// <summary>
        ///     Issues an actuation again, optionally bypassing the actuator's limit switches.
        /// </summary>
        /// <param name="actuator">The actuator to actuate.</param>
        /// <param name="actuationType">The actuation to issue.</param>
        /// <param name="force">Whether the limit switches are ignored for this actuation.</param>
        private void RetryActuation(GateActuator actuator, ActuationType actuationType, bool force)
        {
            // The limit switch settings are saved so a forced actuation can restore them
            // afterwards, even if the actuation throws.
            bool limitSwitchOnClose = actuator.LimitSwitchOnClose;
            bool limitSwitchOnOpen = actuator.LimitSwitchOnOpen;

            try
            {
                if (force)
                {
                    actuator.LimitSwitchOnClose = false;
                    actuator.LimitSwitchOnOpen = false;
                }

                switch (actuationType)
                {
                    case ActuationType.Open:
                        actuator.Open(null);
                        break;
                    case ActuationType.Close:
                        actuator.Close(null);
                        break;
                }
            }
            finally
            {
                if (force)
                {
                    actuator.LimitSwitchOnClose = limitSwitchOnClose;
                    actuator.LimitSwitchOnOpen = limitSwitchOnOpen;
                }
            }
        }

        /// <summary>
        ///     Sets up the device.
        /// </summary>
        private void SetUpDevice()
        {
            object[] attributes =
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyInformationalVersionAttribute), false);
            // Takes the first informational version attribute of this assembly; First throws if
            // the assembly has none.
            _version = ((AssemblyInformationalVersionAttribute) attributes.First()).InformationalVersion;

            AnalogModule.GrainGageSystem = GrainGageSystem.Classic;

            OverrideProperties();

            // plot naming for weigh gate and test gate for classic device
            ActuatorModule1.Actuator1.SetActuatorName(Resource.WeighGateActuatorName);
            ActuatorModule1.Actuator2.SetActuatorName(Resource.TestGateActuatorName);
            ActuatorModule1.Actuator3.SetActuatorName(Resource.HopperGateActuatorName);
            ActuatorModule1.Actuator4.SetActuatorName(Resource.AuxActuatorName);

            ConsoleModule.ClassicCycleStarted += WhenClassicCycleStarts;
            ConsoleModule.ClassicCycleCompleted += WhenClassicCycleCompletes;
            ConsoleModule.ClassicFlushStarted += WhenClassicFlushStarts;
            ConsoleModule.ClassicFlushCompleted += WhenClassicFlushCompletes;

            ActuatorModule1.Actuator1.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
            ActuatorModule1.Actuator2.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
            ActuatorModule1.Actuator3.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;
            ActuatorModule1.Actuator4.LimitSwitchTimedOut += WhenClassicLimitSwitchTimesOut;

            // The top and hopper names refer to the same actuator, as do middle and test, so
            // scripts may use either name.
            ScriptRunner.AddVariable(new ScriptVariable("top", ActuatorModule1.Actuator3));
            ScriptRunner.AddVariable(new ScriptVariable("middle", ActuatorModule1.Actuator2));
            ScriptRunner.AddVariable(new ScriptVariable("bottom", ActuatorModule1.Actuator1));
            ScriptRunner.AddVariable(new ScriptVariable("hopper", ActuatorModule1.Actuator3));
            ScriptRunner.AddVariable(new ScriptVariable("test", ActuatorModule1.Actuator2));

            // Default reconnect delays; both are public and may be changed before a reconnect.
            ReconnectResetDelay = 2000; // ms
            ReconnectActuatorSetupDelay = 1000; // ms

            UseLevelDetectsForStripMode = false;
        }

        private void ShutdownStateMachineCallback(IDeviceCommandResult devicecommandresult)
        {
            // Cleared whatever the outcome, so a failed shutdown does not block later stops.
            _shuttingDown = false;
        }

        /// <summary>
        ///     The method that raises the plot started event.
        /// </summary>
        private void StartPlot()
        {
            _plotStarted = true;
            // Counters restart at zero when a plot starts, and the plot is announced as starting
            // at cycle 1.
            ResetCurrentCycle();
            OnPlotStarted(Observer1, 1);
        }

        private void StartStateMachineCallback(IDeviceCommandResult result)
        {
            // Cleared before checking the result so a failed start still allows another start.
            _starting = false;

            if (result.CompletedSuccessfully == false)
            {
                DeviceCommandResult failedresult = result as DeviceCommandResult;
                if (failedresult != null)
                {
                    RaiseErrorOccurred(
                        new ErrorEventArgs(
                            Resource.ClassicDevice_StartStateMachineCallback_An_error_occurred_while_starting_the_classic_state_machine_,
                            failedresult.Exception) {CanRetry = false, CanAbort = false});
                }
            }
        }

        /// <summary>
        ///     Handles when a limit switch on a classic console times out due to the actuator failing to actuate in time.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="e">Any event arguments</param>
        private void WhenClassicLimitSwitchTimesOut(object sender, LimitSwitchTimedOutEventArgs e)
        {
            // Recommended that we have customers turn off the property for halting on limit switch timeout,
            // so we only perform these actions if this property is not set.

            // Implementation Details:
            // In MX this allowed the customers to keep collecting after a timeout by
            // forcing the actuator to actuate by unregistering the limit switch device commands.
            // This allowed the system to re-open the actuator. Thereby allowing the customer
            // to keep collecting instead of stopping and having to recover the plot lost (i.e. data mode etc.)
            // With media transitions and other jammed actuator issues, the
            // control over limit switch timeout cleared up most of the problems.

            // This property is toggle-able in the new GrainGage+ interface, but is turned off by default.
            // The forcing to bypass the limit switch is still done, but wrapped in the event handler for the property change

            // Logic:
            // We err on caution and skip the plot if there is a timeout in spin mode, when using spin data mode we
            // force the actuator open/close if time expires, but ignore the failed case (more false positives than actual failed attempts)
            // In short though, should be rectified.

            if (!CollectionEnabled)
            {
                return;
            }

            // get the actuator that timed out
            var actuator = sender as GateActuator;
            // Only gate actuators can be retried, so timeouts from other senders are ignored.
            if (actuator == null) return;


            // The error event may wait for a user decision, so it is raised off the caller's
            // thread.
            Task.Factory.StartNew(() =>
            {
                var args = new ErrorEventArgs(
                    string.Format(CultureInfo.InvariantCulture,
                        Resource.ClassicDevice_WhenClassicLimitSwitchTimesOut_The_limit_switch_on_the__0__actuator_timed_out_while__1__,
                        e.ActuatorName,
                        e.ActuationType == ActuationType.Open ? "opening" : "closing")) {CanRetry = true, CanAbort = false};
                RaiseErrorOccurred(args);
                
                // issue the command again to actuate the plot again
                // force the retry (normally you could wait for the automatic retry decision, but we want to force the
                // issue to clear the failed actuation and retry a second time), we do it in a list so when it goes through the
                // attempt failed event, it will not override the retry we just sent back

                RetryActuation(actuator, e.ActuationType, !args.Retry);
                
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        
        #endregion

        #region Fields

        private const string DeviceName = "Classic";

        private const int ObserversCount = 1;

        private int _currentCycle;
        private int _currentTopCycle;
        private int _flushCyclesPending;

        private bool _plotStarted;
        private bool _signalPlotCompleted;

        private bool _starting;
        private bool _shuttingDown;
        private bool _resetting;

        private int _startingFlush;

        private string _version;
        #endregion
    }
}
