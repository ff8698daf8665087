using System;
using System.Collections.Generic;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Firmware;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>
    /// Responsible for updating the firmware in a module's ROM.
    /// </summary>
    public class RomFirmwareUpdater<T> : IFirmwareUpdater, IDisposable where T: RomFirmware
    {
        private const byte ErrorNotResponding = 4;
        private const byte ErrorParseData = 5;
        private const byte ErrorIntegrityCheck = 3;
        private const byte ErrorInvalidControlOrLength = 2;
        private const byte ErrorProgrammingVerify = 6;
        private const byte SuccessfulPacket = 1;
        private const byte UpdateComplete = 9;
        private readonly T _firmware;
        private readonly Func<byte[], CommandExecutionState> _frameSendingFunction;
        private readonly IDeviceLogger _logger;
        private int _currentFirmwareTry;
        private byte[] _currentFrame;
        private int _currentFrameTry;
        private Queue<byte[]> _frames;
        private int _totalFrames;
        private bool _updateInProgress;
        private int _updateInterval;
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="RomFirmwareUpdater{T}" /> class.
        /// </summary>
        /// <param name="frameSendingFunction">The frame sending function.</param>
        /// <param name="firmware">The firmware specification.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="firmware" /> is <c>null</c>.<br />
        /// Thrown if <paramref name="logger" /> is <c>null</c>.
        /// </exception>
        public RomFirmwareUpdater(Func<byte[], CommandExecutionState> frameSendingFunction, T firmware, IDeviceLogger logger)
        {
            if (frameSendingFunction == null)
            {
                throw new ArgumentNullException("frameSendingFunction");
            }
            if (firmware == null)
            {
                throw new ArgumentNullException("firmware");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _frameSendingFunction = frameSendingFunction;
            _firmware = firmware;
            _logger = logger;

            DataRetryLimit = 3;
        }

        /// <summary>
        /// Occurs when the status of the update changes.
        /// </summary>
        public virtual event EventHandler<FirmwareUpdateStatusChangedEventArgs> UpdateStatusChanged;

        /// <summary>
        /// Gets or sets the data retry limit.
        /// </summary>
        public int DataRetryLimit { get; set; }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Processes the error.
        /// </summary>
        /// <param name="error">The error.</param>
        public void ProcessError(Exception error)
        {
            SendFrame();
        }

        /// <summary>
        /// Processes any replies received during the firmware installation.
        /// </summary>
        /// <param name="data">The data.</param>
        public void ProcessReply(byte[] data)
        {
            if (data == null || data.Length != 1)
            {
                // This is not a valid response packet, so lets ignore it
                return;
            }

            var reply = data[0];
            switch (reply)
            {
                case SuccessfulPacket:
                    _logger.Debug("Last frame successfully delivered.");
                    // The count is taken before dequeuing, so the progress includes the frame that
                    // was just confirmed.
                    var remaining = _frames.Count;
                    UpdateProgress(remaining + 1);
                    // Once the queue is empty, an empty frame is sent, which the module is
                    // expected to answer with UpdateComplete.
                    _currentFrame =  remaining > 0 ? _frames.Dequeue() : new byte[0];
                    _currentFrameTry = 0;
                    SendFrame();
                    break;
                case ErrorInvalidControlOrLength:
                    _logger.Error("Last frame failed due to invalid control or data length.");
                    // Should never get this one since our protocol implementation is correct, so just reset the frame and try again
                    SendFrame();
                    break;
                case ErrorIntegrityCheck:
                case ErrorNotResponding:
                case ErrorParseData:
                case ErrorProgrammingVerify:
                    _logger.Error("The firmware integrity check failed. Resending entire firmware payload.");
                    // This restarts from the first frame and uses up one of the DataRetryLimit
                    // whole-payload attempts.
                    SendFirmware();
                    break;
                case UpdateComplete:
                    lock (_lock)
                    {
                        _updateInProgress = false;
                    }
                    _logger.Info("Firmware update completed successfully.");
                    RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(100, FirmwareUpdateStatus.Completed));
                    break;
            }
        }

        /// <summary>
        /// Starts the firmware update.
        /// </summary>
        public void StartUpdate()
        {
            lock (_lock)
            {
                if (_updateInProgress)
                {
                    return;
                }

                // The flag is checked and set under the lock so a second concurrent StartUpdate
                // returns without doing anything.
                _updateInProgress = true;
            }

            _frames = _firmware.GetFrames();
            // The count includes one extra for the trailing empty frame that signals the end of
            // the data.
            _totalFrames = _frames.Count + 1;
            // Progress is reported about every 1% of frames. For example, 450 frames gives an
            // interval of 4, and fewer than 100 frames gives 1.
            _updateInterval = _frames.Count / 100;
            if (_updateInterval == 0)
            {
                _updateInterval = 1;
            }

            _logger.InfoFormatted("Starting firmware update. {0} total frames to be sent.", _frames.Count);
            RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(0, FirmwareUpdateStatus.Updating));
            _currentFirmwareTry = 0;
            SendFirmware();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Raises an error in the event an exception occurs.
        /// </summary>
        /// <param name="error">The error.</param>
        private void RaiseError(Exception error)
        {
            lock (_lock)
            {
                _updateInProgress = false;
            }

            RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(error));
        }

        /// <summary>
        /// Raises the <see cref="UpdateStatusChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="FirmwareUpdateStatusChangedEventArgs" /> instance containing the event data.</param>
        private void RaiseUpdateStatusChanged(FirmwareUpdateStatusChangedEventArgs args)
        {
            var handler = UpdateStatusChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Sends the firmware.
        /// </summary>
        private void SendFirmware()
        {
            _currentFirmwareTry++;

            if (_currentFirmwareTry > DataRetryLimit)
            {
                // The message says three tries, but the real limit is DataRetryLimit.
                RaiseError(new FirmwareUpdateException("The firmware failed to update after three tries."));
                return;
            }

            _frames = _firmware.GetFrames();
            UpdateProgress(_frames.Count + 1);
            // If GetFrames returns an empty queue, this throws.
            _currentFrame = _frames.Dequeue();
            _currentFrameTry = 0;
            SendFrame();
        }

        /// <summary>
        /// Sends each frame.
        /// </summary>
        private void SendFrame()
        {
            var frameSent = false;
            _logger.InfoFormatted("Sending frame {0} of {1}: {0}", _totalFrames - _frames.Count - 1, _totalFrames);

            // Retries stop after DataRetryLimit failed sends. _currentFrameTry is not reset here,
            // so resends triggered by replies share the same budget.
            while (_currentFrameTry < DataRetryLimit && !frameSent)
            {
                _logger.InfoFormatted("Sending try {0}.", _currentFrameTry + 1);
                var result = CommandProcessor.Execute(() => _frameSendingFunction(_currentFrame), true);

                // A null result from Execute is taken as success.
                if (result == null)
                {
                    // The frame was sent successfully, so lets break the loop and send the next one
                    frameSent = true;
                }

                _currentFrameTry++;
            }

            if (!frameSent)
            {
                RaiseError(new FirmwareUpdateException("An error occurred while sending the firmware to the module."));
            }
        }

        /// <summary>
        /// Updates the progress.
        /// </summary>
        /// <param name="remainingFrames">The remaining frames.</param>
        private void UpdateProgress(int remainingFrames)
        {
            var sentFrames = _totalFrames - remainingFrames;

            // Updates are skipped unless the count of sent frames lands on the interval, which
            // limits how often the event fires.
            if (sentFrames % _updateInterval != 0)
            {
                return;
            }

            var percentage = (double) sentFrames / _totalFrames * 100;
            RaiseUpdateStatusChanged(new FirmwareUpdateStatusChangedEventArgs(percentage,
                FirmwareUpdateStatus.Updating));
        }
    }
}
