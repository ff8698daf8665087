/*
 * Tracks one actuator module's CAN heartbeat. NMT replies from the module's address update a
 * node-state property and a last-heartbeat timestamp, and a repeating timer re-checks how long the
 * module has been silent. Each heartbeat received restarts that timer, so the timer only fires
 * during gaps in the heartbeat. Both paths run UpdateModuleState under the same lock. A growing
 * silence escalates from a log warning, to a user warning with the state set to Unknown, to
 * disabling the device. The module is re-enabled once it reports Operational again.
 */
using static ELBELIA.Devices.VCG.VCG;
namespace ELBELIA.Devices.VCG.Commands
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Threading;
  using ELBELIA.Devices.DeviceProperties;
  using ELBELIA.Devices.Properties;
  using ELBELIA.Devices.VCG.Properties;
  using Threading;
  using Timer = System.Timers.Timer;

  public class ActuatorModuleHeartbeatCommand : HeartbeatKernelCommand
  {
    /// <summary>
    /// Silence thresholds in milliseconds. Below 800 nothing is reported, from 800 up to 2500 only
    /// a log warning is written, and from 2500 on the timeout handling in UpdateModuleState
    /// applies.
    /// </summary>
    public const int MaxHeartbeatTimeout = 2500;
    public const int MinHeartbeatTimeout = 800;
    private readonly IVCGFirmwareDevice _firmwareDevice;
    private readonly Timer _heartbeatTimeoutTimer;
    /// <summary>
    /// Serializes the timer thread and reply processing, so that state writes and the comparison
    /// with the previous state don't interleave.
    /// </summary>
    private readonly Object _lock = new Object();
    /// <summary>
    /// Node state seen before the latest parse. UpdateModuleState compares against it to log a
    /// change once, then catches it up.
    /// </summary>
    private NodeState _previousNodeState;

    /// <summary>
    /// Creates a new instance of <see cref="ActuatorModuleHeartbeatCommand"/>
    /// </summary>
    public ActuatorModuleHeartbeatCommand(IVCGHardwareModule module, IVCGFirmwareDevice firmwareDevice) : base(module)
    {
      if (module == null) throw new ArgumentNullException(nameof(module));
      _firmwareDevice = firmwareDevice ?? throw new ArgumentNullException(nameof(firmwareDevice));

      #region Device Properties

      NodeStateProperty = new DeviceProperty<NodeState>(
        nameof(NodeState),
        Resources.HeartbeatCommands_HeartbeatCommands_Node_State,
        Resources.HeartbeatCommands_HeartbeatCommands_The_current_node_state_as_received_from_the_heartbeat_NMT_message,
        false,
        null,
        null,
        new EnumValueFormatter(typeof(NodeState)),
        null,
        NodeState.Unknown);
      LastHeartbeatProperty = new DeviceProperty<DateTime>(
        nameof(LastHeartBeat),
        Resources.HeartbeatCommands_HeartbeatCommands_Last_Heart_Beat,
        Resources.HeartbeatCommands_HeartbeatCommands_The_time_the_last_heart_beat_message_arrived__validating_communications_,
        false,
        null,
        null,
        new DateValueFormatter(),
        null,
        DateTime.MinValue);

      var grouping = new DevicePropertyGrouping("System", module.DisplayName);
      // Negative sort orders put node state first and last heartbeat second within the diagnostic
      // group.
      NodeStateProperty.SortOrder = -2;
      LastHeartbeatProperty.SortOrder = -1;
      Module.RegisterProperty(NodeStateProperty).AsDiagnostic(grouping);
      Module.RegisterProperty(LastHeartbeatProperty).AsDiagnostic(grouping);

      #endregion

      // The interval equals the minimum timeout, so once heartbeats stop the silence is
      // re-evaluated about every 800 ms. The timer is first started by the first heartbeat
      // processed.
      _heartbeatTimeoutTimer = new Timer { AutoReset = true, Interval = MinHeartbeatTimeout };
      _heartbeatTimeoutTimer.Elapsed += (_, _) => { lock (_lock) { UpdateModuleState(); } };
    }
    #region Properties
    public override DateTime LastHeartBeat => LastHeartbeatProperty.Value;

    public DeviceProperty<DateTime> LastHeartbeatProperty { get; set; }

    public override NodeState NodeState => NodeStateProperty.Value;

    public DeviceProperty<NodeState> NodeStateProperty { get; set; }

    public bool SuppressHeartbeatTimeout { get; set; }

    #endregion Properties


    /// <summary>
    /// Wait for the NodeState to change to the desired state
    /// </summary>
    /// <param name="expectedState">The desired state</param>
    public bool AwaitNext(NodeState expectedState, TimeSpan timeout) => SpinWait.SpinUntil(() => NodeState == expectedState, timeout);

    public override void ProcessReply(CanDataReceivedEventArgs args)
    {
      if (args.Data.PacketType != PacketType.NetworkManagementResponse) return;

      if (args.Data.Sender != Address) return;

      lock (_lock)
      {
        // The first heartbeat counts as a zero gap, because the timestamp still equals the
        // property's default. Otherwise the gap is measured before the timestamp is overwritten on
        // the next line.
        var timeSinceLastHeartbeat = LastHeartBeat == LastHeartbeatProperty.DefaultValue ? TimeSpan.Zero : DateTime.Now - LastHeartBeat;
        LastHeartbeatProperty.SetValue(DateTime.Now);
        if (timeSinceLastHeartbeat.TotalMilliseconds > MinHeartbeatTimeout)
        {
          Logger.Info($"Re-detected {Module.ModuleName} heartbeat after {timeSinceLastHeartbeat.TotalMilliseconds} ms");
        }

        // Order matters here. The timestamp is set first, so UpdateModuleState sees a near-zero
        // gap and returns after the state handling. The timer is then restarted, so the next check
        // comes a full interval after this heartbeat.
        ParseVcgNmtResponse(args.Data.Data);

        UpdateModuleState();
        RestartReoccurringTimeoutChecks();
        args.Handled = true;
      }
    }

    public override void Reset()
    {
      base.Reset();
      _heartbeatTimeoutTimer.Stop();
    }

    private void ParseVcgNmtResponse(IReadOnlyList<byte> data)
    {
      // Captured before the new value is written, so that UpdateModuleState can log the
      // transition.
      _previousNodeState = NodeState;
      if (data == null || data.Count <= 0)
      {
        Logger.Warn(Module.ModuleName + " node state was not specified in heartbeat message.");
        NodeStateProperty.SetValue(NodeState.Unknown);
      }
      else if (Enum.IsDefined(typeof(NodeState), (int)( data[0] )))
      {
        NodeStateProperty.SetValue((NodeState)( data[0] ));
      }
      else
      {
        Logger.Error($"{Module.ModuleName} Invalid node state received in heartbeat message: {data[0]}");
        NodeStateProperty.SetValue(NodeState.Unknown);
      }

      // Seeing either boot-phase state records that the module's boot was observed.
      if (NodeState == NodeState.Initialized || NodeState == NodeState.PreOperational)
      {
        BootWasMonitored = true;
      }
    }

    private void RestartReoccurringTimeoutChecks()
    {
      _heartbeatTimeoutTimer.Stop();
      _heartbeatTimeoutTimer.Start();
    }

    private void UpdateModuleState()
    {
      // Computed once on entry, and every threshold below compares against this single value.
      var timeSinceLastHeartbeat = DateTime.Now - LastHeartBeat;

      if (NodeState != _previousNodeState)
      {
        Logger.Info($"{Module.ModuleName} node state changed from {_previousNodeState} to {NodeState}");
        _previousNodeState = NodeState;
      }

      // A disabled module is re-enabled only when it reports Operational while the firmware device
      // is enabling or enabled.
      if (Module.Disabled && NodeState == NodeState.Operational)
      {
        if (_firmwareDevice.IsEnabling || _firmwareDevice.IsEnabled)
        {
          Module.Disabled = false;
        }
      }


      // While the firmware device is not enabled, no timeout handling happens at all.
      if (!_firmwareDevice.IsEnabled)
      {
        return;
      }

      if (timeSinceLastHeartbeat.TotalMilliseconds < MinHeartbeatTimeout)
      {
        return;
      }

      if (SuppressHeartbeatTimeout)
      {
        Logger.Debug(Module.ModuleName + " heartbeat not detected, but timeout is currently being suppressed.");
        return;
      }

      if (Module.IsInBootLoader)
      {
        Logger.Debug(Module.ModuleName + " is in bootloader mode, so heartbeat timeout is probably due to firmware update.");
        return;
      }

      // Example: the last heartbeat arrives at 0 ms. Ticks near 800, 1600 and 2400 log warnings
      // here, the tick near 3200 raises the user warning, and the first tick at or past 10000
      // disables the device.
      if (timeSinceLastHeartbeat.TotalMilliseconds < MaxHeartbeatTimeout)
      {
        Logger.Warn($"{Module.ModuleName} heartbeat has not been detected for {timeSinceLastHeartbeat.TotalMilliseconds} ms.");
        return;
      }


      // The Unknown check makes the user warning fire once per outage, because afterwards the
      // state stays Unknown until a heartbeat with a valid state arrives. In developer mode the
      // state is left unchanged and only the error is logged, on every tick.
      if (NodeState != NodeState.Unknown)
      {
        Logger.Error($"{Module.ModuleName} heartbeat timedout after {timeSinceLastHeartbeat.TotalMilliseconds} ms." + ( _firmwareDevice.IsDeveloperModeActive ? " Developer Mode is active, so no warning will be given." : "" ));
        if (!_firmwareDevice.IsDeveloperModeActive)
        {
          _firmwareDevice.NotifyWarningOccurred(new WarningEventArgs(Resource.HeartbeatMessageNotDetected, Module.DisplayName) { Severity = Severity.Warning });
          NodeStateProperty.SetValue(NodeState.Unknown);
        }
      }

      // Ok, lets just try to ride it out.
      if (Module.Disabled || _firmwareDevice.IsDeveloperModeActive)
      {
        // Logs only when the whole-second count of the gap is a multiple of 10, which thins out
        // repeated warnings. With 800 ms ticks, a given multiple may be hit once, twice or not at
        // all.
        if ((int)timeSinceLastHeartbeat.TotalSeconds % 10 == 0)
        {
          Logger.Warn($"{Module.ModuleName} heartbeat has not been detected for {timeSinceLastHeartbeat.TotalMilliseconds} ms.");
        }
        return;
      }

      // Don't disable unless it's been 10 sec
      if (timeSinceLastHeartbeat.TotalMilliseconds < 10000)
      {
        return;
      }

      // Okay, disable the device.
      Module.Disabled = true;
      // Disabled was set just above, so later ticks take the ride-out branch and this disable
      // event is raised once per outage.
      Logger.Error($"Disabling {_firmwareDevice.Name}, because {Module.ModuleName} heartbeat has not been detected for {timeSinceLastHeartbeat.TotalMilliseconds} ms.");
      var disabledMessage = string.Format(Resource.HM800_UnexpectedModuleErrorFormat, Module.DisplayName);
      var args = new DisabledEventArgs(_firmwareDevice, disabledMessage, true, false);
      _firmwareDevice.RaiseDeviceDisabled(args);

    }
  }
}
