namespace ELBELIA.Devices.VCG.Emulator.H2
{
    using JS.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides a base type for calibrator types.
    /// </summary>
    public abstract class Calibrator : CommandProcessor<byte[]>
    {
        /// <summary>
        /// Indicates to abort in response to a <see cref="CalibrationState"/> or <see cref="CalibrationStatus"/>
        /// change event.
        /// </summary>
        protected const byte CommandAbort = 0xFF;

        /// <summary>
        /// Indicates that the active calibrator is in the aborted state.
        /// </summary>
        protected const byte StateAborted = 0xFF;

        /// <summary>
        /// Indicates that the calibrator has reported a successful operation.
        /// </summary>
        protected const byte StatusSuccess = 0x00;

        private byte _calibrationState;
        private byte _calibrationStatus;

        /// <inheritdoc />
        protected Calibrator(EmulatedGatewayModule gateway)
        {
            Gateway = gateway;
        }

        /// <summary>
        /// Gets the calibration mode.
        /// </summary>
        /// <value>
        /// The calibration mode.
        /// </value>
        public abstract CalibrationMode CalibrationMode { get; }

        /// <summary>
        /// Gets or sets the calibration state provided in the 'calibration state' calibration response message.
        /// </summary>
        /// <value>
        /// The calibration state.
        /// </value>
        /// <remarks>All values except for the reserved abort state value are permitted.</remarks>
        public byte CalibrationState
        {
            get => _calibrationState;
            set
            {
                // Handlers fire only on a real change; assigning the current value again raises
                // nothing.
                if (_calibrationState == value)
                {
                    return;
                }

                var oldValue = _calibrationState;
                _calibrationState = value;
                // Raised synchronously on the thread doing the assignment, so a slow handler
                // delays that thread.
                CalibrationStateChanged?.Invoke(this, new ValueChangedEventArgs<byte>(value, oldValue));
            }
        }

        /// <summary>
        /// Gets or sets the calibration status provided in the 'calibration status' calibration response message.
        /// </summary>
        /// <value>
        /// The calibration status.
        /// </value>
        /// <remarks>All values except for the reserved success state value are permitted.</remarks>
        public byte CalibrationStatus
        {
            get => _calibrationStatus;
            set
            {
                if (_calibrationStatus == value)
                {
                    return;
                }

                var oldValue = _calibrationStatus;
                _calibrationStatus = value;
                CalibrationStatusChanged?.Invoke(this, new ValueChangedEventArgs<byte>(value, oldValue));
            }
        }

        /// <summary>
        /// Occurs when calibration state changes, such as <see cref="StateAborted"/>.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<byte>> CalibrationStateChanged;

        /// <summary>
        /// Occurs when calibration status changes, such as <see cref="StatusSuccess"/>.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<byte>> CalibrationStatusChanged;

        /// <summary>
        /// Gets the gateway.
        /// </summary>
        protected EmulatedGatewayModule Gateway { get; }

        /// <summary>
        /// Waits for the specified command byte, ignoring any other inbound commands.
        /// </summary>
        /// <param name="commandByte">The command byte.</param>
        /// <returns>The inbound payload.</returns>
        protected byte[] ExpectCommand(byte commandByte)
        {
            byte[] commandBytes;
            do
            {
                // Byte 1 of each payload is the command byte, so every inbound payload must hold
                // at least two bytes. Payloads that do not match are consumed and dropped, not
                // requeued.
                commandBytes = WaitCommand();
            }
            while (commandBytes[1] != commandByte);

            return commandBytes;
        }

        /// <summary>
        /// Waits for any of the specified command bytes, ignoring any other inbound commands.
        /// </summary>
        /// <param name="commandBytes">The command bytes.</param>
        /// <returns>The inbound payload.</returns>
        protected byte[] ExpectCommand(IEnumerable<byte> commandBytes)
        {
            byte[] commandBytesOut;
            do
            {
                commandBytesOut = WaitCommand();
            }
            while (!commandBytes.Contains(commandBytesOut[1]));

            return commandBytesOut;
        }

        /// <summary>
        /// Waits for the specified command byte or the abort state, throwing an exception in response to receiving an
        /// abort state.
        /// </summary>
        /// <param name="commandByte">The command byte.</param>
        /// <returns>The inbound payload.</returns>
        protected byte[] WaitCommandOrAbort(byte commandByte)
        {
            var commandBytes = ExpectCommand(new[] { commandByte, CommandAbort });
            // Only an abort gets special handling here, because ExpectCommand has already dropped
            // every command other than commandByte and abort.
            if (commandBytes[1] == CommandAbort)
            {
                Abort();
                throw new Exception();
            }

            return commandBytes;
        }

        /// <summary>
        /// Waits for the next command, throwing an exception in response to receiving an abort state.
        /// </summary>
        /// <returns>The inbound payload.</returns>
        protected byte[] WaitCommandOrAbort()
        {
            var commandBytes = WaitCommand();
            // Unlike the overload above, any command other than abort is returned, so the caller
            // must dispatch on byte 1 itself.
            if (commandBytes[1] == CommandAbort)
            {
                Abort();
                throw new Exception();
            }

            return commandBytes;
        }

        /// <summary>
        /// Indicates that an abort operation must be performed.
        /// </summary>
        protected virtual void Abort()
        {
            // The aborted state is published before Stop, so CalibrationStateChanged handlers see
            // it while the gateway still holds this calibrator as active.
            CalibrationState = StateAborted;
            Stop();
            Gateway.ActiveCalibrator = null;
        }

        /// <summary>
        /// Completes this calibration.
        /// </summary>
        protected virtual void CompleteCalibration()
        {
            Stop();
            Gateway.ActiveCalibrator = null;
        }
    }
}
