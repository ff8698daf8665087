using System;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;
using ScioCalibrationCommands = ELBELIA.Devices.Commands.Scio.Calibration;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// State that waits on the SCiO Pro to transition to "step 8" on its own - this is probably because it processed the
    /// data needed for the Validate process.
    /// </summary>
    /// <remarks>
    /// On transition, this state starts a <see cref="ManualTimeoutProvider" /> to limit the time the device has to get
    /// to this state. It also checks that the 1450Nm align peak intensity has been set to a value, as required for a
    /// successful Validation.
    /// </remarks>
    public class Step8Align : ScioCalibrationState
    {
        private readonly ManualTimeoutProvider _timeout;
        private readonly ManualResetEvent _waitForResult;

        public Step8Align(ScioCalibrationState previous)
            : base(previous)
        {
            Message = Resources.SCiOSelfTest_AlignMessage;

            _timeout = new ManualTimeoutProvider();
            _waitForResult = new ManualResetEvent(false);
            _timeout.TimeoutOccurred += OnTimeout;
            H3.Commands.Calibration.SelfTestEndAlign.ValueChanged += OnSelfTestEndAlignValueChanged;
        }

        private void OnSelfTestEndAlignValueChanged(object sender, ValueChangedEventArgs<long?> eventArgs)
        {
            _waitForResult.Set();
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            _waitForResult.Set();
        }

        public override CalibrationStateTransition Transition()
        {
            _timeout.Start(7000);
            _waitForResult.WaitOne();
            if (_timeout.IsFinished)
            {
                return GenerateTimeoutTransition<Step8Align>(7000);
            }

            if (H3.Commands.Scio.AlignPeakIntensity1450.Value == null)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_compute_parameters_for_alignment__No_Data);
            }

            return new CalibrationStateTransition(new Step9Validate(this));
        }
    }
}
