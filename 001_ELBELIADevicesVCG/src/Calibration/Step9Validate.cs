/*
 * Ends the SCiO self-test by waiting up to 7000 ms for the device's validate result. Whichever
 * comes first, the result change or the timeout, records any failure through SelfTestFailed and
 * calls FinalizeValidation, which unsubscribes both handlers and releases the blocked Transition.
 * Success leaves the message unchanged.
 */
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
    /// Final state for the calibration process.  Monitors the SCiO Pro as it transitions to "step 9".
    /// </summary>
    /// <remarks>
    /// On Transition, this state starts a <see cref="ManualTimeoutProvider" /> to limit the time the device has to pass
    /// this point.  A timeout, a missing result or an unsuccessful result is reported as a failed self test.
    /// </remarks>
    public class Step9Validate : ScioCalibrationState
    {
        private readonly ManualTimeoutProvider _timeout;
        private readonly ManualResetEvent _waitForResult;

        public Step9Validate(ScioCalibrationState previous)
            : base(previous)
        {
            Message = Resources.SCiOSelfTest_ValidateMessage;

            _timeout = new ManualTimeoutProvider();
            _waitForResult = new ManualResetEvent(false);
            _timeout.TimeoutOccurred += OnTimeout;

            // Subscribed in the constructor, so a result that changes before Transition starts the
            // timer is still caught and releases the wait immediately.
            H3.Commands.Calibration.SelfTestValidate.ValueChanged += Validate_ValueChangedResult;
        }

        /// <summary>
        /// A timeout is a self-test failure, recorded in the message and the log.
        /// </summary>
        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            SelfTestFailed(Resources.SCiOSelfTest_Transition_Timeout_waiting_for_validation);
            FinalizeValidation();
        }

        private void Validate_ValueChangedResult(object sender, ValueChangedEventArgs<long?> eventArgs)
        {
            // A null value counts as failure; a value other than SelfTestSuccess fails with a
            // description looked up by GetDescription; success changes nothing before finalizing.
            if (eventArgs.NewValue == null)
            {
                SelfTestFailed(Resources.SCiOSelfTest_Transition_Unable_to_retrieve_self_test_result);
            }
            else if (eventArgs.NewValue.Value != Devices.Commands.Scio.Calibration.SelfTestSuccess)
            {
                string reason = GetDescription(eventArgs);
                SelfTestFailed(Resources.SCiOSelfTest_Transition_Calibration_failed_ + " - " + reason);
            }

            FinalizeValidation();
        }

        /// <summary>
        /// Unsubscribing both handlers before releasing the wait stops a later timeout or result
        /// change from reaching this state.
        /// </summary>
        private void FinalizeValidation()
        {
            _timeout.TimeoutOccurred -= OnTimeout;
            H3.Commands.Calibration.SelfTestValidate.ValueChanged -= Validate_ValueChangedResult;
            _waitForResult.Set();
        }

        /// <summary>
        /// Blocks until FinalizeValidation runs and returns null in every case; the outcome reaches
        /// the user only through Message.
        /// </summary>
        public override CalibrationStateTransition Transition()
        {
            _timeout.Start(7000);
            _waitForResult.WaitOne();
            {
                return null;
            }
        }

        /// <summary>
        /// Codes 6000 through 6007 each map to their own description resource; any other value,
        /// null included, gets the unknown description.
        /// </summary>
        private static string GetDescription(ValueChangedEventArgs<long?> eventArgs)
        {
            switch (eventArgs.NewValue)
            {
                case 6000:
                    return Resources.SCiOSelfTest_Descriptions_6000;
                case 6001:
                    return Resources.SCiOSelfTest_Descriptions_6001;
                case 6002:
                    return Resources.SCiOSelfTest_Descriptions_6002;
                case 6003:
                    return Resources.SCiOSelfTest_Descriptions_6003;
                case 6004:
                    return Resources.SCiOSelfTest_Descriptions_6004;
                case 6005:
                    return Resources.SCiOSelfTest_Descriptions_6005;
                case 6006:
                    return Resources.SCiOSelfTest_Descriptions_6006;
                case 6007:
                    return Resources.SCiOSelfTest_Descriptions_6007;
                default:
                    return Resources.SCiOSelfTest_Descriptions_Unknown;
            }
        }
    }
}
