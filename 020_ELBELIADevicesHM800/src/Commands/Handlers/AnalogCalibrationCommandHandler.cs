/*
 * Interprets replies for the analog weight calibrator. One- and two-byte packets carry a
 * calibration step status, with an optional error code. Five-byte packets carry a status byte and
 * then a little-endian float reading. The base class Parse and HandleError pass in the
 * calibrator's command executor as the finalizer, so AnalogSettingsGet and
 * AnalogAccelerometerRecalStep are completed on that executor. Both methods here report true on
 * every path.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Handler for analog calibration events.
    /// </summary>
    public class AnalogCalibrationCommandHandler : CalibrationReplyCommandHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogCalibrationCommandHandler" /> class.
        /// </summary>
        /// <param name="calibrator">The calibrator module.</param>
        public AnalogCalibrationCommandHandler(AnalogWeightCalibrator calibrator)
            : base(calibrator)
        {
        }

        /// <inheritdoc />
        protected override bool HandleErrorInternal(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // Any error fails both commands this handler can complete, the settings read and the
            // recalibration step, with the same exception.
            commandFinalizer.Finalize(AnalogPackets.Commands.AnalogSettingsGet, error);
            commandFinalizer.Finalize(AnalogPackets.Commands.AnalogAccelerometerRecalStep, error);
            return true;
        }

        /// <inheritdoc />
        protected override bool ParseDataInternal(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A null packet is ignored and nothing is finalized, so any pending commands stay
            // open.
            if (data == null)
            {
                return true;
            }

            // CalibrationReplyLength is 2, so this accepts a status byte alone (length 1) or a
            // status byte plus an error code (length 2). This range does not overlap the five-byte
            // voltage length, so at most one branch runs. Any other length, including 0, is
            // dropped.
            if (data.Length == CalibrationReplyLength - 1 || data.Length == CalibrationReplyLength)
            {
                ParseCalibrationStatus(data, commandFinalizer);
            }

            // The return value of ParseDataReply is not used, so a five-byte packet whose status
            // is not one of the three load-cell weights or the slope-and-motion voltage is dropped
            // without any effect.
            if (data.Length == VoltageReplyLength)
            {
                ParseDataReply(data);
            }

            return true;
        }

        private void ParseCalibrationStatus(byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            var status = data[0];

            // these are all the successful statuses
            switch (status)
            {
                // Each success status completes only AnalogSettingsGet and leaves the
                // recalibration step command pending.
                case EmptyCompleteStatus:
                case FirstWeightCompleteStatus:
                case SecondWeightCompleteStatus:
                case WeightValuesStoredStatus:
                case AccelerometerCompleteStatus:
                case AccelerometerSettingsStoredStatus:
                case ThirdWeightCompleteStatus:
                    commandFinalizer.Finalize(AnalogPackets.Commands.AnalogSettingsGet);
                    return;
                // Only the aborted status (0x08) goes on to fail the settings read.
                case CalibrationAbortedStatus:
                    break;
                default:
                    // if the status is kind of anything else, return
                    return;
            }

            // is there is a status error with it
            if (data.Length == CalibrationReplyLength)
            {
                // For example, {0x08, 0x04} maps 0x04 to LoadCellsUnstableError, so
                // AnalogSettingsGet fails with the load-cells-did-not-stabilize exception.
                var errorCode = data[1];
                commandFinalizer.Finalize(AnalogPackets.Commands.AnalogSettingsGet, GetExceptionForErrorCode(errorCode));
            }
            else
            {
                // Code 0 matches no case in GetExceptionForErrorCode, so a one-byte abort reports
                // the unknown-error exception.
                commandFinalizer.Finalize(AnalogPackets.Commands.AnalogSettingsGet, GetExceptionForErrorCode(0));
            }

            // After an abort, the recalibration step is completed without an error, while the
            // settings read carries the failure.
            commandFinalizer.Finalize(AnalogPackets.Commands.AnalogAccelerometerRecalStep);
        }
    }
}
