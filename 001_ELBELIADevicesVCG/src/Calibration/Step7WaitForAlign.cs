using System;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands.Scio;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using ScioCalibrationCommands = ELBELIA.Devices.Commands.Scio.Calibration;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// State that waits for the SCiO Pro to transition to "step 7" on its own - this is probably because it processed
    /// the data needed for the Align process.
    /// </summary>
    /// <remarks>
    /// On transition, this state starts a <see cref="ManualTimeoutProvider" /> to limit the time the device has to pass
    /// this point.
    /// </remarks>
    public class Step7WaitForAlign : ScioCalibrationState
    {
        private readonly ManualTimeoutProvider _timeout;
        private readonly ManualResetEvent _waitForResult;

        public Step7WaitForAlign(ScioCalibrationState previous)
            : base(previous)
        {
            Message = Resources.SCiOSelfTest_WaitingForAlignMessage;

            _timeout = new ManualTimeoutProvider();
            _waitForResult = new ManualResetEvent(false);

            _timeout.TimeoutOccurred += OnTimeout;
            H3.Commands.Calibration.SelfTestBeginAlign.ValueChanged += OnBeginAlignValueChanged;
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            _waitForResult.Set();
        }

        private void OnBeginAlignValueChanged(object sender, ValueChangedEventArgs<long?> eventArgs)
        {
            _waitForResult.Set();
        }

        public override CalibrationStateTransition Transition()
        {
            _timeout.Start(7000);
            _waitForResult.WaitOne();
            if (_timeout.IsFinished)
            {
                return GenerateTimeoutTransition<Step7WaitForAlign>(7000);
            }
            
            // Any change wakes the wait, including a change to null, so null is checked here.
            if (H3.Commands.Calibration.SelfTestBeginAlign.Value == null)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Unable_to_retrieve_wavelengths_for_Align);
            }

            return new CalibrationStateTransition(new Step8Align(this));
        }

    }
}
