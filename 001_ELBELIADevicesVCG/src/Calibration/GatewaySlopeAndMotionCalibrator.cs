/*
 * Runs slope and motion calibration on a VCG device as a two-step state sequence. StartCalibration
 * returns a begin state. When the user advances, that state sends the begin command, polls the
 * device's calibration state until it reports PwCalibratingLeft, checks the status and sends the
 * end command. It then yields a terminal summary state, which re-reads the 1G value and shows it
 * beside the value captured before calibration. CancelCalibration and CompleteCalibration both
 * send an abort unless the device is already in PwCalibratingLeft or Completed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Calibration
{
    public class GatewaySlopeAndMotionCalibrator : ICalibrator
    {
        private readonly IVCGDevice _grainGage;

        public GatewaySlopeAndMotionCalibrator(IVCGDevice grainGage)
        {
            _grainGage = grainGage;
        }

        public string Name => Resource.GatewaySlopeAndMotionCalibrator_Name_Slope___Motion_Calibration;
        public bool TareOnCompletion => true;

        public bool Advanced { get; set; }

        /// <summary>
        /// No abort is sent in the two states where the device's sequence has already reached its
        /// end point. In any other state an abort is sent and waited on for up to 5 s.
        /// </summary>
        public void CancelCalibration()
        {
            var gateway = _grainGage.VcgCommands.Calibration;
            switch (gateway.CalibrationState)
            {
                case CalibrationCommands.State.PwCalibratingLeft:
                case CalibrationCommands.State.Completed:
                    break;
                default:
                    CommandHandler.Wait(
                        _grainGage.VcgCommands.Calibration.Send(
                            CalibrationCommands.SlopeAndMotionCalibration.AbortCalibration), true, 5000);
                    break;
            }
        }

        /// <summary>
        /// Completion has no command of its own and reuses the cancel path, so a device already at
        /// PwCalibratingLeft or Completed receives nothing.
        /// </summary>
        public void CompleteCalibration()
        {
            CancelCalibration();
        }

        public CalibrationState StartCalibration()
        {
            _grainGage.Logger.Info("Beginning slope and motion calibration");
            return new SlopeAndMotionBeginState(_grainGage);
        }

        /// <summary>
        /// First state: it shows the prompt to level the gage and exposes the slope and motion
        /// voltage as live data while the user prepares.
        /// </summary>
        public class SlopeAndMotionBeginState : CalibrationState
        {
            private readonly IVCGDevice _h2;

            public SlopeAndMotionBeginState(IVCGDevice h2)
            {
                _h2 = h2;
                Message = Resource.Cal_EnsureLevelGrainGage;
                TransitionMessage = Resource.Cal_SMTransitionMessage;
                DataProperties.Add(h2.DiagnosticModule.SlopeAndMotionVoltage);
            }

            public override bool CanTransition => true;

            public override CalibrationStateTransition Transition()
            {
                _h2.Logger.Info("Sending 'begin' slope and motion calibration command");
                // Captured before the begin command so the finish state can show the old 1G value
                // next to the recalibrated one.
                var prev1GValue = _h2.VcgCommands.WeightSensor.SlopeAndMotion1GValue.Value;
                var result =
                    _h2.VcgCommands.Calibration.Send(
                        CalibrationCommands.SlopeAndMotionCalibration.BeginCalibration);

                // Failure here covers both a wait that does not succeed within 5 s and a command
                // that finished unsuccessfully. The command's own exception is preferred over a
                // generic timeout.
                var r = CommandHandler.WaitOnResult(result, true, 5000);

                if (r != CommandHandlerWaitResult.Success || !result.CompletedSuccessfully)
                {
                    return new CalibrationStateTransition(Resource.SlopeAndMotionBeginState_Transition_Failed_to_begin_Slope___Motion_calibration,
                        result.Exception ?? new TimeoutException(Resource.SlopeAndMotionBeginState_Transition_Command_timed_out));
                }

                var stateNotifier = _h2.VcgCommands.Calibration;
                var watch = Stopwatch.StartNew();
                // Polling every 20 ms gives the device up to 30 s to reach PwCalibratingLeft, the
                // state this code treats as the measurement having finished.
                while (stateNotifier.CalibrationState != CalibrationCommands.State.PwCalibratingLeft)
                {
                    if (watch.ElapsedMilliseconds > 30000)
                    {
                        return new CalibrationStateTransition(Resources.SlopeAndMotionBeginState_Transition_Timeout_waiting_for_calibration_to_finish,
                            result.Exception ?? new TimeoutException(Resource.SlopeAndMotionBeginState_Transition_Command_timed_out));
                    }
                    Thread.Sleep(20);
                }

                // Reaching the state is not enough: the status must also be Success, otherwise the
                // device's display status goes into the error message.
                if (stateNotifier.CalibrationStatus != CalibrationCommands.Status.Success)
                {
                    return new CalibrationStateTransition(
                        string.Format(Resources.SlopeAndMotionBeginState_Transition_Calibration_failed_with_error___0_, stateNotifier.CalibrationDisplayStatus),
                        new DeviceCommandException(Resources.SlopeAndMotionBeginState_Transition_Calibration_Failed));
                }

                result = _h2.VcgCommands.Calibration.Send(
                            CalibrationCommands.SlopeAndMotionCalibration.EndCalibration);
                CommandHandler.Wait(result, true, 5000);

                return new CalibrationStateTransition(new SlopeAndMotionFinishCalibrationState(_h2, prev1GValue));
            }
        }

        /// <summary>
        /// Terminal state: its constructor does all the work, and CanTransition is false, so
        /// Transition is not expected to be called.
        /// </summary>
        public class SlopeAndMotionFinishCalibrationState : CalibrationState
        {
            public SlopeAndMotionFinishCalibrationState(IVCGDevice h2, double previous1GValue)
            {
                // Queries the device so that Value is refreshed before the new 1G value is
                // formatted; up to 5 s is allowed.
                CommandHandler.WaitOnResult(h2.VcgCommands.WeightSensor.SlopeAndMotion1GValue.QueryPropertyValue(), false, 5000);

                var property = h2.VcgCommands.WeightSensor.SlopeAndMotion1GValue;
                var prevDisplay = property.GetConvertedValueAsStringInDisplayUnits(previous1GValue);
                var newDisplay = property.GetConvertedValueAsStringInDisplayUnits(h2.VcgCommands.WeightSensor.SlopeAndMotion1GValue.Value);
                Message = string.Format(Resource.Cal_SMVoltageSummary, 
                    property.DisplayName,
                    prevDisplay,
                    newDisplay,
                    property.DevicePropertyUnits.ConvertToDisplayUnitsShort());
                h2.Logger.InfoFormatted("Finished slope and motion calibration: {0}", Message);
            }

            public override bool CanTransition => false;

            public override CalibrationStateTransition Transition()
            {
                throw new NotSupportedException();
            }
        }
    }
}
