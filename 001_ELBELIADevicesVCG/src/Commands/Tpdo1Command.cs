using JS.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using Resource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Receive, TPDO1, Reply
    /// </summary>
    public class Tpdo1Command : H2VCGCommand<IVCGDevice>, IDisposable
    {
        /// <summary>
        /// Gets the last halted actuator.
        /// </summary>
        /// <value>The last halted actuator.</value>
        private IGateActuator _lastHaltedActuator;
        /// <summary>
        /// Gets the initialize event.
        /// </summary>
        /// <value>The initialize event.</value>
        private ManualResetEvent _initializeEvent;
        /// <summary>
        /// Gets the tare event.
        /// </summary>
        /// <value>The tare event.</value>
        private ManualResetEvent _tareEvent;

        /// <summary>
        /// Gets the cycle complete event.
        /// </summary>
        /// <value>The cycle complete event.</value>
        private readonly ManualResetEvent _cycleCompleteEvent = new ManualResetEvent(false);
        /// <summary>
        /// Gets the plot complete event.
        /// </summary>
        /// <value>The plot complete event.</value>
        private readonly ManualResetEvent _plotCompleteEvent = new ManualResetEvent(false);
        /// <summary>
        /// Gets the right plot complete event.
        /// </summary>
        /// <value>The right plot complete event.</value>
        private readonly ManualResetEvent _rightPlotCompleteEvent = new ManualResetEvent(false);
        /// <summary>
        /// Gets the sub sampling complete event.
        /// </summary>
        /// <value>The sub sampling complete event.</value>
        private readonly ManualResetEvent _subSampleCompleteEvent = new ManualResetEvent(false);
        /// <summary>
        /// Each pending event is a handler paired with its args, drained in FIFO order by
        /// RaiseEvent. Access is synchronized on the queue itself.
        /// </summary>
        private readonly Queue<Tuple<EventHandler<VCGCycleEventArgs>, VCGCycleEventArgs>> _eventQueue = new Queue<Tuple<EventHandler<VCGCycleEventArgs>, VCGCycleEventArgs>>();



        /// <summary>
        /// Initializes a new instance of the <see cref="Tpdo1Command"/> class.
        /// </summary>
        /// <param name="grainGageDevice">The grain gage device.</param>
        public Tpdo1Command(IVCGDevice grainGageDevice) : base(H2VCGCommandKeys.Tpdo1, grainGageDevice)
        {
            H2.Disabling += WhenDeviceDisables;
            H2.RegisterDetachedProperty("CollectionMode", new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Gateway_Collection_Mode),
                    new DevicePropertyValueMetadata(new EnumPickListValueFormatter<GatewayCollectionMode>(ToDisplayCollectionMode)))
                    .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsInitializing",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Initializing),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("HarvestModeActive",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Harvest_Mode_Active),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsPlotStarted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Plot_Started),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsRightPlotStarted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Right_Plot_Started),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsCycleStarted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Cycle_Started),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsSubCycleStarted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Sub_Sample_Started),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsMeasurementStarted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Measuring),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("FlushPending",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Flush_Pending),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("Flushing",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Flushing),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            H2.RegisterDetachedProperty("IsRightActive",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Is_Right_Active),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            CycleHaltedProperty = H2.RegisterDetachedProperty<bool>("CycleHalted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Cycle_Halted),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            EvacHaltedProperty = H2.RegisterDetachedProperty<bool>("EvacHalted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Evac_Halted),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            PlotHaltedProperty = H2.RegisterDetachedProperty<bool>("PlotHalted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Plot_Halted),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);

            H2.RegisterDetachedProperty("IsTareInProgress",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Taring),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            LimitSwitchHaltedProperty = H2.RegisterDetachedProperty<bool>("LimitSwitchHalted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_Limit_Switch_Halted),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
            TareCheckHaltedProperty = H2.RegisterDetachedProperty<bool>("TareCheckHalted",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_TareCheck_Halted),
                new DevicePropertyValueMetadata(new YesNoBooleanFormatter()))
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);

            H2.RegisterDetachedProperty<StateMachineState>("State",
                new DevicePropertyMetadata(Resource.Tpdo1Command_Tpdo1Command_State),
                new DevicePropertyValueMetadata())
                .AsDiagnostic(VCGPropertyGroups.GrainGageSystemDiagnostics);
        }

        /// <summary>
        /// Clears the progress flags directly when the device disables. No completion events are
        /// queued, so waiters are not released by this.
        /// </summary>
        private void WhenDeviceDisables(object sender, CancelEventArgs e)
        {
            IsPlotStarted = false;
            IsCycleStarted = false;
            IsSubCycleStarted = false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is handler.
        /// </summary>
        /// <value><c>true</c> if this instance is handler; otherwise, <c>false</c>.</value>
        public override bool IsHandler => true;

        /// <summary>
        /// Gets the send data.
        /// </summary>
        /// <value>The send data.</value>
        /// <exception cref="System.InvalidOperationException"></exception>
        protected internal override CanData SendData
        {
            // This command only receives, so it has no data to send.
            get { throw new InvalidOperationException(); }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        protected override CanCommandType Type => CanCommandType.Receive;

        /// <summary>
        /// Gets a value indicating whether this instance is initializing.
        /// </summary>
        /// <value><c>true</c> if this instance is initializing; otherwise, <c>false</c>.</value>
        public bool IsInitializing
        {
            get
            {
                return H2.GetValue<bool>("IsInitializing");
            }
            private set
            {
                H2.SetValue(value, "IsInitializing");
            }
        }
        public bool IsRightActive
        {
            get
            {
                return H2.GetValue<bool>("IsRightActive");
            }
            private set
            {
                H2.SetValue(value, "IsRightActive");
            }
        }
        /// <summary>
        /// Gets a value indicating whether [harvest mode active].
        /// </summary>
        /// <value><c>true</c> if [harvest mode active]; otherwise, <c>false</c>.</value>
        public bool HarvestModeActive
        {
            get
            {
                return H2.GetValue<bool>("HarvestModeActive");
            }
            private set
            {
                H2.SetValue(value, "HarvestModeActive");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is plot started.
        /// </summary>
        /// <value><c>true</c> if this instance is plot started; otherwise, <c>false</c>.</value>
        protected bool IsPlotStarted
        {
            get
            {
                return H2.GetValue<bool>("IsPlotStarted");
            }
            private set
            {
                H2.SetValue(value, "IsPlotStarted");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is left plot started.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is left plot started; otherwise, <c>false</c>.
        /// </value>
        public bool IsLeftPlotStarted => IsPlotStarted;

        /// <summary>
        /// Gets a value indicating whether [right plot started].
        /// </summary>
        /// <value><c>true</c> if [right plot started]; otherwise, <c>false</c>.</value>
        public bool IsRightPlotStarted
        {
            get
            {
                return H2.GetValue<bool>("IsRightPlotStarted");
            }
            private set
            {
                H2.SetValue(value, "IsRightPlotStarted");
            }
        }

        /// <summary>
        /// Gets a value indicating whether [cycle started].
        /// </summary>
        /// <value><c>true</c> if [cycle started]; otherwise, <c>false</c>.</value>
        public bool IsCycleStarted
        {
            get
            {
                return H2.GetValue<bool>("IsCycleStarted");
            }
            private set
            {
                H2.SetValue(value, "IsCycleStarted");
            }
        }

        /// <summary>
        /// Gets a value indicating whether [sub cycle started].
        /// </summary>
        /// <value><c>true</c> if [sub cycle started]; otherwise, <c>false</c>.</value>
        public bool IsSubCycleStarted
        {
            get
            {
                return H2.GetValue<bool>("IsSubCycleStarted");
            }
            private set
            {
                H2.SetValue(value, "IsSubCycleStarted");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the GrainGage sprocket is moving
        /// </summary>
        /// <value><c>true</c> if [is measurement started]; otherwise, <c>false</c>.</value>
        public bool IsMeasurementStarted
        {
            get
            {
                return H2.GetValue<bool>("IsMeasurementStarted");
            }
            private set
            {
                H2.SetValue(value, "IsMeasurementStarted");
            }
        }

        /// <summary>
        /// Gets a value indicating whether [flush pending].
        /// </summary>
        /// <value><c>true</c> if [flush pending]; otherwise, <c>false</c>.</value>
        public bool FlushPending
        {
            get
            {
                return H2.GetValue<bool>("FlushPending");
            }
            private set
            {
                H2.SetValue(value, "FlushPending");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Tpdo1Command"/> is flushing.
        /// </summary>
        /// <value><c>true</c> if flushing; otherwise, <c>false</c>.</value>
        public bool Flushing
        {
            get
            {
                return H2.GetValue<bool>("Flushing");
            }
            private set
            {
                H2.SetValue(value, "Flushing");
            }
        }

        /// <summary>
        /// Gets a value indicating whether [cycle halted].
        /// </summary>
        /// <value><c>true</c> if [cycle halted]; otherwise, <c>false</c>.</value>
        public bool CycleHalted
        {
            get
            {
                return H2.GetValue<bool>("CycleHalted");
            }
            private set
            {
                H2.SetValue(value, "CycleHalted");
            }
        }
        /// <summary>
        /// Gets the cycle halted property.
        /// </summary>
        /// <value>The cycle halted property.</value>
        public DeviceProperty<bool> CycleHaltedProperty { get; }
        /// <summary>
        /// Gets a value indicating whether [plot halted].
        /// </summary>
        /// <value><c>true</c> if [plot halted]; otherwise, <c>false</c>.</value>
        public bool PlotHalted
        {
            get
            {
                return H2.GetValue<bool>("PlotHalted");
            }
            private set
            {
                H2.SetValue(value, "PlotHalted");
            }
        }
        /// <summary>
        /// Gets the plot halted property.
        /// </summary>
        /// <value>The plot halted property.</value>
        public DeviceProperty<bool> PlotHaltedProperty { get; }
        /// <summary>
        /// Gets a value indicating whether [evac halted].
        /// </summary>
        /// <value><c>true</c> if [evac halted]; otherwise, <c>false</c>.</value>
        public bool EvacHalted
        {
            get
            {
                return H2.GetValue<bool>("EvacHalted");
            }
            private set
            {
                H2.SetValue(value, "EvacHalted");
            }
        }
        /// <summary>
        /// Gets the evac halted property.
        /// </summary>
        /// <value>The evac halted property.</value>
        public DeviceProperty<bool> EvacHaltedProperty { get; }
        /// <summary>
        /// Gets a value indicating whether [taring].
        /// </summary>
        /// <value><c>true</c> if [taring]; otherwise, <c>false</c>.</value>
        public bool IsTareInProgress
        {
            get
            {
                return H2.GetValue<bool>("IsTareInProgress");
            }
            private set
            {
                H2.SetValue(value, "IsTareInProgress");
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public StateMachineState State
        {
            get
            {
                return H2.GetValue<StateMachineState>("State");
            }
            private set
            {
                H2.SetValue(value, "State");
            }
        }

        /// <summary>
        /// Gets the collection mode.
        /// </summary>
        /// <value>The collection mode.</value>
        public GatewayCollectionMode CollectionMode
        {
            get
            {
                return H2.GetValue<GatewayCollectionMode>("CollectionMode");
            }
            private set
            {
                H2.SetValue(value, "CollectionMode");
            }
        }
        /// <summary>
        /// Gets a value indicating whether [limit switch halted].
        /// </summary>
        /// <value><c>true</c> if [limit switch halted]; otherwise, <c>false</c>.</value>
        public bool LimitSwitchHalted
        {
            get
            {
                return H2.GetValue<bool>("LimitSwitchHalted");
            }
            private set
            {
                H2.SetValue(value, "LimitSwitchHalted");
            }
        }
        /// <summary>
        /// Gets the limit switch halted property.
        /// </summary>
        /// <value>The limit switch halted property.</value>
        public DeviceProperty<bool> LimitSwitchHaltedProperty { get; }
        /// <summary>
        /// Gets a value indicating whether [tare check halted].
        /// </summary>
        /// <value><c>true</c> if [tare check halted]; otherwise, <c>false</c>.</value>
        public bool TareCheckHalted
        {
            get
            {
                return H2.GetValue<bool>("TareCheckHalted");
            }
            private set
            {
                H2.SetValue(value, "TareCheckHalted");
            }
        }

        /// <summary>
        /// Gets the tare check halted property.
        /// </summary>
        /// <value>The tare check halted property.</value>
        public DeviceProperty<bool> TareCheckHaltedProperty { get; }
        /// <summary>
        /// Gets or sets the halted actuator.
        /// </summary>
        /// <value>The halted actuator.</value>
        public IGateActuator HaltedActuator { get; private set; }

        /// <summary>
        /// Waits for the <see cref="IVCGDevice"/> to complete tara check.
        /// </summary>
        /// <param name="timeout">The timeout in ms.</param>
        /// <returns><c>true</c> if the tare check completed normally; otherwise, <c>false</c>.</returns>
        public bool AwaitTareCommand(int timeout)
        {
            // Timeout is in milliseconds, as for WaitHandle.WaitOne, where -1 waits forever. The
            // handle is shared by every caller waiting on the same tare.
            ManualResetEvent waitHandle;
            lock (Gate)
            {
                // When no tare is in progress a warning is logged but the handle is still created,
                // so the call waits for the next tare to end or for the timeout.
                if (_tareEvent == null)
                {
                    if (!IsTareInProgress)
                    {
                        Logger.Warn(H2.Name + " Device was not already taring when a requested to await completion");
                    }
                    _tareEvent = new ManualResetEvent(false);
                }
                waitHandle = _tareEvent;
            }
            try
            {
                return waitHandle.WaitOne(timeout);
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        /// <summary>
        /// Waits for the <see cref="IVCGDevice"/> to completed initializing.
        /// </summary>
        /// <param name="timeout">The timeout in ms.</param>
        /// <returns><c>true</c> if the initialize completed normally; otherwise, <c>false</c>.</returns>
        public bool AwaitInitializeCompletion(int timeout)
        {
            ManualResetEvent waitHandle;
            lock (Gate)
            {
                if (_initializeEvent == null)
                {
                    // Unlike the tare wait, this returns true at once when the device is not
                    // initializing.
                    if (!IsInitializing)
                    {
                        Logger.Warn(H2.Name + " Device was not already initializing when it was requested to await completion");
                        return true;
                    }
                    _initializeEvent = new ManualResetEvent(false);
                }
                waitHandle = _initializeEvent;
            }
            try
            {
                return waitHandle.WaitOne(timeout);
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }

        /// <summary>
        /// Converts to a <see cref="string" /> for display in controls.
        /// </summary>
        /// <param name="arg">The mode.</param>
        /// <returns><see cref="string"/>.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">arg - null</exception>
        private string ToDisplayCollectionMode(GatewayCollectionMode arg)
        {
            switch (arg)
            {
                case GatewayCollectionMode.Plot:
                    return Properties.Resources.Plot;
                case GatewayCollectionMode.Strip:
                    return Properties.Resources.Strip;
                case GatewayCollectionMode.Glean:
                    return Properties.Resources.Glean;
                default:
                    // Thrown for values cast from the status byte that match no known mode.
                    throw new ArgumentOutOfRangeException(nameof(arg), arg, null);
            }
        }

        /// <summary>
        /// Processes the reply.
        /// </summary>
        /// <param name="args">The <see cref="CanDataReceivedEventArgs"/> instance containing the event data.</param>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Only status packets are handled. Other packet types are left unhandled for other
            // handlers.
            if (args.Data.PacketType != PacketType.Status)
                return;
            var data = args.Data;

            // IsRightActive is updated first because the cycle and sub-sample events below pick
            // their observer from it.
            UpdateIsRightActive(data.Data[1].IsBitSet(6));
            UpdateIsInitializing(data.Data[0].IsBitSet(0));
            UpdateHarvestModeActive(data.Data[0].IsBitSet(1));
            UpdateFlushPending(data.Data[0].IsBitSet(6));
            // There is a bug in the VCG Firmware that needs worked around. When a cycle starts the measurement active bit also turns off temporarily. On the Left side when it goes from measuring to off and back on the sub-cycle and cycle bits are resetting and the big sub-cycle bit is turning back on improperly
            UpdateIsMeasurementStarted(data.Data[0].IsBitSet(5));
            // Branch order decides the order of queued events within one packet. While a cycle or
            // sub-sample is already running, the inner levels are updated first, so completions
            // queue as sub-sample, cycle, then plot. Otherwise the outer levels go first, so
            // starts queue as plot, cycle, then sub-sample. Flushing is updated before the plot
            // starts here so that plot start events carry this packet's flushing value.
            if (IsSubCycleStarted || IsCycleStarted)
            {
                UpdateIsSubSampleStarted(data.Data[0].IsBitSet(4));
                UpdateIsCycleStarted(data.Data[0].IsBitSet(3));
                UpdateIsPlotStarted(data.Data[0].IsBitSet(2));
                UpdateIsRightPlotStarted(data.Data[1].IsBitSet(7));
                UpdateFlushing(data.Data[1].IsBitSet(5));
            }
            else
            {
                UpdateFlushing(data.Data[1].IsBitSet(5));
                UpdateIsPlotStarted(data.Data[0].IsBitSet(2));
                UpdateIsRightPlotStarted(data.Data[1].IsBitSet(7));
                UpdateIsCycleStarted(data.Data[0].IsBitSet(3));
                UpdateIsSubSampleStarted(data.Data[0].IsBitSet(4));
            }

            UpdateIsTareInProgress(data.Data[0].IsBitSet(7));
            UpdateEvacConfirm(data.Data[1].IsBitSet(0));
            // Byte 4 carries the number of the actuator the limit switch halt is waiting on.
            UpdateLimitSwitchHaltConfirm(data.Data[1].IsBitSet(1), data.Data[4]);
            UpdateTareHaltConfirm(data.Data[1].IsBitSet(2));
            UpdateCycleHalted(data.Data[1].IsBitSet(3));
            UpdatePlotHalted(data.Data[1].IsBitSet(4));
            // Bytes 2 and 3 are cast without a range check. ToDisplayCollectionMode throws for any
            // collection mode other than Plot, Strip or Glean.
            UpdateCurrentCollectionMode((GatewayCollectionMode)data.Data[2]);
            UpdateStateMachineState((StateMachineState)data.Data[3]);
            // Forwarded only after all local state from this packet is updated, so the control
            // commands see the new flags.
            H2.VcgCommands.H2ControlCommands.ProcessReply(args);
            args.Handled = true;
        }

        /// <summary>
        /// Updates the is right active.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsRightActive(bool isBitSet)
        {
            if (isBitSet == IsRightActive)
            {
                return;
            }

            Logger.Info($"{H2.Name} Is right active: {isBitSet}");
            IsRightActive = isBitSet;
            // Becoming active on the right with no right plot started is only logged. A left plot
            // still flushing at that moment gets a further warning.
            if (!IsRightPlotStarted && IsRightActive)
            {
                Logger.Debug("Right plot was not started when right became active");
                // We must have lost state with the left device because the right didn't start a plot or a cycle
                if (IsPlotStarted && Flushing)
                {
                    Logger.Warn("Left plot does not appear to have completed when right became active");
                }
            }
        }

        /// <summary>
        /// Updates the state machine state.
        /// </summary>
        /// <param name="stateMachineState">State of the state machine.</param>
        private void UpdateStateMachineState(StateMachineState stateMachineState)
        {
            if (stateMachineState == State)
            {
                return;
            }
            Logger.Info($"{H2.Name} STATE: {State} -> {stateMachineState}");
            State = stateMachineState;
        }

        /// <summary>
        /// Updates the collection mode.
        /// </summary>
        /// <param name="gatewayCollectionMode">The gateway collection mode.</param>
        private void UpdateCurrentCollectionMode(GatewayCollectionMode gatewayCollectionMode)
        {
            if (CollectionMode == gatewayCollectionMode)
            {
                return;
            }
            Logger.Info($"{H2.Name} Collection Mode: {CollectionMode} -> {gatewayCollectionMode}");
            CollectionMode = gatewayCollectionMode;
        }

        /// <summary>
        /// Updates the plot halted.
        /// </summary>
        /// <param name="plotHalted">if set to <c>true</c> [plot halted].</param>
        private void UpdatePlotHalted(bool plotHalted)
        {
            if (plotHalted == PlotHalted)
            {
                return;
            }
            Logger.Info($"{H2.Name} Plot Halted: {PlotHalted} -> {plotHalted}");
            PlotHalted = plotHalted;
        }

        /// <summary>
        /// Updates the cycle halted.
        /// </summary>
        /// <param name="cycleHalted">if set to <c>true</c> [cycle halted].</param>
        private void UpdateCycleHalted(bool cycleHalted)
        {
            if (cycleHalted == CycleHalted)
            {
                return;
            }
            Logger.Info($"{H2.Name} Cycle Halted: {CycleHalted} -> {cycleHalted}");
            CycleHalted = cycleHalted;
        }

        /// <summary>
        /// Updates the tare halt confirm.
        /// </summary>
        /// <param name="tareCheckHalted">if set to <c>true</c> [tare check halted].</param>
        private void UpdateTareHaltConfirm(bool tareCheckHalted)
        {
            if (tareCheckHalted == TareCheckHalted)
            {
                return;
            }
            TareCheckHalted = tareCheckHalted;

            // Only the rising edge prompts. A halt that stays set across packets raises a single
            // prompt.
            if (tareCheckHalted)
            {
                Logger.Warn("Plot halted on tare warning");

                // The cast throws InvalidCastException if the device does not implement
                // ITarableDevice.
                if (!((ITarableDevice)H2).HaltOnTareWarning)
                {
                    Logger.Error("Cycle halted on tare warning, but halt on tare warning was not enabled");
                }

                // Retry is allowed and abort is not, so the operator's choice ends in either
                // TcRetry or TcIgnore being sent.
                var eventArgs = new ErrorEventArgs(Resources.Tpdo1Command_UpdateTareHaltConfirm_A_tare_warning_occurred_on_the_GrainGage, new TareException())
                {
                    Caption = Resource.TareWarning,
                    CanRetry = true,
                    CanAbort = false
                };
                RaiseErrorOccurred(eventArgs, RetryTareCheck, IgnoreTareWarning);
            }
        }

        /// <summary>
        /// Ignores the tare warning.
        /// </summary>
        private void IgnoreTareWarning()
        {
            Logger.Info("User indicated to ignore tare warning");
            H2.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TcIgnore);
        }

        /// <summary>
        /// Retries the tare check.
        /// </summary>
        private void RetryTareCheck()
        {
            Logger.Info("User indicated to retry tare check");
            H2.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TcRetry);
        }

        /// <summary>
        /// Notifies the device of an error and runs the retry or ignore action chosen by the user.
        /// </summary>
        /// <param name="args">The <see cref="ErrorEventArgs" /> instance containing the event data.</param>
        /// <param name="retryAction">The action run when the user retries.</param>
        /// <param name="ignoreAction">The action run when the user ignores the error.</param>
        protected internal async void RaiseErrorOccurred(ErrorEventArgs args, Action retryAction, Action ignoreAction)
        {
            // NotifyErrorOccurred runs on the thread pool so that ProcessReply, the caller of this
            // async void method, is not blocked while the operator answers. The retry or ignore
            // action runs after that call returns, reading the choice the handler wrote into args.
            try
            {
                await Task.Run(() =>
                {
                    H2.NotifyErrorOccurred(args);
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
            try
            {
                if (args.Retry)
                {
                    retryAction();
                    return;
                }
                // When the handler set neither Retry nor Ignore, the error is logged and ignore is
                // sent anyway, so the controller is never left waiting for an answer.
                if (!args.Ignore)
                {
                    Logger.ErrorFormatted("'{0}' was not handled. Ignoring by default", args.Message);
                }
                ignoreAction();

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                H2.NotifyErrorOccurred(new ErrorEventArgs(ex.Message) { CanRetry = false, CanAbort = false });
            }
        }

        /// <summary>
        /// Updates the limit switch halt confirm.
        /// </summary>
        /// <param name="limitSwitchHalted">if set to <c>true</c> [limit switch halted].</param>
        /// <param name="haltedActuatorNumber">The halted actuator number.</param>
        private void UpdateLimitSwitchHaltConfirm(bool limitSwitchHalted, byte haltedActuatorNumber)
        {
            // An actuator number of zero means no actuator is reported. A nonzero number with no
            // matching gate actuator is logged and leaves HaltedActuator null.
            if (haltedActuatorNumber != 0x00)
            {
                var actuator = ((IActuatorProvider)H2)
                    .Actuators.OfType<IGateActuator>().FirstOrDefault(n => n.AbsoluteActuatorNumber == haltedActuatorNumber);
                if (actuator == null)
                {
                    Logger.Warn($"Gateway reported waiting on non-existant actuator {haltedActuatorNumber:X2}.");
                }
                HaltedActuator = actuator;
            }
            else
            {
                HaltedActuator = null;
            }

            // The prompt is raised again when the halted actuator changes even if the halt flag
            // did not. For example, a halt moving from actuator 0x03 to 0x05 asks the operator a
            // second time.
            if (limitSwitchHalted != LimitSwitchHalted || HaltedActuator != _lastHaltedActuator)
            {
                Logger.Info($"Awaiting limit switch confirm act {HaltedActuator?.AbsoluteActuatorNumber ?? 0:X2}: {limitSwitchHalted}.");
                LimitSwitchHalted = limitSwitchHalted;
                if (limitSwitchHalted)
                {
                    var eventArgs = new ErrorEventArgs(string.Format(Resources.Tpdo1Command_UpdateLimitSwitchHaltConfirm_A_limit_switch_timeout_occurred_on_the_GrainGage_for__0_, HaltedActuator?.Name ?? Resources.Tpdo1Command_UpdateLimitSwitchHaltConfirm_an_unknown_actuator))
                    {
                        Caption = Resource.LimitSwitchTimeout,
                        CanRetry = true,
                        CanAbort = false
                    };
                    RaiseErrorOccurred(eventArgs, RetryLimitSwitch, IgnoreLimitSwitch);
                }
            }
            // Recorded on every packet, including unchanged ones, so the next packet compares
            // against the actuator just seen.
            _lastHaltedActuator = HaltedActuator;
        }

        /// <summary>
        /// Ignores the limit switch.
        /// </summary>
        private void IgnoreLimitSwitch()
        {
            Logger.Info(H2.Name + " User indicated to ignore limit switch");
            H2.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.LsIgnore);
        }

        /// <summary>
        /// Retries the limit switch.
        /// </summary>
        private void RetryLimitSwitch()
        {
            Logger.Info(H2.Name + " User indicated to retry limit switch");
            H2.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.LsRetry);
        }

        /// <summary>
        /// Updates the Evac confirm argument.
        /// </summary>
        /// <param name="evacHalted">if set to <c>true</c> [evac halted].</param>
        private void UpdateEvacConfirm(bool evacHalted)
        {
            if (evacHalted == EvacHalted)
            {
                return;
            }
            // Only the rising edge requests confirmation. The request is raised synchronously on
            // the receive thread.
            Logger.InfoFormatted(H2.Name + " Awaiting Evac: {0}", evacHalted);
            EvacHalted = evacHalted;
            if (evacHalted)
            {
                var confirmEventArgs = new ConfirmEventArgs();
                RaiseEvacConfirmationRequested(confirmEventArgs);
            }
        }

        public event EventHandler<ConfirmEventArgs> EvacConfirmationRequested;
        public class ConfirmEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Tpdo1Command.ConfirmEventArgs"/> is handled.
            /// </summary>
            /// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
            public bool Handled { get; set; }
        }
        /// <summary>
        /// Raises the <see cref="EvacConfirmationRequested" /> event.
        /// </summary>
        protected virtual void RaiseEvacConfirmationRequested(ConfirmEventArgs e)
        {
            // The handler is copied before the null check so that an unsubscribe between the check
            // and the call cannot cause a null call.
            var handler = EvacConfirmationRequested;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when [tare check complete].
        /// </summary>
        public event EventHandler TareCheckComplete;

        /// <summary>
        /// Updates the is taring.
        /// </summary>
        /// <param name="taring">if set to <c>true</c> [taring].</param>
        private void UpdateIsTareInProgress(bool taring)
        {
            if (IsTareInProgress == taring)
            {
                return;
            }
            Logger.InfoFormatted($"{H2.Name} Taring: {IsTareInProgress} -> {taring}");
            IsTareInProgress = taring;
            // Waiters are released only on the falling edge, when taring ends.
            if (taring)
            {
                return;
            }
            // The tare event is set, disposed and cleared under Gate, the same lock
            // AwaitTareCommand takes to read it. A waiter that took the handle just before
            // disposal gets ObjectDisposedException, which is treated as completion.
            lock (Gate)
            {
                if (_tareEvent != null)
                {
                    _tareEvent.Set();
                    _tareEvent.Dispose();
                    _tareEvent = null;
                }
            }
            // TareCheckComplete fires only when the last tare command sent was a tare check. Other
            // tare types finish silently apart from releasing waiters.
            if (H2.VcgCommands.H2ControlCommands.LastTareCommandType != Rpdo1Command.TareCommandType.TareCheck)
            {
                return;
            }
            if (TareCheckComplete != null)
            {
                // Raised on the thread pool so subscribers do not run on the receive thread. The
                // null check inside the task covers subscribers removed in between.
                Task.Run(() =>
                {
                    TareCheckComplete?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// Updates the flush pending.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateFlushPending(bool isBitSet)
        {
            if (FlushPending == isBitSet)
            {
                return;
            }
            Logger.InfoFormatted(H2.Name + " Flush pending: {0} -> {1}", FlushPending, isBitSet);
            FlushPending = isBitSet;
        }

        /// <summary>
        /// When true, plot, cycle and sub-sample starts outside harvest mode are not logged as
        /// unexpected.
        /// </summary>
        protected internal bool ExternalHarvestCyclesExpected { get; set; }
        /// <summary>
        /// Occurs when [VCG plot start].
        /// </summary>
        public event EventHandler<VCGCycleEventArgs> VCGPlotStart;

        /// <summary>
        /// Occurs when [VCG plot complete].
        /// </summary>
        public event EventHandler<VCGCycleEventArgs> VCGPlotComplete;

        /// <summary>
        /// Occurs when [VCG cycle start].
        /// </summary>
        public event EventHandler<VCGCycleEventArgs> VCGCycleStart;

        /// <summary>
        /// Occurs when [VCG cycle complete].
        /// </summary>
        public event EventHandler<VCGCycleEventArgs> VCGCycleComplete;

        /// <summary>
        /// Occurs when [VCG sub cycle start].
        /// </summary>
        public event EventHandler<VCGCycleEventArgs> VCGSubCycleStart;

        /// <summary>
        /// Occurs when [VCG Sub cycle complete].
        /// </summary>
        public event EventHandler<VCGCycleEventArgs> VCGSubCycleComplete;

        /// <summary>
        /// Updates the is plot started.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsPlotStarted(bool isBitSet)
        {
            if (IsPlotStarted == isBitSet)
            {
                return;
            }
            Logger.Info(isBitSet ? $"{H2.Name} VCG Plot Started" : $"{H2.Name} VCG Plot Completed");

            IsPlotStarted = isBitSet;

            // Input-17981 - Harvest mode alarms intermittently
            // Occurrence: Low Rate
            // Trigger: During high speed harvest in plot mode, the system may generate an unexpected alarm. 
            // Justification for Change: Remove untimely alarms.

            // I observed this in a log collected from a client at around 7:14:00 and at 7:32
            // where we are in harvest mode, traveling 1.9mph which should be plot collection mode, but
            // colleciton is off, then our commands time out. You can also see our cycle time runs
            // 0.5 seconds too long at around 7:02 but thats another issue.
            if (!HarvestModeActive && !ExternalHarvestCyclesExpected && isBitSet)
            {
                Logger.Error($"{H2.Name} Plot started unexpectedly");
            }

            // Left and right plots are not expected to overlap. An overlap is only logged and
            // still raises its events.
            if (IsRightPlotStarted && IsPlotStarted)
            {
                Logger.Error($"{H2.Name} Right plot was already started when left plot started");
            }

            // If we get this error it implies that we will be publishing cycle events before
            // plot events. This totally happens on fast plot collection systems. The other thing
            // it implies is a PDO is being released before we have completed processing other
            // messages in our state. GrainGages are not apt to do this. If they are it means they
            // are doomed to failure as they will always arrive before the plot is complete and
            // would be eliminated from the plot before it is complete.

            // Changed to warning because this happens every time grain gage plot is ending
            if (IsCycleStarted)
            {
                Logger.Warn($"{H2.Name} Cycle started before plot started");
            }

            if (isBitSet)
            {
                // Left plot events always name the left observer, whatever IsRightActive says.
                // Completions always pass true in the second position, while starts pass the
                // current Flushing value.
                RaiseVCGPlotStart(new VCGCycleEventArgs(VCGObserver.Left, Flushing, GrainGageDataType.Plot, true));
            }
            else
            {
                RaiseVCGPlotComplete(new VCGCycleEventArgs(VCGObserver.Left, true, GrainGageDataType.Plot, false));
            }
        }

        /// <summary>
        /// Updates the is right plot starting.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsRightPlotStarted(bool isBitSet)
        {
            if (IsRightPlotStarted == isBitSet)
            {
                return;
            }

            Logger.Info(isBitSet ? $"{H2.Name} VCG Right Plot Started" : $"{H2.Name} VCG Right Plot Completed");
            IsRightPlotStarted = isBitSet;

            if (isBitSet && !HarvestModeActive && !ExternalHarvestCyclesExpected)
            {
                Logger.Error($"{H2.Name} Right Plot started unexpectedly");
            }

            // If we get this error it implies that we will be publishing cycle events before
            // plot events. This totally happens on fast plot collection systems. The other thing
            // it implies is a PDO is being released before we have completed processing other
            // messages in our state. GrainGages are not apt to do this. If they are it means they
            // are doomed to failure as they will always arrive before the plot is complete and
            // would be eliminated from the plot before it is complete.

            // Changed to warning because this happens every time grain gage plot is ending
            if (IsCycleStarted)
            {
                // A right plot starting while a cycle is still flagged means the left cycle's
                // completion was not seen. If the device is still cycling on the left, a left
                // cycle completion is queued here so left waiters and subscribers are released.
                Logger.Warn($"{H2.Name} Right cycle started before plot started");

                // if we don't get a cycle complete event we should assume the cycle has completed
                if (H2.IsCycling && H2.CurrentObserver == VCGObserver.Left)
                {
                    Logger.Error($"{H2.Name} Completing left cycle because the right has indicated it is starting");
                    RaiseVCGCycleComplete(new VCGCycleEventArgs(VCGObserver.Left, Flushing, GrainGageDataType.Cycle, false));
                }
            }

            if (isBitSet)
            {
                RaiseVCGPlotStart(new VCGCycleEventArgs(VCGObserver.Right, Flushing, GrainGageDataType.Plot, true));
            }
            else
            {
                RaiseVCGPlotComplete(new VCGCycleEventArgs(VCGObserver.Right, true, GrainGageDataType.Plot, false));
            }
        }

        /// <summary>
        /// Updates the is cycle started.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsCycleStarted(bool isBitSet)
        {
            if (IsCycleStarted == isBitSet)
            {
                return;
            }

            Logger.Info(isBitSet ? $"{H2.Name} VCG Cycle Started" : $"{H2.Name} VCG Cycle Completed");
            IsCycleStarted = isBitSet;
            // Cycles are expected in harvest mode with collection enabled, or whenever external
            // harvest cycles are expected. Only an unexpected start is logged as an error.
            if ((HarvestModeActive && H2.CollectionEnabled) || ExternalHarvestCyclesExpected)
            {
                // We expect to be cycling in harvest mode
            }
            else if (!ExternalHarvestCyclesExpected && isBitSet)
            {
                Logger.Error($"{H2.Name} VCG cycle started unexpectedly");
            }

            if (isBitSet)
            {
                // The observer comes from IsRightActive, which ProcessReply updates before the
                // cycle bits so that it reflects this same packet.
                RaiseVCGCycleStart(new VCGCycleEventArgs(IsRightActive ? VCGObserver.Right : VCGObserver.Left, Flushing, GrainGageDataType.Cycle, true));
            }
            else
            {
                RaiseVCGCycleComplete(new VCGCycleEventArgs(IsRightActive ? VCGObserver.Right : VCGObserver.Left, Flushing, GrainGageDataType.Cycle, false));
            }
            // The old value is the inverse of the new one, because the early return guarantees the
            // flag changed.
            RaiseIsCycleStartedChanged(new DevicePropertyChangedEventArgs<bool>(H2.GetProperty("IsCycleStarted"), !isBitSet, isBitSet));
        }

        /// <summary>
        /// Updates the is sub cycle started.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsSubSampleStarted(bool isBitSet)
        {
            if (IsSubCycleStarted == isBitSet)
            {
                return;
            }

            Logger.Info(isBitSet ? $"{H2.Name} VCG Sub-Cycle Started" : $"{H2.Name} VCG Sub-Cycle Completed");
            IsSubCycleStarted = isBitSet;
            if (!HarvestModeActive && !ExternalHarvestCyclesExpected && isBitSet)
            {
                Logger.Error($"{H2.Name} VCG sub cycle started unexpectedly");
            }

            if (isBitSet)
            {
                RaiseVCGSubCycleStart(new VCGCycleEventArgs(IsRightActive ? VCGObserver.Right : VCGObserver.Left, Flushing, GrainGageDataType.Sub, true));
            }
            else
            {
                RaiseVCGSubCycleComplete(new VCGCycleEventArgs(IsRightActive ? VCGObserver.Right : VCGObserver.Left, Flushing, GrainGageDataType.Sub, false));
            }
            RaiseIsSubCycleStartedChanged(new DevicePropertyChangedEventArgs<bool>(H2.GetProperty("IsCycleStarted"), !isBitSet, isBitSet));
        }

        /// <summary>
        /// Updates whether the DAQ is measuring. New in 2.0.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsMeasurementStarted(bool isBitSet)
        {
            if (IsMeasurementStarted == isBitSet)
            {
                return;
            }

            Logger.Info(isBitSet ? $"{H2.Name} VCG Measurement Started" : $"{H2.Name} VCG Measurement Completed");
            var oldValue = IsMeasurementStarted;
            IsMeasurementStarted = isBitSet;
            RaiseIsMeasurementStartedChanged(new DevicePropertyChangedEventArgs<bool>(H2.GetProperty("IsMeasurementStarted"), oldValue, isBitSet));

        }

        /// <summary>
        /// Updates the flushing.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateFlushing(bool isBitSet)
        {
            if (Flushing == isBitSet)
            {
                return;
            }

            Logger.Info(isBitSet ? $"{H2.Name} VCG Flush Started" : $"{H2.Name} VCG Flush Completed");
            Flushing = isBitSet;
        }

        /// <summary>
        /// Updates the harvest mode active.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateHarvestModeActive(bool isBitSet)
        {
            if (HarvestModeActive == isBitSet)
            {
                return;
            }

            Logger.Info(isBitSet ? $"{H2.Name} VCG Harvest Mode Entered" : $"{H2.Name} VCG Harvest Mode Exited");

            HarvestModeActive = isBitSet;
        }

        /// <summary>
        /// Updates the is initializing.
        /// </summary>
        /// <param name="isBitSet">if set to <c>true</c> [is bit set].</param>
        private void UpdateIsInitializing(bool isBitSet)
        {
            if (IsInitializing == isBitSet)
            {
                return;
            }
            Logger.InfoFormatted(H2.Name + " Initializing: {0} -> {1}", IsInitializing, isBitSet);
            IsInitializing = isBitSet;
            if (isBitSet)
            {
                return;
            }
            // Set, dispose and clear run together under Gate. A later await therefore creates a
            // fresh handle and never sees a signalled one.
            lock (Gate)
            {
                if (_initializeEvent == null)
                {
                    return;
                }
                _initializeEvent.Set();
                _initializeEvent.Dispose();
                _initializeEvent = null;
            }
        }

        /// <summary>
        /// Occurs when [is measurement started changed].
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs<bool>> IsMeasurementStartedChanged;

        /// <summary>
        /// Occurs when [is cycle started changed].
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs<bool>> IsCycleStartedChanged;

        /// <summary>
        /// Occurs when [is sub cycle started changed].
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs<bool>> IsSubCycleStartedChanged;

        /// <summary>
        /// Raises the <see cref="IsSubCycleStartedChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="DevicePropertyChangedEventArgs{T}" /> instance containing the event data.</param>
        protected virtual void RaiseIsSubCycleStartedChanged(DevicePropertyChangedEventArgs<bool> e)
        {
            IsSubCycleStartedChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="IsCycleStartedChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="DevicePropertyChangedEventArgs{T}" /> instance containing the event data.</param>
        protected virtual void RaiseIsCycleStartedChanged(DevicePropertyChangedEventArgs<bool> e)
        {
            IsCycleStartedChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="IsMeasurementStartedChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="DevicePropertyChangedEventArgs{T}" /> instance containing the event data.</param>
        protected virtual void RaiseIsMeasurementStartedChanged(DevicePropertyChangedEventArgs<bool> e)
        {
            IsMeasurementStartedChanged?.Invoke(this, e);
        }


        /// <summary>
        /// Resets the cycle complete event.
        /// </summary>
        public void ResetCycleCompleteEvents()
        {
            // After a reset, every Await method that reaches its wait blocks until the next
            // completion or until its timeout.
            _plotCompleteEvent.Reset();
            _rightPlotCompleteEvent.Reset();
            _cycleCompleteEvent.Reset();
            _subSampleCompleteEvent.Reset();
        }

        /// <summary>
        /// Unsubscribing from Disabling stops the device from calling into this instance after its
        /// wait handles are disposed.
        /// </summary>
        public void Dispose()
        {
            _plotCompleteEvent.Dispose();
            _cycleCompleteEvent.Dispose();
            _rightPlotCompleteEvent.Dispose();
            _subSampleCompleteEvent.Dispose();
            H2.Disabling -= WhenDeviceDisables;
        }
      
        /// <summary>
        /// Each halt property counts as a halt dependency while its value is true, so any of the
        /// five halts pauses the provider's timeouts.
        /// </summary>
        public void RegisterHaltDependencies(TimeoutProvider dep)
        {
            dep.AddDependency(PlotHaltedProperty, halted=> halted);
            dep.AddDependency(CycleHaltedProperty, halted => halted);
            dep.AddDependency(EvacHaltedProperty, halted => halted);
            dep.AddDependency(TareCheckHaltedProperty, halted => halted);
            dep.AddDependency(LimitSwitchHaltedProperty, halted => halted);
        }

        public void RegisterHaltDependencies(VCGCommand command)
        {
            RegisterHaltDependencies(command.TimeoutProvider);
        }

        /// <summary>
        /// Only the call that takes the queue from empty to one item starts a consumer task. That
        /// consumer removes each item only after its handler returns, so the count stays at one or
        /// more while it runs and no second consumer is started. Handlers therefore run one at a
        /// time, in enqueue order, off the receive thread.
        /// </summary>
        private void EnqueueEvent(EventHandler<VCGCycleEventArgs> eventHandler, VCGCycleEventArgs args)
        {
            // With no subscribers nothing is queued, and the matching completion wait handle is
            // not set or reset for this transition either.
            if (eventHandler == null) return;
            Logger.Debug($"{H2.Name} Queuing {args.Type} event on observer {args.Observer}");
            lock (_eventQueue)
            {
                _eventQueue.Enqueue(new Tuple<EventHandler<VCGCycleEventArgs>, VCGCycleEventArgs>(eventHandler, args));
                if (_eventQueue.Count == 1)
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            RaiseEvent();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex.Message, ex);
                            throw;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Drains the queue on one thread-pool thread. The head item stays in the queue until its
        /// handler has returned, which keeps producers from starting another consumer.
        /// </summary>
        private void RaiseEvent()
        {
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                // Only this consumer removes items, so the head cannot change under it while the
                // handler runs.
                var top = _eventQueue.Peek();
                var eventHandler = top.Item1;
                var eventArgs = top.Item2;
                var eventStart = eventArgs.IsStart ? "Start" : "Complete";
                // The wait handles are reset or set before the subscriber is invoked. Threads
                // blocked in the Await methods are released before or while the handler runs, not
                // after it.
                switch (eventArgs.Type)
                {
                    case GrainGageDataType.Plot:
                        if (eventArgs.IsStart)
                        {
                            if (eventArgs.Observer == VCGObserver.Right)
                            {
                                _rightPlotCompleteEvent.Reset();
                            }
                            else
                            {
                                _plotCompleteEvent.Reset();
                            }
                        }
                        else if (eventArgs.Observer == VCGObserver.Right)
                        {
                            _rightPlotCompleteEvent.Set();
                        }
                        else
                        {
                            _plotCompleteEvent.Set();
                        }
                        break;
                    case GrainGageDataType.Cycle:
                        if (eventArgs.IsStart)
                        {
                            _cycleCompleteEvent.Reset();
                        }
                        else
                        {
                            _cycleCompleteEvent.Set();
                            // We need to make sure no other commands execute because of this cycle complete notification. Plot commands tend to move a lot faster and end up making
                            // a condition where exiting a cycle causes plot to execute. Plot mode sends the radius command to the grain gage which causes it to stop processing events.
                            Thread.Sleep(20);
                        }
                        break;
                    case GrainGageDataType.Sub:
                        if (eventArgs.IsStart)
                        {
                            _subSampleCompleteEvent.Reset();
                        }
                        else
                        {
                            _subSampleCompleteEvent.Set();
                        }
                        break;
                    default:
                        // Only Plot, Cycle and Sub are expected here. Any other type throws on the
                        // consumer thread.
                        throw new ArgumentOutOfRangeException();
                }

                Logger.Debug($"{H2.Name} Notifying {eventArgs.Type} {eventStart} on observer {eventArgs.Observer}");
                try
                {
                    eventHandler(this, eventArgs);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
                Logger.Debug($"{H2.Name} Notified {eventArgs.Type} {eventStart} on observer {eventArgs.Observer} after {stopwatch.ElapsedMilliseconds} ms");
                lock (_eventQueue)
                {
                    _eventQueue.Dequeue();
                    // The next item is peeked under the same lock as the dequeue. A producer that
                    // enqueues after this point sees a count of one and starts a new consumer, so
                    // this loop must stop once it finds the queue empty.
                    top = _eventQueue.Count > 0 ? _eventQueue.Peek() : null;
                }
                if (top == null)
                {
                    break;
                }
                Logger.Debug($"{H2.Name} Notifying queued {top.Item2.Type} event on observer {eventArgs.Observer}");
            }

            Logger.Debug($"{H2.Name} Notified last queued event");
        }

        /// <summary>
        /// Raises the <see cref="VCGPlotStart" /> event.
        /// </summary>
        /// <param name="e">
        ///   The <see cref="VCGCycleEventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void RaiseVCGPlotStart(VCGCycleEventArgs e)
        {
            EnqueueEvent(VCGPlotStart, e);
        }

        /// <summary>
        /// Raises the <see cref="VCGPlotComplete" /> event.
        /// </summary>
        /// <param name="e">
        ///   The <see cref="VCGCycleEventArgs" /> instance containing the event data.
        /// </param>
        protected virtual void RaiseVCGPlotComplete(VCGCycleEventArgs e)
        {
            EnqueueEvent(VCGPlotComplete, e);
        }

        /// <summary>
        /// Raises the <see cref="VCGCycleStart" /> event.
        /// </summary>
        /// <param name="e">The <see cref="VCGCycleEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseVCGCycleStart(VCGCycleEventArgs e)
        {
            EnqueueEvent(VCGCycleStart, e);
        }

        /// <summary>
        /// Raises the <see cref="VCGCycleComplete" /> event.
        /// </summary>
        /// <param name="e">The <see cref="VCGCycleEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseVCGCycleComplete(VCGCycleEventArgs e)
        {
            EnqueueEvent(VCGCycleComplete, e);
        }

        /// <summary>
        /// Raises the <see cref="VCGSubCycleStart" /> event.
        /// </summary>
        /// <param name="e">The <see cref="VCGCycleEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseVCGSubCycleStart(VCGCycleEventArgs e)
        {
            EnqueueEvent(VCGSubCycleStart, e);
        }

        /// <summary>
        /// Raises the <see cref="VCGSubCycleComplete" /> event.
        /// </summary>
        /// <param name="e">The <see cref="VCGCycleEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseVCGSubCycleComplete(VCGCycleEventArgs e)
        {
            EnqueueEvent(VCGSubCycleComplete, e);
        }

        /// <summary>
        /// Waits for the <see cref="IVCGDevice"/> to complete a plot cycle.
        /// </summary>
        /// <param name="timeout">The timeout in ms.</param>
        /// <returns><c>true</c> if the cycle completed normally; otherwise, <c>false</c>.</returns>
        public bool AwaitCycleComplete(int timeout)
        {
            lock (Gate)
            {
                // Any flush state also counts as in progress, so the call waits instead of
                // returning.
                if (!IsCycleStarted && !FlushPending && !Flushing && !H2.IsFlush)
                {
                    Logger.Warn(H2.Name + " Device was not already cycling when it was requested to await completion");
                    // Hmm, this fixes an intermittent issue, however, I am concerned that we may
                    // create a new condition where a cycle could end with only a plot started.
                    // I think I have resolved the issue of where cycle notifications may be sent before plot notifications
                    if (!IsPlotStarted)
                    {
                        Logger.Error($"{H2.Name} Plot wasn't started when await cycle complete was requested");
                        return true;
                    }
                    Logger.Debug($"{H2.Name} Assuming the await cycle completion is for the next cycle completion");
                    _cycleCompleteEvent.Reset();
                }
            }
            // The wait happens outside Gate so that packet processing, which signals through the
            // event queue, is not blocked.
            return _cycleCompleteEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Waits for the <see cref="IVCGDevice"/> to complete a Sub-Sample cycle.
        /// </summary>
        /// <param name="timeout">The timeout in ms.</param>
        /// <returns><c>true</c> if the Sub-Sample cycle completed normally; otherwise, <c>false</c>.</returns>
        public bool AwaitSubSampleComplete(int timeout)
        {
            lock (Gate)
            {
                // Returns true at once when neither a sub-sample nor any flush state is active.
                // The handle is not reset, so a wait can be satisfied by an earlier completion.
                if (!IsSubCycleStarted && !FlushPending && !Flushing && !H2.IsFlush)
                {
                    Logger.Warn(H2.Name + " Device was not already Sub-Sampling when it was requested to await completion");
                    return true;
                }
            }
            return _subSampleCompleteEvent.WaitOne(timeout);
        }


        /// <summary>
        /// Waits for the <see cref="IVCGDevice"/> to complete a plot.
        /// </summary>
        /// <param name="timeout">The timeout in ms.</param>
        /// <param name="isRight">if set to <c>true</c> then wait for right plot completing.</param>
        /// <returns><c>true</c> if the cycle completed normally; otherwise, <c>false</c>.</returns>
        public bool AwaitPlotCompletion(int timeout, bool isRight = false)
        {
            lock (Gate)
            {
                // The in-progress check looks at the left plot flag, and also at the right plot
                // flag when isRight is true.
                if (!IsPlotStarted && !(isRight && IsRightPlotStarted) && !FlushPending && !Flushing && !H2.IsFlush)
                {
                    Logger.Warn(H2.Name + " Plot was not already started when it was requested to await completion");
                    return true;
                }
            }
            return isRight ?
                _rightPlotCompleteEvent.WaitOne(timeout) :
                _plotCompleteEvent.WaitOne(timeout);
        }
    }
}
