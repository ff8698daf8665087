/*
 * Runs an analog weight and accelerometer calibration one step at a time through an analog command
 * executor, holding the executor's Gate lock for each request. The step that has been sent is
 * remembered until the executor raises a completion or failure for command key 0x16, which is the
 * key that clears it. While a step is pending, a request for a different step is not sent; it
 * returns a result that is already completed with an error naming the step being awaited. No order
 * between steps is enforced: any step may start when none is pending, and AbortCalibration is
 * never blocked.
 */
using System;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    public class AnalogWeightCalibrator : WeightCalibrator
    {
        private readonly AnalogCommandExecutor _analogCommandExecutor;
        /// <summary>
        /// Null means no step is pending; otherwise it holds the step last sent, until a completion
        /// or failure for key 0x16 clears it.
        /// </summary>
        private AnalogWeightCalibrationStep? _currentStep;

        public AnalogWeightCalibrator(AnalogCommandExecutor analogCommandExecutor, IDeviceLogger logger)
            : base(analogCommandExecutor, logger)
        {
            if (analogCommandExecutor == null)
            {
                throw new ArgumentNullException("analogCommandExecutor");
            }
            _analogCommandExecutor = analogCommandExecutor;
            // These subscriptions are the only place where the pending step is cleared, so a step
            // stays pending until the executor reports on key 0x16.
            CommandExecutor.CommandFailed += WhenCommandFails;
            CommandExecutor.CommandCompleted += WhenCommandCompletes;
        }

        private void WhenCommandFails(object sender, ELBELIA.Devices.Commands.CommandFailedEventArgs<int> e)
        {
            // Events for any other command key leave the pending step unchanged.
            if (e.CommandKey == 0x16)
            {
                _currentStep = null;
            }
        }
        private void WhenCommandCompletes(object sender, ELBELIA.Devices.Commands.CommandEventArgs<int> e)
        {
            if (e.CommandKey == 0x16)
            {
                _currentStep = null;
            }
        }

        #region AnalogWeightCalibrationMethods
        /// <summary>
        /// Abort is sent whatever step is pending and does not clear _currentStep itself; the step
        /// clears only when the executor reports on key 0x16.
        /// </summary>
        public override IDeviceCommandResult AbortCalibration(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                return _analogCommandExecutor.AbortCalibration(callback);
            }
        }

        public override IDeviceCommandResult CalibrateAccelerometer(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                // Asking again for the step already pending is allowed and sends it again. For
                // example, with FirstSideCalibrate pending, this call returns a result with the
                // "waiting for side 1" error, the pending step stays as it is, and nothing is
                // sent.
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.CalibrateAccelerometer)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    // The result is completed at once with the error and marked synchronous, so
                    // the caller's callback is not involved and the executor is never called.
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    // The step is recorded before the command is sent, so a completion raised
                    // during the call clears it and does not leave it stale.
                    _currentStep = AnalogWeightCalibrationStep.CalibrateAccelerometer;
                    return _analogCommandExecutor.CalibrateAccelerometer(callback);
                }
            }
        }

        public override IDeviceCommandResult SaveAccelerometerCalibrationSettings(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.AccelerometerFinish)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    _currentStep = AnalogWeightCalibrationStep.AccelerometerFinish;
                    return _analogCommandExecutor.SaveAccelerometerCalibrationSettings(callback);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as the accelerometer step, guarding the empty-bucket step with
        /// its own error.
        /// </summary>
        public IDeviceCommandResult CalibrateEmptyBucket(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.EmptyBucketCalibrate)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    _currentStep = AnalogWeightCalibrationStep.EmptyBucketCalibrate;
                    return _analogCommandExecutor.CalibrateEmptyBucket(callback);
                }
            }
        }

        /// <summary>
        /// The three side steps each follow this same pattern with their own step value; which step
        /// may follow another is not checked here.
        /// </summary>
        public IDeviceCommandResult CalibrateFirstSide(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.FirstSideCalibrate)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    _currentStep = AnalogWeightCalibrationStep.FirstSideCalibrate;
                    return _analogCommandExecutor.CalibrateFirstSide(callback);
                }
            }
        }

        public IDeviceCommandResult CalibrateSecondSide(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.SecondSideCalibrate)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    _currentStep = AnalogWeightCalibrationStep.SecondSideCalibrate;
                    return _analogCommandExecutor.CalibrateSecondSide(callback);
                }
            }
        }

        public IDeviceCommandResult CalibrateThirdSide(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.ThirdSideCalibrate)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    _currentStep = AnalogWeightCalibrationStep.ThirdSideCalibrate;
                    return _analogCommandExecutor.CalibrateThirdSide(callback);
                }
            }
        }

        /// <summary>
        /// Saving the weight settings is also guarded, so it cannot run while a calibration step
        /// for a side or the bucket is still pending.
        /// </summary>
        public IDeviceCommandResult SaveWeightCalibrationSettings(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep != null && _currentStep.Value != AnalogWeightCalibrationStep.WeightFinish)
                {
                    Exception invalidStepException = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(0x16);
                    result.Complete(invalidStepException, true);
                    return result;
                }
                else
                {
                    _currentStep = AnalogWeightCalibrationStep.WeightFinish;
                    return _analogCommandExecutor.SaveWeightCalibrationSettings(callback);
                }
            }
        }

        /// <summary>
        /// Maps the pending step to an exception whose message names what is being awaited. Callers
        /// reach it only when a step is pending, so the null return is not hit from these methods,
        /// and a step value with no case throws ArgumentOutOfRangeException.
        /// </summary>
        private Exception GetInvalidStepException()
        {
            if (_currentStep == null)
            {
                return null;
            }
            switch (_currentStep.Value)
            {
                case AnalogWeightCalibrationStep.EmptyBucketCalibrate:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorErrorWaitingForEmpty);
                case AnalogWeightCalibrationStep.FirstSideCalibrate:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorWaitingForSide1);
                case AnalogWeightCalibrationStep.SecondSideCalibrate:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorWaitingForSide2);
                case AnalogWeightCalibrationStep.ThirdSideCalibrate:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorWaitingForSide3);
                case AnalogWeightCalibrationStep.WeightFinish:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorWaitingForWeightSettingsSave);
                case AnalogWeightCalibrationStep.CalibrateAccelerometer:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorWaitingForSM);
                case AnalogWeightCalibrationStep.AccelerometerFinish:
                    return new DeviceCommandException(Resource.AnalogWeightCalibratorWaitingForSMSettingsSave);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion
    }
}
