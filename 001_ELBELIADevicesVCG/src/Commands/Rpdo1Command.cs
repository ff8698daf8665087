/*
 * Builds a six-byte RPDO1 CAN frame of request, lock and disable bits for a VCG device, and keeps
 * each requested command pending until the device's reported state confirms it. Send(Commands)
 * sets the matching bits and a timeout under Gate, adds the command to the pending list, then
 * sends the current frame. On each PDO1 reply, ProcessReply tests pending commands against
 * H2StateInfo; on a match, CompletePending clears their bits and the updated frame is resent. Tare
 * commands complete in two phases and then read tare values from the weight sensor. After each
 * send that isn't rejected, a background check compares the harvest request bit with the device's
 * CollectionEnabled and warns once if they stay apart.
 */
using JS.Common;
using ELBELIA.Devices.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.VCG.Properties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JetBrains.Annotations;

namespace ELBELIA.Devices.VCG.Commands
{
    public class Rpdo1Command : H2VCGCommand<IVCGDevice>
    {
        /// <summary>
        /// Each value is one request. Send(Commands) maps it to frame bits and a timeout,
        /// ProcessReply maps it to the device state that confirms it, and CompletePending maps it
        /// to the bits it clears.
        /// </summary>
        public enum Commands
        {
            Initialize,
            EnterHarvest,
            ExitHarvest,
            CycleRequest,
            LsRetry,
            LsIgnore,
            TcRetry,
            TcIgnore,
            TareWeight,
            TareMoisture,
            TareTestWeight,
            TareLevelDetect,
            TareAll,
            CheckTareAll,
            CheckTareWeight,
            CheckTareMoisture,
            CheckTareTestweight,
            CheckTareLevelDetect,
            CheckTareWeightMoisture,
            CheckTareWeightMoistureLevel,
            Mode,
            EnterGlean,
            ExitGlean,
            SoftwareTrip
        }

        /// <summary>
        /// Commands sent but not yet confirmed. Add and Remove lock the list object itself, which
        /// is the same object that Pending returns. Duplicates are allowed.
        /// </summary>
        private readonly List<Commands> _pending = new List<Commands>();
        /// <summary>
        /// One shared flag for every tare kind. It is set when a reply shows a tare in progress, so
        /// that the next reply without a tare in progress can be taken as the end of that tare.
        /// </summary>
        private bool _awaitingTareCompletion;
        /// <summary>
        /// The halted actuator seen on the previous PDO1 reply. LsRetry and LsIgnore also count as
        /// done when a different actuator is halted than this one.
        /// </summary>
        private IGateActuator _lastHaltedActuator;
        /// <summary>
        /// Limits the harvest-mismatch warning to one notification. It is cleared once the request
        /// bit and CollectionEnabled agree again.
        /// </summary>
        private bool _notifiedSyncError;

        public Rpdo1Command([NotNull] IVCGDevice grainGageDevice)
            : base(H2VCGCommandKeys.Rpdo1, grainGageDevice)
        {
            CyclicalSendInterval = 500;
            // Starts with every request and lock bit false and DiagnosticsDisable true, so the
            // first frame carries these defaults.
            ResetStateValues();
            // Registration waits for CommandInitializationComplete because it goes through
            // VcgCommands.H2StateInfo. If H2 is not a VCGDevice, no registration happens.
            var h2 = H2 as VCGDevice;
            if (h2 != null)
                h2.CommandInitializationComplete += (sender, args) => { h2.VcgCommands.H2StateInfo.RegisterHaltDependencies(this); };
        }

        public override bool IsHandler
        {
            get
            {
                return false;
            }
        }

        #region Public Properties

        /// <summary>
        /// Rebuilt on every read, so each send carries the flag values current at that moment.
        /// </summary>
        protected internal override CanData SendData
        {
            get
            {
                return GetCanData();
            }
        }

        public bool InitializeRequested { get; private set; }

        public bool HarvestModeEnableRequested { get; private set; }

        public bool CycleRequested { get; private set; }

