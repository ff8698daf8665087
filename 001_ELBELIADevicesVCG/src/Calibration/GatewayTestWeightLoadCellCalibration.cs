/*
 * Guides the user through calibrating the test-weight sensor's third load cell as a chain of
 * states, where each state's Transition creates and returns the next one. The start state collects
 * the calibration weight. The empty state records the current LoadCell3Coefficient and sends
 * BeginEmpty with that mass. The calibrating state sends BeginWeight and then Done, and the
 * summary state re-reads the coefficient to show old against new before a terminal remove-weight
 * state. Each device step waits up to 5000 ms for the command reply, then uses
 * H2CalibrationState.Wait for the device's calibration state, and returns an error transition
 * instead of a next state on any failure.
 */
using System;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;

namespace ELBELIA.Devices.VCG.Calibration
{
    public class GatewayTestWeightLoadCellCalibration : ICalibrator
    {
        private readonly IH2GrainGage _grainGage;

        public GatewayTestWeightLoadCellCalibration(IH2GrainGage grainGage)
        {
            _grainGage = grainGage;
        }

        public string Name
        {
            get { return Resource.Cal_DspTestWeightLoadCellCalibration; }
        }

        public bool TareOnCompletion
        {
            get { return true; }
        }

        /// <summary>
        /// Sends Abort only while the device reports a calibration state other than None, so
        /// cancelling before BeginEmpty, or after the device has returned to None, sends no
        /// command.
        /// </summary>
        public void CancelCalibration()
        {
            if (_grainGage.Commands.Calibration.CalibrationState != CalibrationCommands.State.None)
            {
                _grainGage.Commands.Calibration.Send(CalibrationCommands.TestWeightLoadCellCalibration.Abort);
            }
        }

        /// <summary>
        /// Completion reuses the cancel path: after a run, Abort is sent only if the device has not
        /// yet returned to the None state.
        /// </summary>
        public void CompleteCalibration()
        {
            CancelCalibration();
        }

        public bool Advanced { get; set; }

        public CalibrationState StartCalibration()
        {
            _grainGage.Logger.Info("Beginning test weight calibration");

            return new TestWeightCalibrationStartState(_grainGage);
        }

        /// <summary>
        /// First step: shows the level-and-enter-weight prompt and exposes one editable setting,
        /// the calibration weight; no device command is sent here.
        /// </summary>
        public class TestWeightCalibrationStartState : CalibrationState
        {
            private readonly IH2GrainGage _grainGage;
            private IDeviceSetting _calibrationWeightProperty;

            public TestWeightCalibrationStartState(IH2GrainGage grainGage)
            {
                _grainGage = grainGage;
                Message = Resource.Cal_EnsureLevelGrainGage + Environment.NewLine + Environment.NewLine + Resource.Cal_EnterCalibrationWeight;
                TransitionMessage = Resource.Cal_BucketSettingWeight;
                // Reading the property here creates it through the lazy getter, so the instance
                // the user edits is the same one Transition later reads.
                SettingProperties.Add(CalibrationWeightProperty);
            }

            public IDeviceSetting CalibrationWeightProperty
            {
                get { return _calibrationWeightProperty ?? (_calibrationWeightProperty = CreateCalibrationWeightProperty()); }
            }

            private IDeviceSetting CreateCalibrationWeightProperty()
            {
                // Same key "c_weight", validator, formatter and units as the weight setting in the
                // bucket weight calibration.
                return new DeviceProperty(
                    "c_weight",
                    Resource.CalibrationWeightPropertyDisplayName,
                    null,
                    new DecimalPropertyValueValidator(450, 15000, 2),
                    new DecimalValueFormatter(2, 2),
                    GrainGageDataUnits.WeightDataSourceUnits);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                // The entry is cast to double and carried forward; the N1 log format shows one
                // decimal, so an entry of 1000 is logged as 1,000.0 under an en-US culture.
                var calibrationMass = (double) CalibrationWeightProperty.Value;
                _grainGage.Logger.Info($"Beginning test weight calibration with weight {calibrationMass:N1}");

                return new CalibrationStateTransition(new CalibrateEmptyState(calibrationMass, _grainGage));
            }
        }

        /// <summary>
        /// Second step: the user empties the bucket while the third load cell's voltage is shown
        /// live; Transition runs the empty calibration on the device.
        /// </summary>
        public class CalibrateEmptyState : H2CalibrationState
        {
            private readonly float _calibrationMass;
            private readonly IH2GrainGage _grainGage;

            public CalibrateEmptyState(double calibrationMass, IH2GrainGage grainGage)
            {
                // Stored as float and sent in that form as the BeginEmpty argument.
                _calibrationMass = (float) calibrationMass;
                _grainGage = grainGage;
                Message = Resource.CAL_H2RemoveWeightFromBucket;
                TransitionMessage = Resource.Cal_EmptyBucketTransitionMessage;

                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell3Voltage);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                // Captured before BeginEmpty so the summary can show the coefficient as it was
                // before the device recalculates it.
                var originalLoadCell = _grainGage.Commands.TestWeightSensor.LoadCell3Coefficient.Value;

                var beginResult = _grainGage.Commands.Calibration.Send(CalibrationCommands.TestWeightLoadCellCalibration.BeginEmpty, _calibrationMass);

