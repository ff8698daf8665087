/*
 * Enforces an order on calibration requests sent through a BDSCommandExecutor by remembering which
 * calibration step is pending. Each step method takes the executor's Gate lock and rejects the
 * call when a different step is pending; otherwise it records its own step and forwards the
 * request to the executor. A rejected call is never sent: the caller gets back a result keyed
 * CalInit that is already completed with the exception from GetInvalidStepException. The pending
 * step is cleared when the executor's events report that a CalInit command failed or completed, or
 * when ProcessError sees a cup-calibration failure.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Modules
{
    public class BDSWeightCalibrator : WeightCalibrator
    {
        #region Private Fields

        private readonly BDSCommandExecutor _bdsCommandExecutor;
        /// <summary>
        /// The step last started and not yet cleared; null means any step may begin. The step
        /// methods read and write it under CommandExecutor.Gate, while the event handlers and
        /// ProcessError clear it without taking that lock.
        /// </summary>
        private TestWeightCalibrationStep? _currentStep;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Both arguments must be non-null or ArgumentNullException is thrown. Subscribing to the
        /// executor's events here is what lets the pending step reset; without these handlers a
        /// started step would block every other step for the life of this object.
        /// </summary>
        public BDSWeightCalibrator(BDSCommandExecutor commandExecutor, IDeviceLogger logger) : base(commandExecutor, logger)
        {
            _bdsCommandExecutor = commandExecutor ?? throw new ArgumentNullException(nameof(commandExecutor)); ;

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            CommandExecutor.CommandFailed += WhenCommandFails;
            CommandExecutor.CommandCompleted += WhenCommandCompletes;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// A failed CalInit command frees the calibrator for a new step; other command keys leave
        /// the pending step as it is.
        /// </summary>
        private void WhenCommandFails(object sender, CommandFailedEventArgs<int> e)
        {
            if (e.CommandKey == DeviceCommandId.CalInit)
            {
                _currentStep = null;
            }
        }
        
        /// <summary>
        /// Successful completion of a CalInit command also ends the pending step, so the next step
        /// method is accepted whatever step it requests.
        /// </summary>
        private void WhenCommandCompletes(object sender, CommandEventArgs<int> e)
        {
            if (e.CommandKey == DeviceCommandId.CalInit)
            {
                _currentStep = null;
            }
        }

        /// <summary>
        /// Forwards without taking Gate and without touching the pending step.
        /// </summary>
        public override IDeviceCommandResult AbortCalibration(DeviceCommandCallback callback = null)
        {
            return _bdsCommandExecutor.AbortCalibration(callback);
        }

        public override IDeviceCommandResult CalibrateAccelerometer(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                // Calling the same step again while it is pending is allowed and resends it. For
                // example, with EmptyCupCalibrate pending, this call returns a completed result
                // carrying the waiting-for-empty-cup exception and sends nothing.
                if (_currentStep.HasValue)
                {
                    if (_currentStep.Value != TestWeightCalibrationStep.CalibrateAccelerometer)
                    {
                        Exception exception = GetInvalidStepException();
                        DeviceCommandResult result = new DeviceCommandResult(DeviceCommandId.CalInit);
                        result.Complete(exception, true);

                        return result;

                    }

                }

                _currentStep = TestWeightCalibrationStep.CalibrateAccelerometer;
                return _bdsCommandExecutor.CalibrateAccelerometer(callback);
            }
        }

        public override IDeviceCommandResult SaveAccelerometerCalibrationSettings(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep.HasValue)
                {
                    if (_currentStep.Value != TestWeightCalibrationStep.AccelerometerFinish)
                    {
                        Exception exception = GetInvalidStepException();
                        DeviceCommandResult result = new DeviceCommandResult(DeviceCommandId.CalInit);
                        result.Complete(exception, true);

                        return result;
                    }
                }

                _currentStep = TestWeightCalibrationStep.AccelerometerFinish;
                return _bdsCommandExecutor.SaveAccelerometerCalibrationSettings(callback);
            }
        }

        public IDeviceCommandResult CalibrateEmptyCup(int calibrationWeight, DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                // Same check as the other step methods, written as one condition: only a different
                // pending step blocks the call.
                if (_currentStep.HasValue && _currentStep.Value != TestWeightCalibrationStep.EmptyCupCalibrate)
                {
                    Exception exception = GetInvalidStepException();
                    DeviceCommandResult result = new DeviceCommandResult(DeviceCommandId.CalInit);
                    result.Complete(exception, true);

                    return result;
                }

                _currentStep = TestWeightCalibrationStep.EmptyCupCalibrate;
                // calibrationWeight is passed to the executor unchanged; no range check is made
                // here.
                return _bdsCommandExecutor.CalibrateEmptyCup(calibrationWeight, callback);
            }
        }

        public IDeviceCommandResult CalibrateWeightedCup(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep.HasValue)
                {
                    if (_currentStep.Value != TestWeightCalibrationStep.WeightedCupCalibrate)
                    {
                        Exception exception = GetInvalidStepException();
                        DeviceCommandResult result = new DeviceCommandResult(DeviceCommandId.CalInit);
                        result.Complete(exception, true);

                        return result;

                    }
                }

                _currentStep = TestWeightCalibrationStep.WeightedCupCalibrate;
                return _bdsCommandExecutor.CalibrateWeightedCup(callback);
            }
        }

        /// <summary>
        /// Returns true and clears the pending step only for failures of the empty-cup or
        /// weighted-cup commands, so after such a failure any step may be requested again. Other
        /// command ids return false and leave the step set. No lock is taken here.
        /// </summary>
        public bool ProcessError(int cmdId, Exception exception)
        {
            if ((cmdId == DeviceCommandId.CalEmptyWeight) || (cmdId == DeviceCommandId.CalWeightedCup))
            {
                _currentStep = null;
                return true;
            }
            return false;
        }

        public IDeviceCommandResult SaveWeightCalibrationSettings(DeviceCommandCallback callback = null)
        {
            lock (CommandExecutor.Gate)
            {
                if (_currentStep.HasValue)
                {
                    if (_currentStep.Value != TestWeightCalibrationStep.WeightFinish)
                    {
                        Exception exception = GetInvalidStepException();
                        DeviceCommandResult result = new DeviceCommandResult(DeviceCommandId.CalInit);
                        result.Complete(exception, true);

                        return result;
                    }
                }

                // Once WeightFinish is recorded, only another weight save is accepted until a
                // CalInit event or ProcessError clears the step.
                _currentStep = TestWeightCalibrationStep.WeightFinish;
                return _bdsCommandExecutor.SaveWeightCalibrationSettings(callback);
            }
        }

        /// <summary>
        /// Callers reach this only while a step is pending, so the null branch is not taken from
        /// these call sites. The finish steps have no message of their own and fall through to
        /// ArgumentOutOfRangeException. That exception comes back in the completed result of the
        /// requesting method.
        /// </summary>
        private Exception GetInvalidStepException()
        {
            if (!_currentStep.HasValue)
            {
                return null;
            }

            switch (_currentStep.Value)
            {
                case TestWeightCalibrationStep.EmptyCupCalibrate:
                    return new DeviceCommandException(Resource.BDSWeightCalibratorWaitingForEmptyCup);
                case TestWeightCalibrationStep.WeightedCupCalibrate:
                    return new DeviceCommandException(Resource.BDSWeightCalibratorWaitingForWeightedCup);
                case TestWeightCalibrationStep.CalibrateAccelerometer:
                    return new DeviceCommandException(Resource.BDSWeightCalibratorWaitingForAccelerometer);
            }

            return new ArgumentOutOfRangeException();
        }

        #endregion Private Methods
    }
}