        public bool LimitSwitchRetryRequested { get; private set; }

        public bool LimitSwitchIgnoreRequested { get; private set; }

        public bool TareCheckRetryRequested { get; private set; }

        public bool TareCheckIgnoreRequested { get; private set; }

        public bool TareWeight { get; private set; }

        public bool TareMoisture { get; private set; }

        public bool TareTestWeight { get; private set; }

        public bool TareLevelDetect { get; private set; }

        public bool CheckTare { get; private set; }

        /// <summary>
        /// The four lock flags can be set directly or through Lock/Unlock. They only reach the
        /// device with the next frame that is sent.
        /// </summary>
        public bool LockCycleStart { get; set; }

        public bool LockPlotStart { get; set; }

        public bool LockEvacuation { get; set; }

        public bool LockCycleEvac { get; set; }

        /// <summary>
        /// Sent as its raw numeric value in byte 3. Set by Send(mode), EnterGlean, ExitGlean and
        /// CompletePending(ExitGlean). ResetStateValues leaves it unchanged.
        /// </summary>
        public GatewayCollectionMode RequestedCollectionMode { get; private set; }

        public bool WeightDisable { get; set; }

        public bool MoistureDisable { get; set; }

        public bool TestWeightDisable { get; set; }

        public bool TareCheckDisable { get; set; }

        public bool DiagnosticsDisable { get; set; }

        public bool CycleRight { get; set; }

        public bool SoftwareTrip { get; set; }

        /// <summary>
        /// Records whether the last tare-related Send was a plain tare or a tare check.
        /// ResetStateValues does not clear it.
        /// </summary>
        protected internal TareCommandType LastTareCommandType { get; private set; }

        #endregion

        /// <summary>
        /// Packs the properties bit by bit. Byte 0 holds seven request bits plus CycleRight in bit
        /// 7. Byte 1 bits 0–3 hold the tare selections and bit 7 holds CheckTare. Byte 2 bits 0–3
        /// hold the locks. Byte 3 is the mode. Byte 4 bits 0–4 hold the disables. Byte 5 bit 1
        /// holds SoftwareTrip. Unused bits stay 0.
        /// </summary>
        private CanData GetCanData()
        {
            byte byte0 = 0;
            byte0 = byte0.SetBit(0, InitializeRequested);
            byte0 = byte0.SetBit(1, HarvestModeEnableRequested);
            byte0 = byte0.SetBit(2, CycleRequested);
            byte0 = byte0.SetBit(3, LimitSwitchRetryRequested);
            byte0 = byte0.SetBit(4, LimitSwitchIgnoreRequested);
            byte0 = byte0.SetBit(5, TareCheckRetryRequested);
            byte0 = byte0.SetBit(6, TareCheckIgnoreRequested);
            byte0 = byte0.SetBit(7, CycleRight);

            byte byte1 = 0;
            byte1 = byte1.SetBit(0, TareWeight);
            byte1 = byte1.SetBit(1, TareMoisture);
            byte1 = byte1.SetBit(2, TareTestWeight);
            byte1 = byte1.SetBit(3, TareLevelDetect);
            // For example, CheckTareWeight sets TareWeight and CheckTare, so byte 1 becomes 0x81.
            byte1 = byte1.SetBit(7, CheckTare);

            byte byte2 = 0;
            byte2 = byte2.SetBit(0, LockEvacuation);
            byte2 = byte2.SetBit(1, LockCycleStart);
            byte2 = byte2.SetBit(2, LockPlotStart);
            byte2 = byte2.SetBit(3, LockCycleEvac);

            byte byte3 = (byte)RequestedCollectionMode;

            byte byte4 = 0;
            byte4 = byte4.SetBit(0, WeightDisable);
            byte4 = byte4.SetBit(1, MoistureDisable);
            byte4 = byte4.SetBit(2, TestWeightDisable);
            byte4 = byte4.SetBit(3, TareCheckDisable);
            byte4 = byte4.SetBit(4, DiagnosticsDisable);

            byte byte5 = 0;
            byte5 = byte5.SetBit(1, SoftwareTrip);

            return CanData.CreateRpdo1Data(
                new[]
                {
                    byte0, byte1,
                    byte2, byte3,
                    byte4, byte5
                },
                ReceiverNodeId);
        }

