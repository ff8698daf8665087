using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handler for calibration events.
    /// </summary>
    public abstract class CalibrationReplyCommandHandler : IModuleCommandReplyHandler
    {
        // calibration status codes
        /// <summary>
        /// Represents an abort command error.
        /// </summary>
        protected const int AbortCommandError = 0x02;

        /// <summary>
        /// Represents an <see cref="WeighTestStep.Accelerometer"/> step completing for mode one.
        /// </summary>
        protected const int AccelerometerCompleteStatus = 0x06;

        /// <summary>
        /// Represents an <see cref="WeighTestStep.Accelerometer"/> step completing for mode two.
        /// </summary>
        protected const int AccelerometerSettingsStoredStatus = 0x07;

        /// <summary>
        /// Represents an accelerometer instability error in the weigh test.
        /// </summary>
        protected const int AccelerometerUnstableError = 0x0B;

        /// <summary>
        /// Represents an aborted calibration step.
        /// </summary>
        protected const int CalibrationAbortedStatus = 0x08;

        /// <summary>
        /// The length of the calibration status data packet.
        /// </summary>
        protected const int CalibrationReplyLength = 2;

        /// <summary>
        /// Represents a completed <see cref="WeighTestStep.Empty"/> step.
        /// </summary>
        protected const int EmptyCompleteStatus = 0x01;

        /// <summary>
        /// Represents a completed <see cref="WeighTestStep.FirstWeight"/> step.
        /// </summary>
        protected const int FirstWeightCompleteStatus = 0x02;

        /// <summary>
        /// Represents a invalid command error.
        /// </summary>
        protected const int InvalidCommandError = 0x01;

        /// <summary>
        /// Reply for the weight in load cell 1.
        /// </summary>
        protected const int LoadCell1WeightStatus = 0x15;

        /// <summary>
        /// Reply for the weight in load cell 2.
        /// </summary>
        protected const int LoadCell2WeightStatus = 0x16;

        /// <summary>
        /// Reply for the weight in load cell 3.
        /// </summary>
        protected const int LoadCell3WeightStatus = 0x17;

        /// <summary>
        /// Represents a load cell instability error in the weigh test.
        /// </summary>
        protected const int LoadCellsUnstableError = 0x04;

        /// <summary>
        /// Represents a minimum weight change error in the weigh test.
        /// </summary>
        protected const int MinimumWeightChangeError = 0x06;

        /// <summary>
        /// Represents a minimum weight error in the weigh test.
        /// </summary>
        protected const int MinimumWeightError = 0x05;

        /// <summary>
        /// Represents a <see cref="WeighTestStep.SecondWeight"/> step completing for mode one.
        /// </summary>
        protected const int SecondWeightCompleteStatus = 0x03;

        /// <summary>
        /// Reply for the slope and motion voltage status.
        /// </summary>
        protected const int SlopeAndMotionVoltageStatus = 0x1C;

        /// <summary>
        /// Represents a <see cref="WeighTestStep.ThirdWeight"/> step completing for mode two.
        /// </summary>
        protected const int ThirdWeightCompleteStatus = 0x05;

        /// <summary>
        /// Represents a timed out waiting for command error.
        /// </summary>
        protected const int TimedOutWaitingForCommandError = 0x03;

        /// <summary>
        /// The length of the voltage data packet.
        /// </summary>
        protected const int VoltageReplyLength = 5;

        /// <summary>
        /// Represents a stored <see cref="WeighTestStep.Settings"/> step completing for mode one.
        /// </summary>
        protected const int WeightValuesStoredStatus = 0x04;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationReplyCommandHandler" /> class.
        /// </summary>
        /// <param name="calibrator">The calibrator module.</param>
        protected CalibrationReplyCommandHandler(WeightCalibrator calibrator)
        {
            // A null calibrator is rejected here because every reply path dereferences it.
            if (calibrator == null)
            {
                throw new ArgumentNullException("calibrator");
            }

            Calibrator = calibrator;
        }

        /// <summary>
        /// Gets the calibrator module.
        /// </summary>
        protected WeightCalibrator Calibrator { get; private set; }

        /// <summary>
        /// Handles a module command error.
        /// </summary>
        /// <param name="error">An <see cref="Exception"/> that represents the command error.</param>
        /// <param name="commandFinalizer">A command finalizer.</param>
        /// <returns>
        /// True to finalize the command; otherwise, false.
        /// </returns>
        public bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The finalizer passed in is ignored, and the calibrator's own command executor is
            // used instead.
            return HandleErrorInternal(error, Calibrator.CommandExecutor);
        }

        /// <summary>
        /// Parses data for module responses.
        /// </summary>
        /// <param name="unsolicited">True if the packet is unsolicited; otherwise, false.</param>
        /// <param name="data">The data to parse.</param>
        /// <param name="commandFinalizer">A command finalizer.</param>
        /// <returns>
        /// True to finalize the command; otherwise, false.
        /// </returns>
        /// <remarks>
        /// Use <paramref name="unsolicited"/> to distinquish between a solicited and unsolicited packet. Call <see cref="IModuleCommandFinalizer.Finalize(int, Exception)"/> or
        /// <see cref="IModuleCommandFinalizer.Finalize(int[])"/> to end processing of the specified command.
        /// </remarks>
        public bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // The calibrator's executor is used here too, so commands are finalized through the
            // calibrator rather than through the caller's finalizer.
            return ParseDataInternal(unsolicited, data, Calibrator.CommandExecutor);
        }

        /// <summary>
        /// Gets an exception for the receive error code.
        /// </summary>
        /// <param name="errorCode">A byte specifying an error code.</param>
        /// <returns>An exception that corresponds to the specified error code.</returns>
        protected Exception GetExceptionForErrorCode(byte errorCode)
        {
            // These error codes share their values with the status codes, so they must only be
            // looked up from the error byte, never from the status byte.
            switch (errorCode)
            {
                case InvalidCommandError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_The_command_was_invalid_or_out_of_sequence_);
                case AbortCommandError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_The_command_was_aborted_);
                case TimedOutWaitingForCommandError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_Timed_out_waiting_for_the_next_command_);
                case LoadCellsUnstableError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_The_load_cells_did_not_stabilize_);
                case MinimumWeightError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_Weight_too_small_or_not_detected_);
                case MinimumWeightChangeError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_Weight_change_from_side_to_side_was_not_sufficient_);
                case AccelerometerUnstableError:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_The_accelerometer_did_not_stabilize_);
                // Any code not listed, including 0, maps to the unknown-error exception.
                default:
                    return new DeviceCommandException(Resource.WeightCalibrator_GetExceptionForErrorCode_An_unknown_error_occurred_);
            }
        }

        /// <summary>
        /// Parses the data reply.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns><c>True</c> if the reply was parsed; otherwise, <c>false</c>.</returns>
        protected bool ParseDataReply(byte[] data)
        {
            // The caller must supply at least 5 bytes: a status byte followed by a little-endian
            // float at offset 1.
            var status = data[0];
            var value = EndianAwareBitConverter.ToSingle(data, 1, Endianness.Little);

            switch (status)
            {
                case LoadCell1WeightStatus:
                    Calibrator.LoadCell1Weight = value;
                    return true;
                case LoadCell2WeightStatus:
                    Calibrator.LoadCell2Weight = value;
                    return true;
                case LoadCell3WeightStatus:
                    Calibrator.LoadCell3Weight = value;
                    return true;
                case SlopeAndMotionVoltageStatus:
                    Calibrator.SlopeAndMotionVoltage = value;
                    return true;
            }

            // Statuses not listed leave the calibrator unchanged, and the method returns false.
            return false;
        }

        /// <summary>
        /// Handles a module command error.
        /// </summary>
        /// <param name="error">An <see cref="Exception"/> that represents the command error.</param>
        /// <param name="commandFinalizer">A command finalizer.</param>
        /// <returns><c>True</c> to finalize the command; otherwise, <c>false</c>.</returns>
        protected abstract bool HandleErrorInternal(Exception error, IModuleCommandFinalizer commandFinalizer);

        /// <summary>
        /// Parses data for module responses.
        /// </summary>
        /// <param name="unsolicited">True if the packet is unsolicited; otherwise, false.</param>
        /// <param name="data">The data to parse.</param>
        /// <param name="commandFinalizer">A command finalizer.</param>
        /// <returns><c>True</c> to finalize the command; otherwise, <c>false</c>.</returns>
        /// <remarks>
        /// Use <paramref name="unsolicited"/> to distinquish between a solicited and unsolicited packet. Call <see cref="IModuleCommandFinalizer.Finalize(int, Exception)"/> or
        /// <see cref="IModuleCommandFinalizer.Finalize(int[])"/> to end processing of the specified command.
        /// </remarks>
        protected abstract bool ParseDataInternal(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer);
    }
}
