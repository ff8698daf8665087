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
    /// State that sets and monitors the user as the SCiO calculates the calibration wavelengths between the Level and 
    /// Align steps.
    /// </summary>
    /// <remarks>
    /// On transition, this state sets the <see cref="ScioCalibrationCommands.SelfTestStage" /> to 'step 5' and ignores
    /// the return - other than to check for a device exception or timeout.  Then it starts a
    /// <see cref="ManualTimeoutProvider" /> to limit the time the device has to compute the new calibration wavelengths.
    /// </remarks>
    public class Step6SetCoatedWhitePaper : ScioCalibrationState
    {
        private readonly ManualResetEvent _commandCompleted;
        private readonly ManualTimeoutProvider _timeout;
        private readonly ManualResetEvent _waitForResult;
        private IDeviceCommandResult _step5;
        private bool _dataIsPresent;

        public Step6SetCoatedWhitePaper(ScioCalibrationState previous)
            : base(previous)
        {
            Message = Resources.SCiOSelfTest_SetCoatedWhitePaperMessage;

            _timeout = new ManualTimeoutProvider();
            _waitForResult = new ManualResetEvent(false);
            _commandCompleted = new ManualResetEvent(false);
            _timeout.TimeoutOccurred += OnTimeout;
            H3.Commands.Calibration.SelfTestStep5.ValueChanged += OnStep5ResultChanged;
        }

        private void OnStep5ResultChanged(object sender, ValueChangedEventArgs<long?> valueChangedEventArgs)
        {
            // A missing flag counts as false.
            _dataIsPresent = H3.Commands.Scio.ResultDataPresent.Value.GetValueOrDefault();
            _waitForResult.Set();
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            _waitForResult.Set();
        }
        
        public override CalibrationStateTransition Transition()
        {
            _timeout.Start(3000);
            var setStep5 = H3.Commands.Calibration.SelfTestStage.SetValue(Devices.Commands.Scio.Calibration.SelfTestStep5);
            // _commandCompleted is only set on success, so the wait below also ends when the
            // timeout (or a result) sets _waitForResult.
            setStep5.CommandSucceeded(args => _commandCompleted.Set());

            WaitHandle.WaitAny(new WaitHandle[] { _commandCompleted, _waitForResult });

            if (!setStep5.CompletedSuccessfully)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_compute_wavelengths_and_make_it_ready_for_Level__Command_Timed_Out);
            }

            _waitForResult.WaitOne();
            if (_timeout.IsFinished)
            {
                return GenerateTimeoutTransition(3000);
            }

            if (!_dataIsPresent)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Couldnt_compute_wavelengths_and_make_it_ready_for_Level___No_Data);
            }
            
            int[] calibrationWavelengths = H3.Commands.Calibration.SelfTestCalibrationWavelengths.Value;
            if (calibrationWavelengths == null)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Failed_to_write_parameters_for_NIST_algorithm);
            }

            var validationException = ValidateWavelengths(calibrationWavelengths);
            if (validationException != null)
            {
                return new CalibrationStateTransition(Resources.SCiOSelfTest_Transition_Calibration_wavelength_are_inconsistent, validationException);
            }

            return new CalibrationStateTransition(new Step7WaitForAlign(this));
        }

        /// <summary>
        /// Returns null for strictly increasing wavelengths; otherwise lists each out-of-order
        /// pair. Example: {900, 950, 940} reports "[2]=940 &lt;= [1]=950". Empty or one-element
        /// arrays pass.
        /// </summary>
        private static Exception ValidateWavelengths(int[] wavelengths)
        {
            var messages = "";
            for (int i = 1; i < wavelengths.Length; i++)
            {
                if (wavelengths[i] <= wavelengths[i - 1])
                {
                    messages += string.Format("[{0}]={1} <= [{2}]={3} ", i, wavelengths[i], i - 1, wavelengths[i - 1]);
                }
            }

            if (messages.Length > 0)
            {
                return new InvalidOperationException("Calibration wavelengths in wrong order: " + messages);
            }

            return null;
        }
    }
}
