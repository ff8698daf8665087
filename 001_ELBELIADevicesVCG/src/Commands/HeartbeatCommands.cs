/*
 * Sends the host's NMT heartbeat and watches the heartbeat frames returned by the device's nodes.
 * Each Send reports Operational, or PreOperational while the device is disabled or enabling, then
 * checks the gap since the last reply, warning past 800 ms and marking the node Unknown past 2500
 * ms. ProcessReply sends ADC-board frames to module presence reporting and DSP frames to
 * ParseVCGNmtResponse. That parser stamps LastHeartBeat, updates NodeState, raises device-disabled
 * on an unexpected state change and re-enables the device once Operational returns. AwaitNext
 * blocks callers until a reply with a given state arrives, using a ManualResetEvent that is shared
 * with the parser under Gate.
 */
using JS.Common;
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Commands
{
    public class HeartbeatCommands : H2VCGCommand<IVCGDevice>
    {
        /// <summary>
        /// Both limits are compared against TotalMilliseconds, so they are in ms: past 800 ms a gap
        /// is only logged, past 2500 ms the node is treated as lost.
        /// </summary>
        public const int MaxHeartbeatTimeout = 2500;
        public const int MinHeartBeatTimeout = 800;

        public HeartbeatCommands(IVCGDevice grainGageDevice) : base(H2VCGCommandKeys.MelbevoHeartBeat, grainGageDevice)
        {
            // Both diagnostics are registered under the same names as the LastHeartBeat and
            // NodeState properties below, which store their values through H2.
            H2.RegisterDetachedProperty(
                    nameof(LastHeartBeat),
                    new DevicePropertyMetadata(
                            Resources.HeartbeatCommands_HeartbeatCommands_Last_Heart_Beat,
                            Resources.HeartbeatCommands_HeartbeatCommands_The_time_the_last_heart_beat_message_arrived__validating_communications_),
                    new DevicePropertyValueMetadata(
                            new DateValueFormatter()))
                .AsDiagnostic(VCGPropertyGroups.SystemDiagnosticsGroup);
            H2.RegisterDetachedProperty(
                    nameof(NodeState),
                    new DevicePropertyMetadata(
                            Resources.HeartbeatCommands_HeartbeatCommands_Node_State,
                            Resources.HeartbeatCommands_HeartbeatCommands_The_current_node_state_as_received_from_the_heartbeat_NMT_message),
                    new DevicePropertyValueMetadata(
                            new EnumValueFormatter(typeof(NodeState))))
                .AsDiagnostic(VCGPropertyGroups.SystemDiagnosticsGroup);

            ReceiverNodeId = 0;
            NodeState = NodeState.Unknown;
            CyclicalSendInterval = 500;
            
            // Re-stamping LastHeartBeat on each enable or disable makes the next gap start at that
            // transition, so a long disabled period does not count as a missed heartbeat.
            H2.Disabled += OnDeviceDisabled;
            H2.Enabled += OnDeviceEnabled;
        }

        private void OnDeviceEnabled(object sender, EnabledEventArgs e)
        {
            LastHeartBeat = DateTime.Now;
        }

        private void OnDeviceDisabled(object sender, DisabledEventArgs e)
        {
            LastHeartBeat = DateTime.Now;
        }

        public override bool IsHandler => true;

        protected internal override CanData SendData
        {
            get
            {
                // The state byte is what the host advertises about itself, based on the device's
                // enable status, not what it has received.
                var nodeState = NodeState.Operational;
                if (!H2.IsEnabled || H2.IsEnabling)
                {
                    nodeState = NodeState.PreOperational;
                }
                return CanData.CreateNmtData(new[] { (byte)nodeState }, HostNodeId);
            }
        }

        protected override CanCommandType Type => CanCommandType.Command;


        public DateTime LastHeartBeat
        {
            get => H2.GetValue<DateTime>();
            private set => H2.SetValue(value);
        }

        public bool SuppressHeartbeatTimeout { get; set; }

        public NodeState NodeState
        {
            get => H2.GetValue<NodeState>();
            private set => H2.SetValue(value);
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (args.Data.PacketType != PacketType.NodeMonitoring)
            {
                return;
            }
            if (args.Data.Sender != GatewayNodeId &&
                args.Data.Sender != DspNodeId &&
                args.Data.Sender != Dsp2NodeId &&
                args.Data.Sender != Gateway2NodeId)
            {
                // *** ADC Board addresses are in the range 0x40-0x4f, 16 possible.
                if (args.Data.Sender < 0x40 ||
                    args.Data.Sender > 0x4F)
                {
                    return;
                }
                // A sender already known as an actuator module is ignored here; only a newly seen
                // board address is reported.
                if (H2.ActuatorModules.Count > 0 &&
                    H2.ActuatorModules.FirstOrDefault(m => m.Address == args.Data.Sender) != null)
                {
                    return;
                }
                if (!(H2 is H2GrainGage gage))
                {
                    return;
                }
                args.Handled = true;
                // Module index is the low nibble plus one, so sender 0x43 gives index 4, reported
                // as Present.
                gage.InvalidatedConnectedModules(new List<ActuatorModuleStatus>()
                                           {
                                               new ActuatorModuleStatus((byte)(args.Data.Sender.GetLowNibble() + 1), args.Data.Sender, ModuleStatus.Present, ModuleStatus.Unknown)
                                           });
                return;
            }
            // Among gateway and DSP senders, only the DSP address and DSP address + 2 are parsed;
            // all other frames are left unhandled.
            if (args.Data.Sender != H2.DspModule.Address && args.Data.Sender != H2.DspModule.Address + 0x02)
            {
                return;
            }
            ParseVCGNmtResponse(args.Data);
            args.Handled = true;
        }

        protected override DeviceCommandResult Send(bool isRetry, CanCommandType type, CanData data = null, int? timeout = default)
        {
            // While the device is neither enabled nor enabling, nothing is sent and a result
            // already completed with an exception is returned.
            if (!H2.IsEnabled && !H2.IsEnabling)
            {
                Logger.Debug($"{H2.Name} {H2.GrainGageType} is disabled. Heartbeat will not be sent");
                var result = new DeviceCommandResult();
                result.Complete(new Exception("Device is disabled, heartbeat will not be sent"), true);
                return result;
            }

            var heartbeatResult = base.Send(isRetry, type, data, timeout);

            // Once the device is disabled, the recovery flag is cleared, so no re-enable is
            // attempted from an earlier disable.
            if (!H2.IsEnabled)
            {
                _raisedDisabled = false;
            }

            if ((H2.IsEnabled || H2.IsEnabling) && (heartbeatResult.IsComplete || heartbeatResult.IsPending))
            {
                // The task is not awaited, so it runs inline up to its first await (the Task.Delay
                // after a disable) and the rest continues in the background.
                InvalidateHeartbeatReceive().ConfigureAwait(false);
            }
            else if (!H2.IsEnabled)
            {
                // Keeps the gap from growing while the device is disabled.
                LastHeartBeat = DateTime.Now;
            }

            return heartbeatResult;
        }

        private async Task InvalidateHeartbeatReceive()
        {
            if (!H2.IsEnabled || H2.IsDeveloperModeActive)
            {
                return;
            }
            // Elapsed is the time since the last parsed reply or enable/disable transition,
            // checked each time a heartbeat is sent.
            var elapsed = DateTime.Now - LastHeartBeat;

            // Don't check for heartbeat amid software update.  DSP doesn't necessarily send them
            // while we're in that activity. We have to do everything we can to avoid a failed update.
            if (SuppressHeartbeatTimeout)
            {
                if (elapsed.TotalMilliseconds > MinHeartBeatTimeout)
                {
                    Logger.Debug("Heart beat not detected, but timeout is currently being suppressed");
                }
                return;
            }

            // When in DSP bootloader, MCB boards don't send heartbeats either,
            // so stifle notifications when they're in boot limbo.
            if (H2.DspModule.IsInBootLoader)
            {
                if (elapsed.TotalMilliseconds > MinHeartBeatTimeout)
                {
                    Logger.Debug("DSP is in bootloader mode so heart beat timeout is probably due to firmware update");
                }
                return;
            }

            if (elapsed.TotalMilliseconds > MaxHeartbeatTimeout)
            {
                // Despite its name, wasUnknown is true when the state was still known, so the
                // warning fires only on the first check past 2500 ms.
                var wasUnknown = NodeState != NodeState.Unknown;
                if (wasUnknown)
                {
                    H2.NotifyWarningOccurred(new WarningEventArgs(Devices.Properties.Resource.HeartbeatMessageNotDetected) { Severity = Severity.Level2 });
                    Logger.Error($"Heartbeat timeout after {elapsed.TotalMilliseconds} ms");
                }

                NodeState = NodeState.Unknown;

                // Runs only when the gap exceeds 10 s and the state was already Unknown before
                // this check, that is, on checks after the one that set it. The format is chosen
                // by whether the device is cycling.
                if (elapsed.TotalMilliseconds > 10000D && !wasUnknown && H2 is Device device)
                {
                    var format = H2.IsCycling
                                     ? Devices.Properties.Resource.HM800_UnexpectedModuleErrorDuringCollectionFormat
                                     : Devices.Properties.Resource.HM800_UnexpectedModuleErrorFormat;
                    var message = string.Format(format, H2.Name + " (DSP)");

                    var args = new DisabledEventArgs(H2, message, true, false);
                    device.RaiseDeviceDisabled(args);
                    await Task.Delay(100);
                }

                // Too noisy otherwise: logged for the first 3 seconds, then only in seconds 10, 20, 30 and so on.
                if (elapsed.TotalSeconds < 3D || (int)elapsed.TotalSeconds % 10 == 0)
                {
                    Logger.WarnFormatted("Heart beat has not been detected for {0} ms", elapsed.TotalMilliseconds);
                }
            }
            else if (elapsed.TotalMilliseconds > MinHeartBeatTimeout)
            {
                Logger.WarnFormatted("Heartbeat has not been detected for {0} ms", elapsed.TotalMilliseconds);
            }
        }


        private bool _raisedDisabled;

        protected void ParseVCGNmtResponse(CanData rawData)
        {
            var data = rawData.Data;
            // Elapsed is measured before LastHeartBeat is overwritten, so it is the real gap
            // between this reply and the previous one.
            var elapsed = DateTime.Now - LastHeartBeat;
            LastHeartBeat = DateTime.Now;

            // Heartbeat error detection...
            if (elapsed.TotalMilliseconds > MinHeartBeatTimeout)
            {
                InvalidateHeartbeatReceive().ConfigureAwait(false);
                // Gaps of an hour or more are not logged as re-detections.
                if (elapsed.TotalHours < 1D)
                {
                 Logger.InfoFormatted("Re-detected heart-beat after {0} ms", elapsed.TotalMilliseconds);
                }
            }

            // Heartbeat state checking
            var previousState = NodeState;
            if (data != null && data.Length > 0)
            {
                // Set new node state
                var nodeState = (NodeState) data[0];
                if (nodeState != previousState)
                {
                    Logger.Info($"Node {rawData.Sender:X2} state changed to {nodeState}");
                }
                switch (nodeState)
                {
                    case NodeState.BootUp:
                        if (NodeState != NodeState.BootUp)
                        {
                            Logger.Info("Gateway heartbeat indicates boot up state");
                            _raisedDisabled = false;
                        }
                        NodeState = NodeState.BootUp;
                        break;
                    case NodeState.Stopped:
                        NodeState = NodeState.Stopped;
                        break;
                    case NodeState.Operational:
                        if (NodeState != NodeState.Operational)
                        {
                            Logger.InfoFormatted("VCG heartbeat indicates operational state. Previously: {0}", NodeState);
                        }
                        NodeState = NodeState.Operational;
                        break;
                    case NodeState.PreOperational:
                        NodeState = NodeState.PreOperational;
                        break;
                    default:
                        Logger.WarnFormatted("Unknown module node state received: {0}", data[0]);
                        NodeState = NodeState.Unknown;
                        break;
                }



                // Only a change to a non-Operational state while enabled, past initialization and
                // without suppression counts as an unexpected reset.
                if (nodeState != NodeState.Operational && !SuppressHeartbeatTimeout && H2.IsEnabled && !H2.VcgCommands.H2StateInfo.IsInitializing &&
                    previousState != nodeState && !H2.SkipInitialization)
                {
                    Logger.Warn($"Heartbeat state changed from {previousState} to {nodeState}");
                    var msg = string.Format(Devices.Properties.Resource.HM800_UnexpectedModuleResetFormat, H2.Name);
                    if (H2 is Device d)
                    {
                        // The disabled event is raised on a thread-pool thread, not the one
                        // delivering this frame; _raisedDisabled is set only here, inside the
                        // Device branch.
                        Task.Run(() =>
                        {
                            _raisedDisabled = true;
                            var arg = new DisabledEventArgs(H2, msg, true, true);
                            d.RaiseDeviceDisabled(arg);
                        });
                    }
                    else
                    {
                        H2.NotifyWarningOccurred(new WarningEventArgs(msg));
                    }
                }

                // If we disabled the unit, enable it when boot-up is detected
                if (_raisedDisabled && nodeState == NodeState.Operational)
                {
                    _raisedDisabled = false;
                    var d = (Device) H2;
                    d.RaiseDeviceDisabled(new DisabledEventArgs(H2, Devices.Properties.Resource.MP_AttemptingToRestoreConnection, false, true) {Recovering = true});
                    d.RaiseDeviceEnabled(new EnabledEventArgs(H2, true));
                }
            }
            else
            {
                Logger.Warn("Module node state was not specified in the heart beat response");
                NodeState = NodeState.Unknown;
            }

            // Waiters are released after NodeState has been updated, so AwaitNext reads the state
            // from this frame.
            lock (Gate)
            {
                _waitEvent?.Set(); // Released waiting on next heartbeat message.
            }
        }


        private ManualResetEvent _waitEvent;

        /// <summary>
        /// Returns true only when a reply with expectedState arrives within timeout ms; replies
        /// with any other state keep waiting on the remaining time.
        /// </summary>
        public bool AwaitNext(NodeState expectedState, int timeout = MaxHeartbeatTimeout)
        {
            return AwaitNext(expectedState, timeout, 0);
        }

        private bool AwaitNext(NodeState expectedState, int timeout, int elapsed)
        {
            var abandonTimer = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                ManualResetEvent waitInterval;
                lock (Gate)
                {
                    // Concurrent callers share one event; it is created only if no other caller
                    // already holds one.
                    _waitEvent = _waitEvent ?? new ManualResetEvent(false);
                    waitInterval = _waitEvent;
                }
                try
                {
                    // Waits for the remaining time but at least 1 ms; for example, with timeout
                    // 2500 and 2600 ms already used, it still waits 1 ms.
                    if (!waitInterval.WaitOne(Math.Max(timeout - elapsed, 1)))
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the wait, such as the shared event having been disposed by
                    // another caller, is logged and reported as false.
                    Logger.Warn(ex.Message, ex);
                    return false;
                }
                if (NodeState == expectedState)
                {
                    return true;
                }

                // Example: with timeout 2500, a reply with the wrong state after 600 ms leads to a
                // retry with elapsed 600, which waits up to 1900 ms more.
                var elapsedTotal = (int)abandonTimer.ElapsedMilliseconds + elapsed;
                if (elapsedTotal >= timeout)
                {
                    return false;
                }
                Logger.Debug($"Still awaiting expected state {expectedState} after {elapsedTotal}/{timeout} ms");

                // Try again...
                CleanupWaitevent();
                return AwaitNext(expectedState, timeout, (int) abandonTimer.ElapsedMilliseconds + elapsed);
            }
            finally
            {
                // Each nested call also cleans up on exit, so no signaled event is left behind for
                // the next caller.
                CleanupWaitevent();
            }
        }

        private void CleanupWaitevent()
        {
            lock (Gate)
            {
                if (_waitEvent != null)
                {
                    _waitEvent.Dispose();
                    _waitEvent = null;
                }
            }
        }
    }
}