                // Fails the step if the wait reports anything other than None, such as a timeout,
                // or if the command did not complete successfully; when the result carries no
                // exception, a TimeoutException is attached as the cause.
                if (CommandHandler.WaitOnResult(beginResult, true, 5000) != CommandHandlerWaitResult.None ||!beginResult.CompletedSuccessfully)
                {
                    return new CalibrationStateTransition(Properties.Resources.CalibrateEmptyState_Transition_Failed_to_begin_test_weight_calibration,
                        beginResult.Exception ?? new TimeoutException(Properties.Resources.CalibrateEmptyState_Transition_Command_timed_out));
                }

                // Blocks up to the default 25000 ms until the device reports
                // EmptyCalibrationComplete; a non-null result is a failure transition (timeout or
                // unsuccessful status) returned as is, and null means success.
                var wait = Wait(_grainGage, CalibrationCommands.State.EmptyCalibrationComplete, Properties.Resources.CalibrateEmptyState_Transition_Timeout_waiting_for_empty_test_weight_calibration_to_complete);
                if (wait != null)
                {
                    return wait;
                }

                return new CalibrationStateTransition(new CalibratingState(_grainGage, originalLoadCell));
            }
        }

        /// <summary>
        /// Third step: the user adds the test weight; Transition sends BeginWeight, awaits
        /// PwLeftCalibrationComplete with success status, then sends Done.
        /// </summary>
        public class CalibratingState : H2CalibrationState
        {
            private readonly IH2GrainGage _grainGage;
            private readonly double _originalLoadCell;

            public CalibratingState(IH2GrainGage grainGage, double originalLoadCell)
            {
                _grainGage = grainGage;
                _originalLoadCell = originalLoadCell;
                VideoPath = grainGage.FindResourceFile("H2AddTestWeight*");
                Message = Resource.CAL_H2TestWeightAddWeight;
                TransitionMessage = Resource.Cal_GenericTransitionMessage;

                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell3Voltage);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                var beginResult = _grainGage.Commands.Calibration.Send(CalibrationCommands.TestWeightLoadCellCalibration.BeginWeight);

                if (CommandHandler.WaitOnResult(beginResult, true, 5000) != CommandHandlerWaitResult.None || !beginResult.CompletedSuccessfully)
                {
                    return new CalibrationStateTransition(Properties.Resources.CalibratingState_Transition_Failed_to_receive_response_from_left_calibration__Command_did_not_respond__Power_Cycle_GrainGage__Reconnect_and_try_again_,
                        beginResult.Exception ?? new TimeoutException(Properties.Resources.CalibrateEmptyState_Transition_Command_timed_out));
                }

                var wait = Wait(_grainGage, CalibrationCommands.State.PwLeftCalibrationComplete, Properties.Resources.CalibratingState_Transition_Timeout_waiting_for_left_weight_calibration_to_complete__Power_Cycle_Graingage__Reconnect_and_try_again_);
                if (wait != null)
                {
                    return wait;
                }

                // Done is sent only after the awaited state was reached with success status; its
                // reply is not waited on, and the next state then queries the new coefficient.
                _grainGage.Commands.Calibration.Send(CalibrationCommands.TestWeightLoadCellCalibration.Done);

                return new CalibrationStateTransition(new NewCoefficientsState(_grainGage, _originalLoadCell));
            }
        }

        /// <summary>
        /// Summary step: all device work happens in the constructor, which blocks up to 5000 ms on
        /// a fresh query of LoadCell3Coefficient before reading its Value, then builds the
        /// old-versus-new message and logs it.
        /// </summary>
        public class NewCoefficientsState : CalibrationState
        {
            private readonly IH2GrainGage _grainGage;

            public NewCoefficientsState(IH2GrainGage grainGage, double originalLoadCell1)
            {
                _grainGage = grainGage;

                CommandHandler.Wait(_grainGage.Commands.TestWeightSensor.LoadCell3Coefficient.QueryPropertyValue(), true, 5000);

                var newLoadCell3 =  _grainGage.Commands.TestWeightSensor.LoadCell3Coefficient.Value;

                var weightProperty = _grainGage.Commands.TestWeightSensor.LoadCell3Coefficient;

                // The resource format receives, in order, the property display name, the old and
                // new coefficients in display units, and the short unit label.
                Message = string.Format(
                    Resource.Cal_BDSWeightSummary,
                    weightProperty.DisplayName,
                    weightProperty.GetConvertedValueAsStringInDisplayUnits(originalLoadCell1),
                    weightProperty.GetConvertedValueAsStringInDisplayUnits(newLoadCell3),
                    weightProperty.DevicePropertyUnits.ConvertToDisplayUnitsShort());

                _grainGage.Logger.InfoFormatted("Completed test weight calibration {0}", Message);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                return new CalibrationStateTransition(new RemoveWeightState(_grainGage));
            }
        }

        /// <summary>
        /// Terminal step: CanTransition is false and Transition throws InvalidOperationException,
        /// so the chain ends here with the remove-weight prompt and video.
        /// </summary>
        public class RemoveWeightState : CalibrationState
        {
            public RemoveWeightState(IH2GrainGage grainGage)
            {
                VideoPath = grainGage.FindResourceFile("H2RemoveTestWeight");
                Message = Resource.Cal_RemoveCalibrationWeight;
            }

            public override bool CanTransition
            {
                get { return false; }
            }

            public override CalibrationStateTransition Transition()
            {
                throw new InvalidOperationException("This state does not transition.");
            }
        }
    }
}
