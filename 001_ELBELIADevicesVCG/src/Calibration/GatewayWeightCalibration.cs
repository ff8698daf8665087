/*
 * Guides the user through calibrating the two bucket load cells as a chain of states, with each
 * state's Transition creating the next. Starting the flow enables device diagnostics by clearing
 * DiagnosticsDisable, and both cancel and complete set it back. The empty step records both
 * current coefficients and sends BeginEmpty with the entered mass. The left and right steps send
 * BeginFirstWeight and BeginSecondWeight and await their completion states, Done follows the right
 * step, and the summary re-queries both coefficients to show old against new. Each device step
 * waits up to 5000 ms for the command reply and then uses H2CalibrationState.Wait, returning an
 * error transition on any failure; stationary gauges get no instruction videos.
 */
using System;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Calibration
{
    public class GatewayWeightCalibration : ICalibrator
    {
        private readonly IH2GrainGage _grainGage;

        public GatewayWeightCalibration(IH2GrainGage grainGage)
        {
            _grainGage = grainGage;
        }

        public string Name
        {
            get { return Resource.Cal_BucketWeightCalibration; }
        }

        public bool TareOnCompletion
        {
            get { return true; }
        }

        /// <summary>
        /// Abort is sent only while the device reports a calibration state other than None;
        /// DiagnosticsDisable is set to true unconditionally, undoing the start state's change even
        /// when no Abort was needed.
        /// </summary>
        public void CancelCalibration()
        {
            if (_grainGage.Commands.Calibration.CalibrationState != CalibrationCommands.State.None)
            {
                _grainGage.Commands.Calibration.Send(CalibrationCommands.WeightCalibrationControl.Abort);
            }

            _grainGage.Commands.H2ControlCommands.DiagnosticsDisable = true;
        }

        /// <summary>
        /// Completion shares the cancel path, so diagnostics are disabled again and Abort goes out
        /// only if the device has not returned to None.
        /// </summary>
        public void CompleteCalibration()
        {
            CancelCalibration();
        }

        public bool Advanced { get; set; }

        public CalibrationState StartCalibration()
        {
            _grainGage.Logger.Info("Beginning weight calibration");

            return new WeightCalibrationStartState(_grainGage);
        }

        /// <summary>
        /// First step: enables diagnostics as soon as it is constructed, which happens when
        /// StartCalibration runs, and collects the calibration weight as its one editable setting.
        /// </summary>
        public class WeightCalibrationStartState : CalibrationState
        {
            private readonly IH2GrainGage _grainGage;
            private IDeviceSetting _calibrationWeightProperty;

            public WeightCalibrationStartState(IH2GrainGage grainGage)
            {
                _grainGage = grainGage;
                // Paired with CancelCalibration, which sets it back to true; the two calls bracket
                // the whole flow.
                _grainGage.Commands.H2ControlCommands.DiagnosticsDisable = false;
                Message = Resource.Cal_EnsureLevelGrainGage + Environment.NewLine + Environment.NewLine + Resource.Cal_EnterCalibrationWeight;
                TransitionMessage = Resource.Cal_BucketSettingWeight;
                // Reading the property creates it through the lazy getter, so Transition reads the
                // same instance the user edited.
                SettingProperties.Add(CalibrationWeightProperty);

            }

            public IDeviceSetting CalibrationWeightProperty
            {
                get { return _calibrationWeightProperty ?? (_calibrationWeightProperty = CreateCalibrationWeightProperty()); }
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            private IDeviceSetting CreateCalibrationWeightProperty()
            {
                // Same key, validator, formatter and units as the weight setting in the
                // test-weight calibration.
                return new DeviceProperty(
                    "c_weight",
                    Resource.CalibrationWeightPropertyDisplayName,
                    null,
                    new DecimalPropertyValueValidator(450, 15000, 2),
                    new DecimalValueFormatter(2, 2),
                    GrainGageDataUnits.WeightDataSourceUnits);
            }

            public override CalibrationStateTransition Transition()
            {
                // The entered value is cast to double and handed to the empty step; the N1 log
                // format shows one decimal, e.g. 2500 as 2,500.0 under en-US.
                var calibrationMass = (double)CalibrationWeightProperty.Value;
                _grainGage.Logger.Info($"Beginning bucket weight calibration with weight {calibrationMass:N1}");

                return new CalibrationStateTransition(new CalibrateEmptyState(calibrationMass, _grainGage));
            }
        }

        public class CalibrateEmptyState : H2CalibrationState
        {
            private readonly float _calibrationMass;
            private readonly IH2GrainGage _grainGage;

            public CalibrateEmptyState(double calibrationMass, IH2GrainGage grainGage)
            {
                // Kept as float and sent in that form as the BeginEmpty argument.
                _calibrationMass = (float) calibrationMass;
                _grainGage = grainGage;
                Message = Resource.CAL_H2RemoveWeightFromBucket;
                TransitionMessage = Resource.Cal_EmptyBucketTransitionMessage;

                // Both load cell voltages are shown live while the user empties the bucket.
                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell1Voltage);
                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell2Voltage);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                // Both coefficients are read before BeginEmpty so the summary can show them as
                // they were before the device recalculates them.
                var originalLoadCell1 = _grainGage.Commands.WeightSensor.LoadCell1Coefficient.Value;
                var originalLoadCell2 = _grainGage.Commands.WeightSensor.LoadCell2Coefficient.Value;

                var beginResult = _grainGage.Commands.Calibration.Send(CalibrationCommands.WeightCalibrationControl.BeginEmpty, _calibrationMass);

                // Fails the step when the wait result is not None or the command failed; if the
                // result has no exception, a TimeoutException is attached instead.
                if (CommandHandler.WaitOnResult(beginResult, true, 5000) != CommandHandlerWaitResult.None ||!beginResult.CompletedSuccessfully)
                {
                    return new CalibrationStateTransition(Properties.Resources.CalibrateEmptyState_Transition_Failed_to_begin_weight_calibration,
                        beginResult.Exception ?? new TimeoutException(Properties.Resources.RightCalibrationState_Transition_Command_timed_out));
                }

                // Null means the device reached EmptyCalibrationComplete with success status
                // within the default 25000 ms; otherwise the failure transition is returned
                // unchanged.
                var wait = Wait(_grainGage, CalibrationCommands.State.EmptyCalibrationComplete, Properties.Resources.CalibrateEmptyState_Transition_Timeout_waiting_for_empty_weight_calibration_to_complete);
                if (wait != null)
                {
                    return wait;
                }

                return new CalibrationStateTransition(new LeftCalibrationState(_grainGage, originalLoadCell1, originalLoadCell2));
            }
        }

        /// <summary>
        /// Step for the first weight placement: the user sets the weight on one side, and the two
        /// original coefficients are only carried through to later states.
        /// </summary>
        public class LeftCalibrationState : H2CalibrationState
        {
            private readonly IH2GrainGage _grainGage;
            private readonly double _originalLoadCell1;
            private readonly double _originalLoadCell2;

            public LeftCalibrationState(IH2GrainGage grainGage, double originalLoadCell1, double originalLoadCell2)
            {
                _grainGage = grainGage;
                _originalLoadCell1 = originalLoadCell1;
                _originalLoadCell2 = originalLoadCell2;
                // Only non-stationary gauges get the instruction video; for a stationary gauge
                // VideoPath is not set here.
                if (grainGage.GrainGageType != GrainGageType.Stationary)
                    VideoPath = grainGage.FindResourceFile("H2AddWeight*");
                Message = Resource.CAL_H2PlaceCalibrationWeightOneSide;
                TransitionMessage = Resource.Cal_GenericTransitionMessage;

                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell1Voltage);
                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell2Voltage);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                // BeginFirstWeight takes no mass argument; the mass was supplied once with
                // BeginEmpty.
                var beginResult = _grainGage.Commands.Calibration.Send(CalibrationCommands.WeightCalibrationControl.BeginFirstWeight);

                if (CommandHandler.WaitOnResult(beginResult, true, 5000) != CommandHandlerWaitResult.None || !beginResult.CompletedSuccessfully)
                {
                    return new CalibrationStateTransition(Properties.Resources.LeftCalibrationState_Transition_Failed_to_receive_response_from_left_calibration__Command_did_not_respond_,
                        beginResult.Exception ?? new TimeoutException(Properties.Resources.RightCalibrationState_Transition_Command_timed_out));
                }

                // Reaching the state is not enough: the Wait handler also requires Success status,
                // and otherwise returns a failure transition naming the device's display status.
                var wait = Wait(_grainGage, CalibrationCommands.State.PwLeftCalibrationComplete, Properties.Resources.LeftCalibrationState_Transition_Timeout_waiting_for_left_weight_calibration_to_complete);
                if (wait != null)
                {
                    return wait;
                }

                return new CalibrationStateTransition(new RightCalibrationState(_grainGage, _originalLoadCell1, _originalLoadCell2));
            }
        }

        /// <summary>
        /// Step for moving the weight to the other side; after the second measurement the device
        /// reports PwCalibrationComplete and the flow sends Done.
        /// </summary>
        public class RightCalibrationState : H2CalibrationState
        {
            private readonly IH2GrainGage _grainGage;
            private readonly double _originalLoadCell1;
            private readonly double _originalLoadCell2;

            public RightCalibrationState(IH2GrainGage grainGage, double originalLoadCell1, double originalLoadCell2)
            {
                _grainGage = grainGage;
                _originalLoadCell1 = originalLoadCell1;
                _originalLoadCell2 = originalLoadCell2;
                if (grainGage.GrainGageType != GrainGageType.Stationary)
                    VideoPath = grainGage.FindResourceFile("H2MoveWeight*");
                Message = Resource.CAL_H2MoveCalibrationWeightOtherSide;
                TransitionMessage = Resource.Cal_GenericTransitionMessage;

                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell1Voltage);
                DataProperties.Add(_grainGage.DiagnosticModule.LoadCell2Voltage);
            }

            public override bool CanTransition
            {
                get { return true; }
            }

            public override CalibrationStateTransition Transition()
            {
                var beginResult = _grainGage.Commands.Calibration.Send(CalibrationCommands.WeightCalibrationControl.BeginSecondWeight);

                if ( CommandHandler.WaitOnResult(beginResult, true, 5000) != CommandHandlerWaitResult.None || !beginResult.CompletedSuccessfully)
                {
                    return new CalibrationStateTransition(Properties.Resources.RightCalibrationState_Transition_Failed_to_receive_response_from_right_calibration__Command_did_not_respond_,
                        beginResult.Exception ?? new TimeoutException(Properties.Resources.RightCalibrationState_Transition_Command_timed_out));
                }

                var wait = Wait(_grainGage, CalibrationCommands.State.PwCalibrationComplete, Properties.Resources.RightCalibrationState_Transition_Timeout_waiting_for_right_weight_calibration_to_complete);
                if (wait != null)
                {
                    return wait;
                }

                // Done is sent without waiting on its reply; the summary's coefficient queries
                // follow immediately.
                _grainGage.Commands.Calibration.Send(CalibrationCommands.WeightCalibrationControl.Done);

                return new CalibrationStateTransition(new NewCoefficientsState(_grainGage, _originalLoadCell1, _originalLoadCell2));
            }
        }

        public class NewCoefficientsState : CalibrationState
        {
            private readonly IH2GrainGage _grainGage;

            /// <summary>
            /// Summary step: the constructor blocks up to 5000 ms on each coefficient query in turn
            /// before reading the values, so creating this state performs device I/O.
            /// </summary>
            public NewCoefficientsState(IH2GrainGage grainGage, double originalLoadCell1, double originalLoadCell2)
            {
                _grainGage = grainGage;

                CommandHandler.Wait(_grainGage.Commands.WeightSensor.LoadCell1Coefficient.QueryPropertyValue(), true, 5000);
                CommandHandler.Wait(_grainGage.Commands.WeightSensor.LoadCell2Coefficient.QueryPropertyValue(), true, 5000);

                var newLoadCell1 = grainGage.Commands.WeightSensor.LoadCell1Coefficient.Value;
                var newLoadCell2 = grainGage.Commands.WeightSensor.LoadCell2Coefficient.Value;

                var loadCell1Property = grainGage.Commands.WeightSensor.LoadCell1Coefficient;
                var loadCell2Property = grainGage.Commands.WeightSensor.LoadCell2Coefficient;

                // The format receives both display names, the two original coefficients, the two
                // new ones and the short unit label, all converted to display units through the
                // load cell 1 property.
                Message = string.Format(
                    Resource.Cal_TwoLoadCellSummary,
                    loadCell1Property.DisplayName,
                    loadCell2Property.DisplayName,
                    loadCell1Property.GetConvertedValueAsStringInDisplayUnits(originalLoadCell1),
                    loadCell1Property.GetConvertedValueAsStringInDisplayUnits(originalLoadCell2),
                    loadCell1Property.GetConvertedValueAsStringInDisplayUnits(newLoadCell1),
                    loadCell1Property.GetConvertedValueAsStringInDisplayUnits(newLoadCell2),
                    loadCell1Property.DevicePropertyUnits.ConvertToDisplayUnitsShort());

                _grainGage.Logger.InfoFormatted("Completed bucket weight calibration {0}", Message);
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
        /// Terminal step: CanTransition is false and Transition throws InvalidOperationException;
        /// only non-stationary gauges get the removal video.
        /// </summary>
        public class RemoveWeightState : CalibrationState
        {
            public RemoveWeightState(IH2GrainGage grainGage)
            {
                if (grainGage.GrainGageType != GrainGageType.Stationary)
                    VideoPath = grainGage.FindResourceFile("H2RemoveWeight");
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
