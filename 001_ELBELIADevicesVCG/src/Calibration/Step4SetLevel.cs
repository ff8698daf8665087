/*
 * Moves the SCiO self-test to step 3 and judges the device's response against exposure and data
 * checks before allowing the coated-white-paper step. Transition starts a 3000 ms timer, sets
 * SelfTestStage and blocks until that command's Completed event fires. It then blocks until either
 * the step 2 result changes or the timer fires. The result-change handler snapshots the
 * correct-exposure and data-present flags, and Transition checks them together with the current
 * exposure time.
 */
using System;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using ScioCalibrationCommands = ELBELIA.Devices.Commands.Scio.Calibration;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// State that sets the SCiO to the next stage of calibration and monitors its computations.
    /// </summary>
    /// <remarks>
    /// On transition, this class sets the <see cref="ScioCalibrationCommands.SelfTestStage" /> property to
    /// "step 3" and starts a <see cref="ManualTimeoutProvider" /> to limit the time the device has to compute the new
    /// exposure time.
    /// </remarks>
    public class Step4SetLevel : ScioCalibrationState
    {
        private readonly ManualResetEvent _commandCompleted;
        private readonly ManualResetEvent _waitForResult;

        private readonly ManualTimeoutProvider _timeout;
        private IDeviceCommandResult _stage2Step;
        /// <summary>
        /// Snapshots taken in the result handler; a null device value counts as false.
        /// </summary>
        private bool _exposureTimeCorrect;
        private bool _dataIsPresent;

        public Step4SetLevel(ScioCalibrationState previous) : base(previous)
        {
            Message = Resources.SCiOSelfTest_SetLevelMessage;
            _timeout = new ManualTimeoutProvider();
            _waitForResult = new ManualResetEvent(false);
            _commandCompleted = new ManualResetEvent(false);
            _timeout.TimeoutOccurred += OnTimeout;
            H3.Commands.Calibration.SelfTestStep2Result.ValueChanged += OnStep2ResultChanged;
        }

        private void OnStep2ResultChanged(object sender, ValueChangedEventArgs<long?> valueChangedEventArgs)
        {
            _exposureTimeCorrect = H3.Commands.Scio.ResultCorrectExposureTime.Value ?? false;
            _dataIsPresent = H3.Commands.Scio.ResultDataPresent.Value ?? false;
            _waitForResult.Set();
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            _waitForResult.Set();
        }

        public override CalibrationStateTransition Transition()
        {
            // The 3000 ms budget starts before the command is sent, so its clock covers both the
            // command round-trip and the device's computation.
            _timeout.Start(3000);
            var changeState = H3.Commands.Calibration.SelfTestStage.SetValue(Devices.Commands.Scio.Calibration.SelfTestStep3);
            changeState.Completed += OnTransitionCommandComplete;
            // Waits, with no limit of its own, for the Completed handler; a failed command is then
            // reported with a TimeoutException.
            _commandCompleted.WaitOne();
            
            if (!changeState.CompletedSuccessfully)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_process_spectral_data_and_make_it_ready_for_Level, new TimeoutException(Resources.CommandTimedOut));
            }

            _waitForResult.WaitOne();
            // IsFinished tells a timer wake-up from a result wake-up; if the result arrived first,
            // the snapshots taken in the handler are used.
            if (_timeout.IsFinished)
            {
                return GenerateTimeoutTransition<Step4SetLevel>(3000);
            }

            ushort? exposureTime = H3.Commands.Scio.ExposureTime.Value;

            if (!exposureTime.HasValue)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_process_spectral_data_and_make_it_ready_for_Level___Missing_Exposure_Time);
            }

            if (!_exposureTimeCorrect)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Nonfunctional_internal_light_source__Not_ready_to_use);
            }

            if (!_dataIsPresent)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_process_spectral_data_and_make_it_ready_for_Level___No_Data);
            }

            // Checks run in order: exposure present, exposure flag, data flag, then a floor of 82;
            // e.g. 81 fails with the temperature message while 82 moves on to
            // Step6SetCoatedWhitePaper.
            if (exposureTime < 82)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Sensed_intensity_depends_on_temperature__Does_not_meet_NIST_criteria);
            }

            return new CalibrationStateTransition(new Step6SetCoatedWhitePaper(this));
        }

        /// <summary>
        /// Marks this state as having completed its command through HasBeenTransitioned and
        /// releases the first wait in Transition.
        /// </summary>
        private void OnTransitionCommandComplete(object sender, CommandEventArgs commandEventArgs)
        {
            HasBeenTransitioned = true;
            _stage2Step = commandEventArgs.Result;
            _commandCompleted.Set();
        }
    }
}
