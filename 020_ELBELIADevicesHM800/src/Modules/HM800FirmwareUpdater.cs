/*
 * Drives an HM800 module's bootloader through a firmware download, as a state machine that moves
 * on replies passed to HandleFirmwareReply and on one-shot timers. StartUpdate asks the module to
 * enter update mode. A ready byte then triggers a readiness signal, and the next OK byte starts
 * sending frames from HM800Firmware.GetFrames one at a time. Each frame is acknowledged by another
 * OK or answered by a CRC error, which causes a resend. After the last frame, the updater waits
 * for HandleReset to report completion. Shared state changes under _lock, and progress, completion
 * and errors are reported through UpdateStatusChanged.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.Commands.Executors;
using System.Threading;
using System.Collections.Generic;

namespace ELBELIA.Devices.HM800.Modules
{
    public class HM800FirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        /// <summary>
        /// The first byte of a bootloader reply selects the case in ProcessBootloaderMessage: 0xC2
        /// reports a CRC failure on the last frame, 0x82 acknowledges, and 0x11 says the module is
        /// in bootloader mode.
        /// </summary>
        private const byte CrcErrorControlValue = 0xC2; // 1100-0010
        private const byte OkControlValue = 0x82; // 1000-0010 Ok
        private const byte ReadyControlValue = 0x11; // 0001-0001
        /// <summary>
        /// In milliseconds; this is the starting value of both ReadinessTimeout and
        /// DataStatusTimeout.
        /// </summary>
        private const int DefaultTimeout = 5000; // 5 seconds
        /// <summary>
        /// Limits the command attempts inside one SendCurrentFrame call. It also limits how many
        /// accepted sends one frame may have before a CRC error or timeout ends the update.
        /// </summary>
        private const int DataRetryLimit = 3;

        private readonly IHM800FirmwareKernelCommandExecutor _commandExecutor;
        private readonly HM800Firmware _firmware;
        private readonly IDeviceLogger _logger;

        private readonly object _lock = new object();

        private byte[] _currentFrame;
        private Timer _currentFrameTimer;
        /// <summary>
        /// Counts the accepted sends of _currentFrame and is reset to 0 for each new frame.
        /// </summary>
        private int _frameTryCount;
        private Queue<byte[]> _frames;
        private Timer _readinessTimer;
        private Timer _resetTimer;
        private Timer _startWaitTimer;
        private int _totalFrames;
        private bool _updateInProgress;
        /// <summary>
        /// Number of acknowledged frames between progress events; it is at least 1.
        /// </summary>
        private int _updateInterval;
        /// <summary>
        /// These flags record which reply the current step expects. Replies that arrive in any
        /// other state change nothing beyond logging.
        /// </summary>
        private bool _waitingForOk;
        private bool _waitingForReady;
        private bool _waitingForStart;

        public HM800FirmwareUpdater(IHM800FirmwareKernelCommandExecutor commandExecutor,
            HM800Firmware firmware, IDeviceLogger logger)
        {
            if(commandExecutor == null)
                throw new ArgumentNullException("commandExecutor");
            if(firmware == null)
                throw new ArgumentNullException("firmware");
            if(logger == null)
                throw new ArgumentNullException("logger");

            _commandExecutor = commandExecutor;
            _firmware = firmware;
            _logger = logger;

            ReadinessTimeout = DefaultTimeout;
            DataStatusTimeout = DefaultTimeout;
        }

        public event EventHandler<FirmwareUpdateStatusChangedEventArgs> UpdateStatusChanged;

        /// <summary>
        /// Milliseconds to wait for the start OK, for each frame's reply and for the module's reset
        /// after the last frame.
        /// </summary>
        public int DataStatusTimeout { get; set; }
        /// <summary>
        /// Milliseconds to wait for the ready reply after update mode is requested.
        /// </summary>
        public int ReadinessTimeout { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void HandleFirmwareReply(byte[] data)
        {
            ProcessBootloaderMessage(data);
        }

        /// <summary>
        /// A reset counts as completion only while the post-download reset timer is pending; at any
        /// other time it does nothing here.
        /// </summary>
        internal void HandleReset()
        {
            lock(_lock)
            {
                if(_resetTimer != null) // wait for device to respond
                {
                    _resetTimer.Dispose();
                    _resetTimer = null;
                    _updateInProgress = false;

                    RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(100d, FirmwareUpdateStatus.Completed));
                }
            }
        }

        public void StartUpdate()
        {
            lock(_lock)
            {
                // A second call while an update is in progress is ignored.
                if(_updateInProgress)
                {
                    return;
                }
                _updateInProgress = true;
                _waitingForStart = false;
                _waitingForReady = false;
            }

            _logger.InfoFormatted("Starting firmware update on {0} module.", _commandExecutor.ModuleName);

            RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(0d, FirmwareUpdateStatus.Pending));

            // This takes _lock again inside, whereas the Pending event above is raised outside the
            // lock.
            EnableBootloaderUpdateMode();
        }

        /// <summary>
        /// Clears the transfer state and disposes every timer; _updateInProgress is left as it is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                lock(_lock)
                {
                    CleanUp();
                }
            }
        }

        private void CleanUp()
        {
            _frames = null;
            _currentFrame = null;
            _waitingForOk = false;
            _waitingForReady = false;
            _waitingForStart = false;
            _frameTryCount = 0;
            CleanUpTimers();
        }

        private void CleanUpTimers()
        {
            if(_readinessTimer != null)
            {
                _readinessTimer.Dispose();
                _readinessTimer = null;
            }
            if(_startWaitTimer != null)
            {
                _startWaitTimer.Dispose();
                _startWaitTimer = null;
            }
            if(_currentFrameTimer != null)
            {
                _currentFrameTimer.Dispose();
                _currentFrameTimer = null;
            }
            if(_resetTimer != null)
            {
                _resetTimer.Dispose();
                _resetTimer = null;
            }
        }

        private void EnableBootloaderUpdateMode()
        {
            lock(_lock)
            {
                _logger.InfoFormatted("Enabling bootloader mode on {0} module ", _commandExecutor.ModuleName);
                var error = CommandProcessor.Execute(() => _commandExecutor.EnableFirmwareUpdateMode());

                // A null result from CommandProcessor.Execute is treated as success.
                if(error == null)
                {
                    _waitingForReady = true;
                    // The period equals the due time, but the callback disposes the timer on its
                    // first tick, so the timer acts as a one-shot deadline.
                    _readinessTimer = new Timer(WhenReadinessTimerTicks, null, ReadinessTimeout, ReadinessTimeout);
                }
                else
                {
                    RaiseError(error);
                    _updateInProgress = false;
                }
            }
        }

        private void ProcessBootloaderMessage(byte[] data)
        {
            if(data == null || data.Length == 0)
            {
                return;
            }
            lock(_lock)
            {
                var controlValue = data[0];
                switch(controlValue)
                {
                case ReadyControlValue:
                    _logger.DebugFormatted("Received reply from module that it is in bootloader mode.");
                    if(_waitingForReady)
                    {
                        _waitingForReady = false;
                        _logger.InfoFormatted("Sending RTS to bootloader to begin firmware download.");
                        var error = CommandProcessor.Execute(() => _commandExecutor.SignalFirmwareReadiness());

                        if(error == null)
                        {
                            _waitingForStart = true;
                            _startWaitTimer = new Timer(WhenStartWaitTimerTicks, null, DataStatusTimeout, DataStatusTimeout);
                        }
                        else
                        {
                            RaiseError(error);
                            _updateInProgress = false;
                        }
                    }
                    break;

                case OkControlValue:
                    if(SerialCanPort.CANLoggingEnabled)
                    {
                        _logger.DebugFormatted("Received ok from bootloader.");
                    }
                    // The same thread re-enters _lock here, which Monitor allows, so this adds no
                    // blocking.
                    lock(_lock)
                    {
                        if(_waitingForStart)
                        {
                            _waitingForStart = false;

                            if(_startWaitTimer != null)
                            {
                                _startWaitTimer.Dispose();
                                _startWaitTimer = null;
                            }

                            _logger.InfoFormatted("Sending first frame.");

                            RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(0d, FirmwareUpdateStatus.Sending));

                            _frames = _firmware.GetFrames();
                            _totalFrames = _frames.Count;
                            // Progress is reported about every 1% of frames. For example, 250
                            // frames give an interval of 2, while fewer than 100 frames give 0,
                            // which is raised to 1.
                            _updateInterval = _frames.Count / 100;
                            if(_updateInterval == 0)
                            {
                                _updateInterval = 1;
                            }
                            SendNextFrame();
                        }
                        else if(_waitingForOk)
                        {
                            _waitingForOk = false;

                            if(_currentFrameTimer != null)
                            {
                                _currentFrameTimer.Dispose();
                                _currentFrameTimer = null;
                            }

                            // The acknowledged frame was already dequeued, so this count excludes
                            // it.
                            var remainingFrames = _frames.Count;
                            _logger.DebugFormatted("{0} frames remaining.", remainingFrames);
                            UpdateProgress(remainingFrames);
                            if(remainingFrames > 0)
                            {
                                SendNextFrame();
                            }
                            else
                            {
                                RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(100d, FirmwareUpdateStatus.Activating));

                                // The module is now expected to reset. HandleReset completes the
                                // update if the reset comes before this timer fires; otherwise the
                                // timer raises an error.
                                _resetTimer = new Timer(WhenResetTimerTicks, null, DataStatusTimeout, DataStatusTimeout);
                            }
                        }
                    }
                    break;

                case CrcErrorControlValue:
                    lock(_lock)
                    {
                        _logger.ErrorFormatted("Received CRC error from bootloader.");

                        if(_waitingForOk)
                        {
                            _waitingForOk = false;

                            if(_currentFrameTimer != null)
                            {
                                _currentFrameTimer.Dispose();
                                _currentFrameTimer = null;
                            }

                            // Once three sends have been accepted, a further CRC error ends the
                            // update instead of resending.
                            if(_frameTryCount >= DataRetryLimit)
                            {
                                RaiseError(new FirmwareUpdateException("The CRC check failed multiple times. The update can no longer continue."));
                                // Leaves ProcessBootloaderMessage entirely; RaiseError has already
                                // cleared the state.
                                return;
                            }

                            SendCurrentFrame();
                        }
                    }
                    break;
                }
            }
        }

        private void RaiseError(Exception error)
        {
            // Callers hold _lock, so error handlers run inside it.
            CleanUp();
            _updateInProgress = false;
            RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(error));
        }

        private void RaiseUpdateStatusChanged(FirmwareUpdateStatusChangedEventArgs args)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from nulling it between
            // the check and the call.
            var handler = UpdateStatusChanged;
            if(handler != null)
            {
                handler(this, args);
            }
        }

        private void SendCurrentFrame()
        {
            var success = false;

            for(var i = 0; i < DataRetryLimit && !success; i++)
            {
                var error = CommandProcessor.Execute(() => _commandExecutor.SendFirmwareFrame(_currentFrame), true);
                if(error == null)
                {
                    _waitingForOk = true;
                    success = true;
                }
            }

            if(!success)
            {
                _logger.Error("An error occurred while sending the firmware to the module.");
                RaiseError(new FirmwareUpdateException("An error occurred while sending the firmware to the module."));
            }
            else
            {
                // The send is counted only after it succeeds, and then the reply deadline is
                // armed. An OK or CRC reply disposes this timer.
                _frameTryCount++;
                _currentFrameTimer = new Timer(WhenCurrentFrameReplyTimesOut, null, DataStatusTimeout, DataStatusTimeout);
            }
        }

        private void SendNextFrame()
        {
            // _frames is null before the start OK and after CleanUp.
            if(_frames == null)
            {
                _logger.Error("There was no firmware data to send to the module.");
                RaiseError(new FirmwareUpdateException("There was no firmware data to send to the module."));
                return;
            }

            // _currentFrame keeps the frame so that CRC errors and timeouts can resend it.
            _currentFrame = _frames.Dequeue();
            _frameTryCount = 0;

            SendCurrentFrame();
        }

        private void UpdateProgress(int remainingFrames)
        {
            // For example, with 250 frames and 246 remaining, 4 frames are complete and 4 % 2 is
            // 0, so 1.6% is reported.
            var completedFrames = _totalFrames - remainingFrames;
            if(completedFrames % _updateInterval == 0)
            {
                var percent = (completedFrames / (double)_totalFrames) * 100d;
                RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(percent, FirmwareUpdateStatus.Sending));
            }
        }

        private void WhenCurrentFrameReplyTimesOut(object state)
        {
            lock(_lock)
            {
                // A null timer means the reply already arrived or the state was cleaned up, so a
                // late tick is dropped.
                if(_currentFrameTimer == null)
                {
                    return;
                }
                _currentFrameTimer.Dispose();
                _currentFrameTimer = null;

                if(!_waitingForOk)
                {
                    return;
                }

                // Timeouts use the same limit as CRC errors: a timeout after the third accepted
                // send ends the update, and otherwise the frame is sent again.
                if(_frameTryCount >= DataRetryLimit)
                {
                    _logger.Error("The module didn't respond with status for the last firmware chunk.");
                    RaiseError(new FirmwareUpdateException("The module didn't respond with status for the last firmware chunk."));
                    return;
                }
                _waitingForOk = false;
                _logger.InfoFormatted("Frame try #{0}.", _frameTryCount + 1);
                SendCurrentFrame();
            }
        }

        private void WhenReadinessTimerTicks(object state)
        {
            lock(_lock)
            {
                if(_readinessTimer == null)
                {
                    return;
                }
                _readinessTimer.Dispose();
                _readinessTimer = null;

                if(_waitingForReady)
                {
                    _logger.Error("The module didn't respond to the update request.");
                    RaiseError(new FirmwareUpdateException("The module didn't respond to the update request."));
                }
            }
        }

        private void WhenResetTimerTicks(object state)
        {
            lock(_lock)
            {
                if(_resetTimer == null)
                {
                    return;
                }
                _resetTimer.Dispose();
                _resetTimer = null;

                // Reaching this tick means HandleReset was not called within DataStatusTimeout of
                // the last OK.
                _logger.Error("The module did not reset after the firmware update.");
                RaiseError(new FirmwareUpdateException("The module didn't reset after the firmware update."));
            }
        }

        private void WhenStartWaitTimerTicks(object state)
        {
            lock(_lock)
            {
                if(_startWaitTimer == null)
                {
                    return;
                }
                _startWaitTimer.Dispose();
                _startWaitTimer = null;

                // No OK arrived within DataStatusTimeout after the readiness signal.
                if(_waitingForStart)
                {
                    _logger.Error("The module didn't respond to the update request.");
                    RaiseError(new FirmwareUpdateException("The module didn't respond to the update request."));
                }
            }
        }
    }
}