        /// <summary>
        /// Returns the live list rather than a copy. The loops in this class iterate a ToArray
        /// snapshot because CompletePending removes entries while they run.
        /// </summary>
        public IReadOnlyList<Commands> Pending
        {
            get
            {
                return _pending;
            }
        }

        /// <summary>
        /// PendingCommandName keeps only the most recently added name. Send(Commands) uses it in
        /// its already-pending warning.
        /// </summary>
        public void AddPending(Commands pending)
        {
            lock (Pending)
            {
                _pending.Add(pending);
            }
            PendingCommandName = pending.ToString();
        }

        #region Overrides of VCGCommand

        protected override CanCommandType Type
        {
            get
            {
                return CanCommandType.Rpdo1;
            }
        }

        /// <summary>
        /// Ignores non-PDO1 packets. The loop stops at the first pending command whose condition
        /// holds, so at most one command completes per reply. Any others wait for later replies.
        /// </summary>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (args.Data.PacketType != PacketType.PDO1)
                return;

            // With nothing pending, the reply only updates the halted-actuator baseline used by a
            // later LsRetry/LsIgnore.
            if (Pending.Count == 0)
            {
                _lastHaltedActuator = H2.VcgCommands.H2StateInfo.HaltedActuator;
                return;
            }

            var ourStatus = H2.VcgCommands.H2StateInfo;
            var complete = false;

