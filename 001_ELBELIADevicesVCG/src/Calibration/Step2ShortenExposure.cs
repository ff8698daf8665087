using System;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using ScioCalibrationCommands = ELBELIA.Devices.Commands.Scio.Calibration;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// Instructs the user to remove the calibration caps from the SCiO spectrometer's lens.  See remarks.
    /// </summary>
    /// <remarks>
    /// On transition, this class checks the result of the step 1 self test against the data in the read-only
    /// expected-result property.  If they match but the exposure time is below the threshold, the exposure
    /// time is shortened via the <see cref="ScioCalibrationCommands.ExposureTime" /> property and the
    /// <see cref="ScioCalibrationCommands.SelfTestStage" /> property is set to "step 2".
    /// </remarks>
    public class Step2ShortenExposure : ScioCalibrationState
    {
        private readonly ManualTimeoutProvider _timeout;
        private readonly ManualResetEvent _waitForResult;
        private long? _step1Result;

        public Step2ShortenExposure(ScioCalibrationState previous)
            : base(previous)
        {
            _timeout = new ManualTimeoutProvider();
            _waitForResult = new ManualResetEvent(false);
            Message = Resources.SCiOSelfTest_RemoveCapsMessage;
            _timeout.TimeoutOccurred += OnTimeout;
            // Subscribed in the constructor, so a result that arrives before Transition runs is
            // still captured.
            H3.Commands.Calibration.SelfTestStep1Result.ValueChanged += OnSelfTestStage1ResultChangedResult;
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            _waitForResult.Set();
        }

        private void OnSelfTestStage1ResultChangedResult(object sender, ValueChangedEventArgs<long?> valueChangedEventArgs)
        {
            _step1Result = valueChangedEventArgs.NewValue;
            _waitForResult.Set();
        }

        public override CalibrationStateTransition Transition()
        {
            _timeout.Start(60000);
            var result = new CalibrationStateTransition(new Step4SetLevel(this));

            // Loops because the event also fires on a timeout or a null result; only a non-null
            // result or the timer ends the wait.
            while (_step1Result == null)
            {
                _waitForResult.WaitOne();
                if (_timeout.IsFinished)
                {
                    return GenerateTimeoutTransition<Step2ShortenExposure>(60000);
                }
            }

            // A null expected value never equals a result here, so that case counts as a failed
            // step 1.
            if (_step1Result != H3.Commands.Calibration.SelfTestStep1Expected.Value)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_1_Step_1_failed, _step1Result);
            }

            var exposureTime = H3.Commands.Calibration.ExposureTime.Value;
            if (!exposureTime.HasValue)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_process_spectral_data___Missing_Exposure_Time);
            }

            // Below 57 the light source is judged faulty; 57 to 81 leads to a retry with a shorter
            // exposure; 82 and up goes straight to Step4SetLevel.
            if (exposureTime < 57)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Nonfunctional_internal_light_source___SCiO_Not_ready_to_use_, _step1Result);
            }

            if (exposureTime < 82)
            {
                result = ShortenExposureTimeAndRetryStep1();
            }

            return result;
        }

        /// <summary>
        /// Sets exposure to 40, then self-test stage 2, and restarts from Step1RemoveAirlines.
        /// Either command failing within 1000 ms ends with a failure.
        /// </summary>
        private CalibrationStateTransition ShortenExposureTimeAndRetryStep1()
        {
            const int exposureTime = 40;

            //The calibration will continue to use the old exposure time until we set the self test state to step 2
            var setExposure = H3.Commands.Scio.ExposureTime.SetValue((ushort)exposureTime);
            if (CommandHandler.WaitOnResult(setExposure, true, 1000) != CommandHandlerWaitResult.None || !setExposure.CompletedSuccessfully)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Failed_to_set_Exposure_Time,
                    setExposure.Exception ?? new TimeoutException(Resources.CommandTimedOut));
            }

            var setStep2 = H3.Commands.Calibration.SelfTestStage.SetValue(Devices.Commands.Scio.Calibration.SelfTestStep2);
            if (CommandHandler.WaitOnResult(setStep2, true, 1000) != CommandHandlerWaitResult.None || !setStep2.CompletedSuccessfully)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Failed_to_enter_self_test_step_2__Starting_over_,
                    setStep2.Exception ?? new TimeoutException(Resources.CommandTimedOut));
            }

            return new CalibrationStateTransition(new Step1RemoveAirlines(this));
        }
    }
}
