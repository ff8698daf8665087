/*
 * Sends firmware images to one or more VCG modules over CAN, frame by frame, on a background
 * thread. BeginUpdate marks an update as running and uses the command processor's CAN port or
 * opens its own serial CAN port. It then creates one ModuleFirmwareProcessor per module, registers
 * a pending result and starts UpdateProc. UpdateProc puts every module into its boot loader and
 * waits for each to be ready. It then sends one frame to each unfinished module per pass, and each
 * send blocks until that module answers. Replies come back through ProcessReply, which routes them
 * by sender address to the matching processor; the sending thread polls that processor's State.
 */
using ELBELIA.Devices.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class FirmwareUpdateErrorEventArgs : EventArgs
    {
        public FirmwareUpdateErrorEventArgs(FirmwareUpdateException exception)
        {
            Exception = exception;
        }

        public FirmwareUpdateException Exception { get; }
    }

    /// <summary>
    /// Progress for the whole update. ModuleStatus maps each module address to that module's own
    /// progress args, whose ModuleStatus is null.
    /// </summary>
    public class FirmwareUpdateProgressEventArgs : EventArgs
    {
        public FirmwareUpdateProgressEventArgs(FirmwareUpdateStatus status, int currentFrame, int totalFrames, IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> moduleStatus)
        {
            Status = status;
            CurrentFrame = currentFrame;
            TotalFrames = totalFrames;
            ModuleStatus = moduleStatus;
        }

        public FirmwareUpdateStatus Status { get; }

        public int CurrentFrame { get; }

        public int TotalFrames { get; }

        public IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> ModuleStatus { get; }
    }

    public class VCGFirmwareCommands : VCGCommand
    {
        /// <summary>
        /// Command id for boot-loader control packets (enter, request to send, and the module's
        /// ready, OK and error replies); UpdateFirmwareDT carries the firmware data frames.
        /// </summary>
        public const byte UpdateFirmwareCM = 3;
        public const byte UpdateFirmwareDT = 4;
        private readonly IDeviceLogger _logger;
        private readonly IVCGCommunication _vcgCommunication;
        /// <summary>
        /// One processor per requested module, in input order. The array is kept after an update
        /// ends, which is why ProcessReply also checks _updateInProgress.
        /// </summary>
        private ModuleFirmwareProcessor[] _moduleProcessors;
        private readonly object _synchronizationLock = new object();
        /// <summary>
        /// True from BeginUpdate until UpdateProc's finally block, and guarded by
        /// _synchronizationLock, so only one update runs at a time.
        /// </summary>
        private bool _updateInProgress;
        private Thread _updateThread;
        /// <summary>
        /// Set only when this class opened its own serial CAN port, which it unsubscribes from and
        /// disposes once the update ends; a borrowed port is left alone.
        /// </summary>
        private ICanPort _canPort;

        /// <summary>
        /// All three events are raised on the update thread. ErrorOccurred and UpdateComplete come
        /// after the pending result has been failed or completed.
        /// </summary>
        public event EventHandler<FirmwareUpdateErrorEventArgs> ErrorOccurred;

        public event EventHandler<FirmwareUpdateProgressEventArgs> ProgressChanged;

        public event EventHandler<EventArgs> UpdateComplete;

        public VCGFirmwareCommands(IVCGCommunication vcgCommunication, IDeviceLogger logger) : base(17, vcgCommunication)
        {
            _vcgCommunication = vcgCommunication;
            _logger = logger;
            ReceiverNodeId = 0;
        }

        protected internal override CanData SendData => null;

        protected override CanCommandType Type => CanCommandType.Handler;

        public override bool IsHandler => true;

        /// <summary>
        /// Returns at once with a pending result that UpdateProc later completes or fails. The
        /// firmware list must be non-null and non-empty.
        /// </summary>
        public DeviceCommandResult BeginUpdate(IList<Tuple<byte, VCGFirmware>> moduleFirmware)
        {
            moduleFirmware.ThrowIfNull(new ArgumentNullException(nameof(moduleFirmware)));
            moduleFirmware.Any().ThrowIfFalse(new ArgumentException("ModuleAddresses must contain at least one module."));

            lock (_synchronizationLock)
            {
                // The check and the set happen under one lock, so two concurrent callers cannot
                // both start an update.
                _updateInProgress.ThrowIfTrue(new InvalidOperationException("A moduleFirmware update operation is already in progress."));
                _updateInProgress = true;
            }

            try
            {
                _moduleProcessors = new ModuleFirmwareProcessor[moduleFirmware.Count];

                ICanPort canPort;
                // Falls back to a private serial CAN port when the command processor has none.
                // That port's receive event is wired to ProcessReply so module replies still
                // arrive.
                if (_vcgCommunication.CommandProcessor?.CanPort != null)
                {
                    canPort = _vcgCommunication.CommandProcessor.CanPort;
                }
                else
                {
                    Logger.Warn("CAN port did not exist when firmware update was requested");
                    canPort = new SerialCanPort(Logger);
                    canPort.Open();
                    canPort.CanDataReceived += OnCanDataReceived;
                    _canPort = canPort;
                }

                for (var index = 0; index < moduleFirmware.Count; index++)
                {
                    var tuple = moduleFirmware[index];
                    _moduleProcessors[index] = new ModuleFirmwareProcessor(canPort, tuple.Item1, tuple.Item2, _logger);
                }

                // We expect only one pending result with this handler.
                var result = new DeviceCommandResult(CommandKey);
                AddPendingResult(result);

                // Start processing the frames.
                _updateThread = new Thread(UpdateProc);
                _updateThread.Start();

                return result;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
                lock (_synchronizationLock)
                {
                    _updateInProgress = false;
                }
                throw;
            }
        }

        private void OnCanDataReceived(object sender, CanDataReceivedEventArgs e)
        {
            ProcessReply(e);
        }

        public void UpdateProc()
        {
            try
            {
                // Determine the number of frames.
                ModuleFirmwareProcessor firstDevice = null;
                // The module with the most firmware bytes sets the frame total for overall
                // progress; on equal sizes the earlier module wins. Example: sizes 1000, 4000,
                // 4000 pick the second module.
                foreach (ModuleFirmwareProcessor module in _moduleProcessors)
                {
                    if (firstDevice == null || firstDevice.Firmware.Data.Length < module.Firmware.Data.Length)
                    {
                        firstDevice = module;
                    }
                }

                // Reached only with an empty processor array. The general catch below turns it
                // into a FirmwareUpdateException.
                if (firstDevice == null)
                {
                    throw new InvalidOperationException();
                }

                Logger.Info($"Beginning firmware update for {_moduleProcessors.Length} modules");

                var currentFrame = 0;
                var totalFrames = firstDevice.Frames.Count;

                // GetModuleStatus keys by address, so two modules with the same address make
                // Dictionary.Add throw here, which fails the update.
                RaiseProgressChanged(FirmwareUpdateStatus.StartingUpdate, 0, totalFrames, GetModuleStatus());

                // Send the update command and wait for them to enter the boot loader.
                foreach (var module in _moduleProcessors)
                {
                    // Every module is sent the enter command before any is awaited, so they start
                    // their boot loaders together instead of one after another.
                    Logger.Info($"Entering boot loader on {module.Address:X2} to transmit firmware {module.Firmware.Version}");
                    module.EnterBootLoader();
                }

                // Wait for them to say they are ready.
                foreach (var module in _moduleProcessors)
                {
                    // AwaitReady throws a FirmwareUpdateException on timeout, which stops the
                    // update for every module.
                    module.AwaitReady();
                }

                Logger.Debug("Beginning firmware frame transmission");
                // Now send the frames
                do
                {
                    // Each pass sends at most one frame per module. Complete modules are skipped,
                    // and Failed ones return at once inside SendFrame.
                    foreach (var module in _moduleProcessors)
                    {
                        if (module.State != ModuleState.Complete)
                            module.SendFrame();
                    }
                    // currentFrame counts passes, not frames. A pass that resends after a CRC
                    // error still increments it, so it can exceed totalFrames.
                    currentFrame++;

                    RaiseProgressChanged(FirmwareUpdateStatus.SendingFrames, currentFrame, totalFrames, GetModuleStatus());

                    if (currentFrame % 25 == 0)
                    {
                        Logger.Debug($"Transmitted frame {currentFrame} of {totalFrames}");
                    }

                    // Short pause between passes; each SendFrame has already waited for its
                    // acknowledgement.
                    Thread.Sleep(6);
                }
                while (_moduleProcessors.Any(p => p.State != ModuleState.Complete && p.State != ModuleState.Failed));

                // Then we are all done.
                RaiseProgressChanged(FirmwareUpdateStatus.CompletingUpdate, totalFrames, totalFrames, GetModuleStatus());

                // Reached once every module is Complete or Failed; the pending result is completed
                // in either case.
                CompleteCommand(false);
                RaiseUpdateComplete();
            }
            catch (FirmwareUpdateException exception)
            {
                // Update errors keep their own message. Any other exception is wrapped below in a
                // FirmwareUpdateException, so listeners get one exception type.
                _logger.Error("Error occurred during firmware update: " + exception.Message + ".");
                FailCommand(exception, false);
                RaiseErrorOccurred(exception);
            }
            catch (Exception exception)
            {
                _logger.Error("Error occurred during firmware update: " + exception.Message + ".");
                var updateException = new FirmwareUpdateException(
                    Resources.VCGFirmwareCommands_UpdateProc_An_unknown_error_occurred_during_the_moduleFirmware_update_,
                    exception);
                FailCommand(updateException, false);
                RaiseErrorOccurred(updateException);
            }
            finally
            {
                // Always clears the flag, and releases only a port this class opened itself.
                lock (_synchronizationLock)
                {
                    _updateInProgress = false;
                }

                if (_canPort != null)
                {
                    _canPort.CanDataReceived -= OnCanDataReceived;
                    _canPort.Dispose();
                }
                _canPort = null;
            }
        }

        /// <summary>
        /// Snapshot of each module's progress keyed by address, built fresh for every progress
        /// event.
        /// </summary>
        private IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> GetModuleStatus()
        {
            var result = new Dictionary<byte, FirmwareUpdateProgressEventArgs>();
            foreach (ModuleFirmwareProcessor processor in _moduleProcessors)
            {
                result.Add(processor.Address, processor.GetStatusArgs());
            }

            return result;
        }

        /// <summary>
        /// Runs on whichever thread delivers CAN data. Only the low seven bits of the command id
        /// are compared, so 0x83 and 0x03 both match. Replies from addresses with no processor are
        /// not marked handled.
        /// </summary>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!_updateInProgress)
                return;

            if ((args.Data.CommandId & 0x7F) != UpdateFirmwareCM)
                return;

            if (_moduleProcessors == null)
                return;

            ModuleFirmwareProcessor reply = null;
            foreach (ModuleFirmwareProcessor processor in _moduleProcessors)
            {
                if (processor?.Address == args.Data.Sender)
                {
                    reply = processor;
                    break;
                }
            }

            if (reply == null)
                return;

            reply.ProcessReply(args.Data);
            args.Handled = true;
        }

        private void RaiseErrorOccurred(FirmwareUpdateException exception)
        {
            ErrorOccurred?.Invoke(this, new FirmwareUpdateErrorEventArgs(exception));
        }

        private void RaiseProgressChanged(FirmwareUpdateStatus status, int currentFrame, int totalFrames, IReadOnlyDictionary<byte, FirmwareUpdateProgressEventArgs> moduleStatus)
        {
            ProgressChanged?.Invoke(this, new FirmwareUpdateProgressEventArgs(status, currentFrame, totalFrames, moduleStatus));
        }

        private void RaiseUpdateComplete()
        {
            UpdateComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Per-module progress. The sender sets AwaitingReady and AwaitingOk, and only ProcessReply
        /// sets Ready, Ok and CrcError. Complete and Failed end a module's part in the frame loop.
        /// </summary>
        private enum ModuleState
        {
            Unknown,
            AwaitingReady,
            Ready,
            AwaitingOk,
            Ok,
            CrcError,
            Complete,
            Failed
        }

        /// <summary>
        /// Update and RTS are sent to modules; Ready, OK and Error are the replies matched in
        /// ProcessReply.
        /// </summary>
        private enum UpdateFirmwareCMControl : byte
        {
            Update = 1,
            RTS = 2,
            Ready = 0x11,
            OK = 0x82,
            Error = 0xC2
        }

        private class ModuleFirmwareProcessor
        {
            /// <summary>
            /// The last data frame sent, kept for one retransmission after a CRC error and cleared
            /// when resent. A second CRC error in a row on the same frame therefore fails the
            /// module.
            /// </summary>
            private CanData _lastFrame;

            public ModuleFirmwareProcessor(ICanPort canPort, byte address, VCGFirmware firmware, IDeviceLogger logger)
            {
                CanPort = canPort;
                Address = address;
                // Frames are taken from this queue as they are sent. TotalFrames keeps the
                // starting count, so progress is TotalFrames minus what remains.
                Frames = firmware.GetFrames();
                TotalFrames = Frames.Count;
                Firmware = firmware;
                Logger = logger;
            }

            public int TotalFrames { get; }

            public IDeviceLogger Logger { get; }

            public VCGFirmware Firmware { get; }

            public ICanPort CanPort { get; }

            public byte Address { get; }

            public Queue<byte[]> Frames { get; }

            public ModuleState State { get; private set; }

            public void EnterBootLoader()
            {
                SendUpdateFirmwareCMPacket(UpdateFirmwareCMControl.Update, ModuleState.AwaitingReady);
            }

            private void SendUpdateFirmwareCMPacket(UpdateFirmwareCMControl control, ModuleState nextState)
            {
                // A one-byte payload carrying the control code, addressed with this module's
                // Address.
                var canData = new CanData(UpdateFirmwareCM, 0xFF, 0, Address, new[] { (byte)control});
                CanPort.Write(canData);
                State = nextState;
            }

            /// <summary>
            /// Resends the last frame after a CRC error, otherwise dequeues the next one, then
            /// blocks up to 5 s for OK or another CRC error. A module with no frames at all makes
            /// Dequeue throw on the first call, which fails the whole update through UpdateProc's
            /// general catch.
            /// </summary>
            public void SendFrame()
            {
                if (State == ModuleState.Failed)
                    return;

                CanData canData;
                if (State == ModuleState.CrcError)
                {
                    if (_lastFrame != null)
                    {
                        canData = _lastFrame;
                        _lastFrame = null;
                    }
                    else
                    {
                        Logger.Error($"Failed to send firmware frame to {Address:X2}");
                        State = ModuleState.Failed;
                        return;
                    }
                }
                else
                {
                    var dataFrame = Frames.Dequeue();
                    canData = new CanData(UpdateFirmwareDT, 0xFF, 0, Address, dataFrame);
                    _lastFrame = canData;
                }
                // Set before the write so that an OK or error arriving quickly is not overwritten
                // by this assignment.
                State = ModuleState.AwaitingOk;
                if (!CanPort.IsOpen)
                {
                    Logger.Error("Failed to write can frame because port was not open");
                    State = ModuleState.Failed;
                    return;
                }
                CanPort.Write(canData);
                // No reply within the timeout marks the module Failed, and the frame loop then
                // skips it on later passes.
                if (!AwaitState(ModuleState.Ok, ModuleState.CrcError))
                {
                    State = ModuleState.Failed;
                    Logger.Error($"Timeout awaiting module {Address:X2} to acknowledge firmware frame");
                }
                // Only an acknowledged last frame marks the module Complete.
                if (Frames.Count == 0 && State == ModuleState.Ok)
                {
                    State = ModuleState.Complete;
                }
            }

            /// <summary>
            /// The 550 ms wait for Ready is advisory: RTS is sent whether or not Ready arrived.
            /// Only the following OK, within 5 s, decides success.
            /// </summary>
            public void AwaitReady()
            {
                Logger.Debug($"Awaiting boot loader entry on node {Address:X2}");

                AwaitState(550, ModuleState.Ready);

                // Send back to solicit data.
                SendUpdateFirmwareCMPacket(UpdateFirmwareCMControl.RTS, ModuleState.AwaitingOk);

                // Whatever the state is, we should now be waiting for a frame.
                if (!AwaitState(ModuleState.Ok))
                {
                    State = ModuleState.Failed;
                    throw new FirmwareUpdateException(
                        string.Format(
                            Properties.Resources
                                .ModuleFirmwareProcessor_AwaitReady_Timeout_awaiting_module__0_X2__to_enter_ready_state,
                            Address));
                }
                Logger.Debug($"Node {Address:X2} Firmware is ready to receive data frames");
            }

            private bool AwaitState(params ModuleState[] states)
            {
                return AwaitState(5000, states);
            }

            /// <summary>
            /// Polls State every 5 ms because it changes on the receive thread. The warning names
            /// only the first expected state.
            /// </summary>
            private bool AwaitState(int timeout, params ModuleState[] states)
            {
                var watch = Stopwatch.StartNew();
                while (!states.Contains(State))
                {
                    if (watch.ElapsedMilliseconds > timeout)
                    {
                        Logger.Warn($"Module {Address:X2} did not enter state {states.FirstOrDefault()}. Current state: {State}");
                        return false;
                    }
                    Thread.Sleep(5);
                }

                return true;
            }

            /// <summary>
            /// The first payload byte is the control code; unrecognised codes are logged and leave
            /// State unchanged.
            /// </summary>
            public void ProcessReply(CanData data)
            {
                var old = State;

                switch (((UpdateFirmwareCMControl)data.Data[0]))
                {
                    case UpdateFirmwareCMControl.Ready:
                        State = ModuleState.Ready;
                        break;
                    case UpdateFirmwareCMControl.OK:
                        State = ModuleState.Ok;
                        break;
                    case UpdateFirmwareCMControl.Error:
                        State = ModuleState.CrcError;
                        break;
                    default:
                        Logger.Warn($"Received unknown bootloader message: {data}.");
                        break;
                }

                // Transitions are logged only when CAN logging is switched on.
                if (old != State && SerialCanPort.CANLoggingEnabled)
                {
                    Logger.Debug($"Node {Address:X2} transition to '{State}' (previously: '{old}')");
                }
            }

            /// <summary>
            /// Progress counts frames dequeued, including one still waiting for acknowledgement;
            /// for example, 200 total with 150 queued reports 50. A CrcError shows as Failed even
            /// though a retry may follow.
            /// </summary>
            public FirmwareUpdateProgressEventArgs GetStatusArgs()
            {
                FirmwareUpdateStatus status;
                switch (State)
                {
                    case ModuleState.Unknown:
                        status = FirmwareUpdateStatus.StartingUpdate;
                        break;
                    case ModuleState.AwaitingReady:
                        status = FirmwareUpdateStatus.Waiting;
                        break;
                    case ModuleState.Ready:
                        status = FirmwareUpdateStatus.SendingFrames;
                        break;
                    case ModuleState.AwaitingOk:
                        status = FirmwareUpdateStatus.Waiting;
                        break;
                    case ModuleState.Ok:
                        status = FirmwareUpdateStatus.SendingFrames;
                        break;
                    case ModuleState.CrcError:
                        status = FirmwareUpdateStatus.Failed;
                        break;
                    case ModuleState.Complete:
                        status = FirmwareUpdateStatus.CompletingUpdate;
                        break;
                    case ModuleState.Failed:
                        status = FirmwareUpdateStatus.Failed;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return new FirmwareUpdateProgressEventArgs(status, TotalFrames - Frames.Count, TotalFrames, null);
            }
        }
    }
}