            lock (Pending)
            {
                foreach (var command in Pending.ToArray())
                {
                    switch (command)
                    {
                        case Commands.Initialize:
                            // Completes as soon as the device reports it is initializing, which
                            // acknowledges the request. It does not wait for initialization to
                            // finish.
                            if (ourStatus.IsInitializing)
                            {
                                InitializeRequested = false;
                                complete = true;
                            }
                            break;
                        case Commands.EnterHarvest:
                            // HarvestModeEnableRequested is not cleared here or in
                            // CompletePending, so harvest mode keeps being requested in later
                            // frames.
                            if (ourStatus.HarvestModeActive)
                                complete = true;
                            break;
                        case Commands.ExitHarvest:
                            if (!ourStatus.HarvestModeActive)
                                complete = true;
                            break;
                        case Commands.CycleRequest:
                            // Completes when the device reports a flush pending. The request bit
                            // is cleared so later frames stop asking for a cycle.
                            if (ourStatus.FlushPending)
                            {
                                CycleRequested = false;
                                complete = true;
                            }
                            break;
                        case Commands.LsRetry:
                        case Commands.LsIgnore:

                            // Done either when no limit-switch halt remains or when the halted
                            // actuator differs from the previous reply's, meaning the original
                            // halt was cleared even if another one followed.
                            if (!ourStatus.LimitSwitchHalted || !ReferenceEquals(ourStatus.HaltedActuator, _lastHaltedActuator))
                                complete = true;
                            break;
                        case Commands.TcRetry:
                        case Commands.TcIgnore:

                            if (!ourStatus.TareCheckHalted)
                                complete = true;
                            break;
                        case Commands.TareWeight:
                        case Commands.TareMoisture:
                        case Commands.TareTestWeight:
                        case Commands.TareLevelDetect:
                        case Commands.TareAll:
                        case Commands.CheckTareAll:
                        case Commands.CheckTareWeight:
                        case Commands.CheckTareMoisture:
                        case Commands.CheckTareTestweight:
                        case Commands.CheckTareLevelDetect:
                        case Commands.CheckTareWeightMoisture:
                        case Commands.CheckTareWeightMoistureLevel:
                            // Phase one: when the device reports a tare in progress, every tare
                            // bit is dropped so the device is not asked to tare again, and the
                            // command stays pending. Phase two: on the first later reply without a
                            // tare in progress, check kinds complete at once, while plain tare
                            // kinds first read tare values on a background task. If no tare has
                            // started yet, the command keeps waiting.
                            if (ourStatus.IsTareInProgress)
                            {
                                lock (Gate)
                                {
                                    TareLevelDetect = false;
                                    TareMoisture = false;
                                    TareTestWeight = false;
                                    TareWeight = false;
                                    CheckTare = false;
                                }
                                _awaitingTareCompletion = true;
                                Logger.Debug(string.Format("Awaiting {0} completion", command));
                            }
                            else if (_awaitingTareCompletion)
                            {
                                Logger.Debug(string.Format("Completing {0} command", command));

                                _awaitingTareCompletion = false;

                                switch (command)
                                {
                                    case Commands.TareWeight:
                                    case Commands.TareMoisture:
                                    case Commands.TareTestWeight:
                                    case Commands.TareLevelDetect:
                                    case Commands.TareAll:
                                        // complete stays false here. CompleteTareAsync removes the
                                        // command later, after the sensor reads succeed, or fails
                                        // it if they throw.
                                        CompleteTareAsync(command);
                                        break;
                                    default:
                                        complete = true;
                                        break;
                                }
                            }
                            break;

                        case Commands.Mode:
                            // Completes once the reported mode equals the mode that was sent in
                            // byte 3.
                            if (RequestedCollectionMode == ourStatus.CollectionMode)
                                complete = true;
                            break;
                        case Commands.EnterGlean:
                            if (ourStatus.CollectionMode == GatewayCollectionMode.Glean)
                                complete = true;
                            break;
                        case Commands.ExitGlean:
                            if (ourStatus.CollectionMode != GatewayCollectionMode.Glean)
                                complete = true;
                            break;
                        case Commands.SoftwareTrip:
                            // A trip counts as taken once the device reports the cycle started or
                            // flushing.
                            if (ourStatus.IsCycleStarted || ourStatus.Flushing)
                                complete = true;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    if (complete)
                    {
                        args.Handled = true;
                        CompleteCommand(command);
                        // Stops the loop so that only this command completes on this reply.
                        break;
                    }
                };
            }

            // Resends right away so the bits just cleared reach the device without waiting for
            // another send.
            if (args.Handled || complete)
                SendUpdate();

            // Stored after matching, so the next reply's LsRetry/LsIgnore check compares against
            // this reply's halted actuator.
            _lastHaltedActuator = ourStatus.HaltedActuator;
        }

        /// <summary>
        /// Clears the command's bits and removes it from the list, then completes the base command
        /// without an error. Because the method is async void, the caller does not wait for the
        /// base completion.
        /// </summary>
        private async void CompleteCommand(Commands pending)
        {
            CompletePending(pending);
            await base.CompleteCommand(null);
        }

        /// <summary>
        /// On failure, every pending command is cleared with its bits and the tare phase is reset.
        /// The cleared frame is pushed out unless a send went out within the last 50 ms.
        /// </summary>
        protected override Task CompleteCommand([CanBeNull] Exception ex, bool completedSynchronously = false)
        {
            if (ex != null)
            {
                lock (Pending)
                {
                    foreach (var command in Pending.ToArray())
                        CompletePending(command);
                }
                _awaitingTareCompletion = false;
                if (LastSendElapsed.TotalMilliseconds > 50)
                    SendUpdate();
            }

            return base.CompleteCommand(ex, completedSynchronously);
        }

        /// <summary>
        /// Clears the request bits owned by the command and then removes it from the list.
        /// EnterHarvest, ExitHarvest, Mode and EnterGlean clear nothing, because their bits or mode
        /// describe a standing state that must keep being sent.
        /// </summary>
        private void CompletePending(Commands pending)
        {
            switch (pending)
            {
                case Commands.Initialize:
                    InitializeRequested = false;
                    break;
                case Commands.CycleRequest:
                    CycleRequested = false;
                    break;
                case Commands.LsRetry:
                    LimitSwitchRetryRequested = false;
                    break;
                case Commands.LsIgnore:
                    LimitSwitchIgnoreRequested = false;
                    break;
                case Commands.TcRetry:
                    TareCheckRetryRequested = false;
                    break;
                case Commands.TcIgnore:
                    TareCheckIgnoreRequested = false;
                    break;
                case Commands.TareWeight:
                    TareWeight = false;
                    _awaitingTareCompletion = false;
                    break;
                case Commands.TareMoisture:
                    TareMoisture = false;
                    _awaitingTareCompletion = false;
                    break;
                case Commands.TareTestWeight:
                    TareTestWeight = false;
                    _awaitingTareCompletion = false;
                    break;
                case Commands.TareLevelDetect:
                    TareLevelDetect = false;
                    _awaitingTareCompletion = false;
                    break;
                // TareAll leaves CheckTare as it is. The check kinds below clear CheckTare
                // together with all four tare selections.
                case Commands.TareAll:
                    lock (Gate)
                    {
                        TareTestWeight = TareWeight = TareLevelDetect = TareMoisture = false;
                        _awaitingTareCompletion = false;
                    }
                    break;
                case Commands.CheckTareAll:
                case Commands.CheckTareWeight:
                case Commands.CheckTareMoisture:
                case Commands.CheckTareTestweight:
                case Commands.CheckTareLevelDetect:
                case Commands.CheckTareWeightMoisture:
                case Commands.CheckTareWeightMoistureLevel:
                    lock (Gate)
                    {
                        TareLevelDetect = TareTestWeight = TareWeight = TareMoisture = CheckTare = false;
                    }
                    break;
                case Commands.ExitGlean:
                    // Uses the same mapping as Send: a Harvest collection mode leads to a Plot
                    // request, and any other mode to a Harvest request.
                    RequestedCollectionMode = ((IPlotCollector) H2).CollectionMode == CollectionMode.Harvest ? GatewayCollectionMode.Plot : GatewayCollectionMode.Harvest;
                    break;
                case Commands.SoftwareTrip:
                    SoftwareTrip = false;
                    break;
                case Commands.EnterHarvest:
                case Commands.ExitHarvest:
                case Commands.Mode:
                case Commands.EnterGlean:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            lock (Pending)
            {
                _pending.Remove(pending);
            }
        }


        /// <summary>
        /// Reads the three tare values one after another. A failing read stops the sequence and
        /// throws to the caller.
        /// </summary>
        public virtual async Task RetrieveTareValuesAsync()
        {
            await H2.VcgCommands.WeightSensor.ReadAsync(WeightSensor.WeightTare);
            await H2.VcgCommands.WeightSensor.ReadAsync(WeightSensor.QTare);
            await H2.VcgCommands.WeightSensor.ReadAsync(WeightSensor.QTareTW);
        }

        /// <summary>
        /// Runs on the thread pool so that ProcessReply does not wait. If a read fails, the command
        /// is failed and the task blocks on FailCommand. If the reads succeed, the command
        /// completes and is removed from the list.
        /// </summary>
        private void CompleteTareAsync(Commands pending)
        {
            Logger.Debug("Retrieving tare values after tare completes");
            Task.Run(async () =>
            {
                try
                {
                    await RetrieveTareValuesAsync();
                }
                catch (Exception ex1)
                {
                    Logger.Error(ex1.Message, ex1);
                    FailCommand(ex1).Wait();
                    return;
                }

                Logger.Debug("Finished retreiving tare values");
                CompleteCommand(pending);
                Logger.Debug("Completed tare command");
            });
        }

        #endregion

        /// <summary>
        /// Blocks until ExitHarvest is confirmed, fails, or times out. The timeout is the default
        /// Timeout, because ExitHarvest sets no timeout of its own.
        /// </summary>
        public IDeviceCommandResult ExitHarvestMode()
        {
            Logger.Debug("Sending Exit Harvest request");
            var result = Wait(Send(Commands.ExitHarvest));
            return result;
        }

        public IDeviceCommandResult Initialize()
        {
            return Wait(Send(Commands.Initialize));
        }

        /// <summary>
        /// Replaces the whole lock set instead of adding to it. Each lock is set to whether
        /// lockType includes it, so Lock(Evacuation) also clears any CycleStart lock already set.
        /// An enum member with no case here throws.
        /// </summary>
        public IDeviceCommandResult Lock(CycleLock lockType)
        {
            if (lockType == CycleLock.None)
            {
                LockCycleEvac = LockCycleStart = LockEvacuation = LockPlotStart = false;
            }
            else
            {
                foreach (CycleLock val in typeof(CycleLock).GetEnumValues().Cast<CycleLock>())
                {
                    switch (val)
                    {
                        case CycleLock.None:
                            break;
                        case CycleLock.Evacuation:
                            LockEvacuation = lockType.HasFlag(val);
                            break;

                        case CycleLock.CycleStart:
                            LockCycleStart = lockType.HasFlag(val);
                            break;

                        case CycleLock.PlotStart:
                            LockPlotStart = lockType.HasFlag(val);
                            break;

                        case CycleLock.CycleEvac:
                            LockCycleEvac = lockType.HasFlag(val);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return Send();
        }

        /// <summary>
        /// Clears only the one named lock. None changes nothing but still sends. A combined value
        /// that matches no single case throws.
        /// </summary>
        public IDeviceCommandResult Unlock(CycleLock lockType)
        {
            switch (lockType)
            {
                case CycleLock.Evacuation:
                    LockEvacuation = false;
                    break;

                case CycleLock.CycleStart:
                    LockCycleStart = false;
                    break;

                case CycleLock.PlotStart:
                    LockPlotStart = false;
                    break;

                case CycleLock.CycleEvac:
                    LockCycleEvac = false;
                    break;
                case CycleLock.None:
                    return Send();

                default:
                    throw new ArgumentOutOfRangeException("lockType", lockType, null);
            }

            return Send();
        }

        /// <summary>
        /// Only Rpdo1-type sends are refused while the device is neither enabled nor enabling. The
        /// refusal comes back as an already-completed result with an exception, not as a thrown
        /// exception. Auto-type sends from Send(Commands) are not checked here.
        /// </summary>
        protected override DeviceCommandResult Send(bool isRetry, CanCommandType type, CanData data = null,
            int? timeout = null)
        {
            if (!((IEnableable)H2).IsEnabled && !H2.IsEnabling && type == CanCommandType.Rpdo1)
            {
                var result1 = new DeviceCommandResult();
                result1.Complete(new Exception(((IDevice)H2).Name + " is not enabled. Rpdo1Command will not be sent"), true);
                Logger.Debug(result1.Exception.Message);
                return result1;
            }
            var result = base.Send(isRetry, type, data, timeout);
            // Runs after every send that was not refused, to check that the harvest request bit
            // and the device's collection state agree.
            InvalidateStateRequests();
            return result;
        }

        /// <summary>
        /// Does nothing if the two already agree, or while EnterHarvest/ExitHarvest is pending,
        /// since a mismatch is expected then. Otherwise it polls every 50 ms. The loop gives up
        /// after the first check past 300 ms, which is about 350 ms.
        /// </summary>
        private void InvalidateStateRequests()
        {
            if (HarvestModeEnableRequested == ((IPlotCollector) H2).CollectionEnabled)
            {
                _notifiedSyncError = false;
                return;
            }

            if (_pending.Contains(Commands.EnterHarvest) || _pending.Contains(Commands.ExitHarvest))
                return;

            Logger.Debug($"Requested harvest mode ({HarvestModeEnableRequested}) does not match the collection enable property ({((IPlotCollector)H2).CollectionEnabled})");
            Task.Run(async () =>
            {
                var timer = Stopwatch.StartNew();
                while (HarvestModeEnableRequested != ((IPlotCollector) H2).CollectionEnabled)
                {
                    await Task.Delay(50).ConfigureAwait(false);
                    if (timer.ElapsedMilliseconds > 300)
                    {
                        Logger.Warn("Timeout waiting for CollectionEnabled property to synchronize with HarvestModeEnableRequested");
                        break;
                    }
                }

                if (HarvestModeEnableRequested == ((IPlotCollector) H2).CollectionEnabled)
                {
                    Logger.Debug($"It took {timer.ElapsedMilliseconds} to synchronize collection mode property with VCG request {HarvestModeEnableRequested}");
                    _notifiedSyncError = false;
                    return;
                }

                // The harvest request is dropped when the device never enabled collection. For
                // example, if the request is true and CollectionEnabled stays false past the
                // polling window, the bit is cleared and one warning is raised.
                if (HarvestModeEnableRequested && !((IPlotCollector) H2).CollectionEnabled && !_pending.Contains(Commands.EnterHarvest))
                {
                    Logger.Error($"Disabling Harvest Enable request because collection was not enabled on {H2.DisplayName} after {timer.ElapsedMilliseconds}");
                    HarvestModeEnableRequested = false;
                    if (!_notifiedSyncError)
                    {
                        _notifiedSyncError = true;
                        H2.NotifyWarningOccurred(new WarningEventArgs(string.Format(Resources.Rpdo1Command_InvalidateStateRequests__0__harvest_mode_exited_unexpectedly, H2.DisplayName)));
                    }
                }

                // The opposite mismatch only produces a warning. No request bit is changed.
                if (!HarvestModeEnableRequested && ((IPlotCollector)H2).CollectionEnabled && !_pending.Contains(Commands.ExitHarvest))
                {
                    Logger.Error("Collection is enabled but harvest mode is not being requested");
                    if (!_notifiedSyncError)
                    {
                        _notifiedSyncError = true;
                        H2.NotifyWarningOccurred(new WarningEventArgs(Resources.Rpdo1Command_InvalidateStateRequests_Collection_is_enabled_but_harvest_mode_is_not_being_requested));
                    }
                }
            });
        }

        /// <summary>
        /// The mode is set before Send so that it is already in the frame that goes out with the
        /// command.
        /// </summary>
        public IDeviceCommandResult Send(Commands command, GatewayCollectionMode mode)
        {
            RequestedCollectionMode = mode;
            return Send(command);
        }

        /// <summary>
        /// Sends a Mode command, which completes once the device reports this mode.
        /// </summary>
        public IDeviceCommandResult Send(GatewayCollectionMode mode)
        {
            RequestedCollectionMode = mode;
            return Send(Commands.Mode);
        }

        /// <summary>
        /// Starts from the Timeout property. Initialize takes the larger of it and 6000. Harvest,
        /// tare, check, mode and glean commands use 60000. The rest keep the default. An
        /// already-pending command only causes a warning; it does not block.
        /// </summary>
        public IDeviceCommandResult Send(Commands command)
        {
            var timeout = Timeout;

            lock (Gate)
            {
                if (Pending.Count > 0)
                    Logger.Warn($"Command '{PendingCommandName}({Pending.FirstOrDefault()}) is already pending when {command} was being sent");

                switch (command)
                {
                    case Commands.Initialize:
                        // For example, a Timeout of null or 2000 gives 6000, and a Timeout of
                        // 10000 stays 10000.
                        timeout = Math.Max(timeout ?? 6000, 6000);
                        InitializeRequested = true;
                        break;
                    case Commands.EnterHarvest:
                        HarvestModeEnableRequested = true;
                        timeout = 60000;
                        break;
                    case Commands.ExitHarvest:
                        HarvestModeEnableRequested = false;
                        break;
                    case Commands.CycleRequest:
                        CycleRequested = true;
                        H2.VcgCommands.H2StateInfo.ResetCycleCompleteEvents();
                        break;
                    case Commands.LsRetry:
                        LimitSwitchRetryRequested = true;
                        break;
                    case Commands.LsIgnore:
                        LimitSwitchIgnoreRequested = true;
                        break;
                    case Commands.TcRetry:
                        TareCheckRetryRequested = true;
                        break;
                    case Commands.TcIgnore:
                        TareCheckIgnoreRequested = true;
                        break;
                    case Commands.TareWeight:
                        TareWeight = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.Tare;
                        break;
                    case Commands.TareMoisture:
                        TareMoisture = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.Tare;
                        break;
                    case Commands.TareTestWeight:
                        TareTestWeight = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.Tare;
                        break;
                    case Commands.TareLevelDetect:
                        TareLevelDetect = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.Tare;
                        break;
                    case Commands.TareAll:
                        TareTestWeight = TareLevelDetect = TareMoisture = TareWeight = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.Tare;
                        break;
                    case Commands.CheckTareLevelDetect:
                        TareLevelDetect = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.CheckTareMoisture:
                        TareMoisture = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.CheckTareTestweight:
                        TareTestWeight = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.CheckTareWeight:
                        TareWeight = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.CheckTareWeightMoisture:
                        TareMoisture = TareWeight = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.CheckTareWeightMoistureLevel:
                        TareMoisture = TareWeight = TareLevelDetect = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.CheckTareAll:
                        TareMoisture = TareWeight = TareTestWeight = TareLevelDetect = CheckTare = true;
                        timeout = 60000;
                        LastTareCommandType = TareCommandType.TareCheck;
                        break;
                    case Commands.Mode:
                        timeout = 60000;
                        break;
                    case Commands.EnterGlean:
                        timeout = 60000;
                        RequestedCollectionMode = GatewayCollectionMode.Glean;
                        break;
                    case Commands.ExitGlean:
                        timeout = 60000;
                        RequestedCollectionMode = ((IPlotCollector) H2).CollectionMode == CollectionMode.Harvest ? GatewayCollectionMode.Plot : GatewayCollectionMode.Harvest;
                        break;
                    case Commands.SoftwareTrip:
                        SoftwareTrip = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("command", command, null);
                }

            }
            // The command is added to the list only after the bits are set and Gate is released.
            // SendData then builds the frame from the new bits.
            AddPending(command);
            return Send(false, CanCommandType.Auto, SendData, timeout);
        }

        /// <summary>
        /// Sends a fresh frame as an Rpdo1 send with the default timeout, so the enabled check
        /// applies. The result is discarded.
        /// </summary>
        private void SendUpdate()
        {
            Send(false, CanCommandType.Rpdo1, GetCanData());
        }

        #region Overrides of CommandBase

        /// <summary>
        /// Clears the request, lock and disable bits under Gate. The pending list,
        /// RequestedCollectionMode, TareCheckDisable and LastTareCommandType keep their values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            lock (Gate)
            {
                ResetStateValues();
            }
        }

        /// <summary>
        /// Sets every listed flag to false and DiagnosticsDisable to true, so diagnostics are
        /// disabled by default in the frame.
        /// </summary>
        private void ResetStateValues()
        {
            TareLevelDetect =
            TareMoisture =
            TareTestWeight =
            TareWeight =
            CheckTare =
            CycleRequested =
                HarvestModeEnableRequested =
                    LimitSwitchIgnoreRequested =
                        LimitSwitchRetryRequested =
                            TareCheckIgnoreRequested =
                                TareCheckRetryRequested =
                                    LockCycleEvac =
                                        LockCycleStart =
                                            LockEvacuation =
                                                LockPlotStart =
                                                    MoistureDisable =
                                                        WeightDisable =
                                                            TestWeightDisable =
                                                                CycleRight =
                                                                    SoftwareTrip
                        = false;
            DiagnosticsDisable = true;
        }

        #endregion

        /// <summary>
        /// The two tare kinds recorded by Send(Commands): plain tare commands and tare-check
        /// commands.
        /// </summary>
        protected internal enum TareCommandType
        {
            Tare,
            TareCheck
        }
    }
}
