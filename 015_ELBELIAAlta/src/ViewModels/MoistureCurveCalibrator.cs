/*
 * Runs a wizard that builds a moisture curve from two samples: the user names the curve, runs a
 * dry (low) sample, runs a wet (high) sample, and then the generated curve is validated.
 * StartCalibration returns the first state. Each nested CalibrationState adds the setting its step
 * needs, and its Transition reads the device and returns the next state. The steps share their
 * results through the calibrator's DryVoltage, WetVoltage, ProbeTemperature and MoistureCurve
 * properties. The high-sample step writes the curve to the device with UpdateCurve, and
 * CompleteCalibration logs the inputs and coefficients, broadcasts a refresh message and opens the
 * curve editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Extensions;
using JS.Common.Logging;
using JS.Common.Units;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Alta.ViewModels
{
    public class MoistureCurveCalibrator : ICalibrator
    {
        private readonly IGrainMeasurer _grainMeasurer;

        public MoistureCurveCalibrator(IMoistureCurveConfigurable moistureCurveConfigurable, IGrainMeasurer grainMeasurer, ILogger logger)
        {
            if (moistureCurveConfigurable == null)
            {
                throw new ArgumentNullException(nameof(moistureCurveConfigurable));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            Logger = logger;
            _grainMeasurer = grainMeasurer;
            MoistureCurveConfigurable = moistureCurveConfigurable;

            // Both moisture settings share this validator, and the chamber-inserts setting uses
            // the integer validator.
            var decimalValidator = new DecimalPropertyValueValidator(2, 50, 2);
            var intValidator = new NumericPropertyValueValidator(0, 3);

            DryMoisturePercentProperty = new DeviceProperty("DryMoisture", Resource.Moisture, null, decimalValidator, GrainGageDataUnits.MoistureDataSourceFormatter, GrainGageDataUnits.MoistureDataSourceUnits);
            WetMoisturePercentProperty = new DeviceProperty("WetMoisture", Resource.Moisture, null, decimalValidator, GrainGageDataUnits.MoistureDataSourceFormatter, GrainGageDataUnits.MoistureDataSourceUnits);
            // The name validator reads the device's existing curve names once, here, so any curve
            // added after construction is not treated as a duplicate.
            CurveNameProperty = new DeviceProperty("CurveName", Resource.Name, null, new CurveNameValidator(moistureCurveConfigurable), new DefaultValueFormatter(), DevicePropertyUnits.None);
            ChamberInsertsProperty = new DeviceProperty("ChamberInserts", Resource.ChamberInserts, null, intValidator, new DefaultValueFormatter(), DevicePropertyUnits.None);
        }

        /// <summary>
        /// This assumes the name setting holds a string. Any other type makes the cast throw.
        /// </summary>
        public string CurveName => (string) CurveNameProperty.Value;
        public IDeviceSetting CurveNameProperty { get; private set; }
        public IDeviceSetting ChamberInsertsProperty { get; private set; }
        public IDeviceSetting DryMoisturePercentProperty { get; private set; }

        public IGrainMeasurer GrainMeasurer => _grainMeasurer;
        /// <summary>
        /// The entered value is converted again on every read, so a later edit to the dry setting
        /// changes DryPercent and therefore the logged numbers.
        /// </summary>
        public double DryPercent => Convert.ToDouble(DryMoisturePercentProperty.Value);
        /// <summary>
        /// Set by LowSampleState in volts, after converting the device's millivolt reading.
        /// </summary>
        public double DryVoltage { get; set; }
        public IMoistureCurveConfigurable MoistureCurveConfigurable { get; private set; }
        public ILogger Logger { get; private set; }
        public MoistureCurve MoistureCurve { get; set; }
        public string Name => Resource.MoistureCurveCreation;
        public double ProbeTemperature { get; set; }
        public bool TareOnCompletion => false;
        public bool Advanced => false;
        public IDeviceSetting WetMoisturePercentProperty { get; private set; }
        public double WetPercent => Convert.ToDouble(WetMoisturePercentProperty.Value);
        public double WetVoltage { get; set; }

        /// <summary>
        /// Does nothing. A curve that HighSampleState has already passed to UpdateCurve stays on
        /// the device.
        /// </summary>
        public void CancelCalibration()
        {}

        public void CompleteCalibration()
        {
            LogCalibration();

            // The refresh message is sent before the editor opens, so listeners reload the curve
            // list even when no curve was generated.
            Messenger.Default.Send(new GenericMessage<string>("RefreshMoistureCurves"));

            // MoistureCurve stays null unless HighSampleState got as far as generating a curve.
            if (MoistureCurve != null)
                MoistureCurveEditViewModel.ShowLightbox(MoistureCurveConfigurable, _grainMeasurer, MoistureCurve, false, true, null);
        }

        public CalibrationState StartCalibration()
        {
            return new CurveNameState(this);
        }

        [Localizable(false)]
        protected void LogCalibration()
        {
            var message = new System.Text.StringBuilder();
            message.AppendFormat("Actual Dry Moisture Percent: {0}{1}", DryPercent, Environment.NewLine);
            message.AppendFormat("Measured Dry Voltage: {0}{1}", DryVoltage, Environment.NewLine);
            message.AppendFormat("Actual Wet Moisture Percent: {0}{1}", WetPercent, Environment.NewLine);
            message.AppendFormat("Measured Wet Voltage: {0}{1}", WetVoltage, Environment.NewLine);

            // The non-linear branch logs the a and b coefficients together with formula text. By
            // that text, dry 12% at 1.0 V and wet 24% at 1.5 V give a = 0.5 / ln 2 ≈ 0.721 and b =
            // 1.0 − 0.721 × ln 12 ≈ −0.792.
            if (MoistureCurveConfigurable.IsLinearCurveDevice == false)
            {
                double a = GetA();
                double b = GetB(a);
                message.AppendFormat("a: {0}{1}", a, Environment.NewLine);
                // The formula lines use invariant culture, while the plain value lines above use
                // the current culture.
                message.AppendFormat(CultureInfo.InvariantCulture,"a formula: ({0} - {1}) / (LN({2}) - LN({3}){4}", WetVoltage, DryVoltage, WetPercent, DryPercent, Environment.NewLine);
                message.AppendFormat("b: {0}{1}", b, Environment.NewLine);
                message.AppendFormat(CultureInfo.InvariantCulture,"b formula: {0} - {1} * LN({2}){3}", DryVoltage, a, DryPercent, Environment.NewLine);
            }
            else
            {
                // Linear devices log a slope and intercept, computed by the MoistureCurve helpers
                // from the same two voltage/percent pairs.
                double m = MoistureCurve.GetSlope(WetVoltage, DryVoltage, WetPercent, DryPercent);
                double yOffset = MoistureCurve.GetYOffset(DryVoltage, DryPercent, m);
                message.AppendFormat("m: {0}{1}", m, Environment.NewLine);
                message.AppendFormat("b: {0}{1}", yOffset, Environment.NewLine);
            }

            message.AppendLine("Generated Curve:");
            message.AppendLine(MoistureCurve.ToString());

            // The header is formatted with invariant culture, and the message body is inserted as
            // it was built.
            Logger.InfoFormatted(CultureInfo.InvariantCulture,"Moisture curve generation completed with the following details:{0}{1}", Environment.NewLine, message.ToString());

        }

        private double GetA()
        {
            return MoistureCurve.GetA(WetVoltage, DryVoltage, WetPercent, DryPercent);
        }

        private double GetB(double a)
        {
            return MoistureCurve.GetB(a, DryVoltage, DryPercent);
        }

        public class CurveNameState : CalibrationState
        {
            private readonly MoistureCurveCalibrator _calibrator;

            /// <summary>
            /// First wizard step. It always asks for the curve name, and may also ask for chamber
            /// inserts.
            /// </summary>
            public CurveNameState(MoistureCurveCalibrator calibrator)
            {
                _calibrator = calibrator;
                Message = Resource.EnterCurveName;
                SettingProperties.Add(_calibrator.CurveNameProperty);

                var grainMeasurer = _calibrator._grainMeasurer;
                // The chamber-inserts setting is offered only when the measurer uses internal test
                // weight and exposes the "MinimumWeightThresholdOverride" info in the chamber
                // grouping. The casts require the measurer to be a ComponentContainer and a
                // Device, otherwise they throw.
                if (grainMeasurer.TestWeightType != TestWeightType.External &&
                    grainMeasurer.TestWeightType == TestWeightType.Internal &&
                    ((ComponentContainer)grainMeasurer).FindInfoByPropertyName("MinimumWeightThresholdOverride", ReservedPropertyGroupings.ChamberInfoGrouping) != null)
                {
                    // A measurer that has any module whose name contains "BDS" never gets the
                    // inserts setting.
                    if (!((Device)grainMeasurer).DeviceModules.Any(m => m.ModuleName.Contains("BDS")))
                    {
                        SettingProperties.Add(_calibrator.ChamberInsertsProperty);
                    }
                }

                TransitionMessage = Resource.MoistureCurveWizard_SettingUpForSampling;
            }

            public override bool CanTransition => true;

            public override CalibrationStateTransition Transition()
            {
                try
                {
                    // The tare target is chosen in this order: the measurer, then the calibrator
                    // itself, then the configurable device. If none of them is tarable, the wizard
                    // moves on without taring.
                    var tarableDevice = _calibrator.GrainMeasurer as ITarableDevice ??
                                        _calibrator as ITarableDevice;
                    if (tarableDevice == null)
                        tarableDevice = _calibrator.MoistureCurveConfigurable as ITarableDevice;

                    tarableDevice?.Tare();
                    return new CalibrationStateTransition(new LowSampleState(_calibrator));
                }
                catch (Exception ex)
                {
                    // A failure while taring becomes an error transition that carries the
                    // exception message, and the state does not advance.
                    return new CalibrationStateTransition(ex.Message, ex);
                }
            }
        }

        public class GenerationCompleteState : CalibrationState
        {
            private readonly bool _isValidCurve;
            private readonly MoistureCurveCalibrator _calibrator;

            /// <summary>
            /// Final step. It checks the curve that HighSampleState stored on the calibrator, so
            /// that curve must not be null here.
            /// </summary>
            public GenerationCompleteState(MoistureCurveCalibrator calibrator)
            {
                _isValidCurve = true;
                _calibrator = calibrator;

                var curve = calibrator.MoistureCurve;
                // Validate the new curve
                if (curve.MoisturePoints.Count > 2)
                {
                    MoisturePoint previous = null;

                    foreach (var moisturePoint in curve.MoisturePoints)
                    {
                        if (previous == null)
                        {
                            previous = moisturePoint;
                        }
                        else
                        {
                            if (previous.Moisture > moisturePoint.Moisture ||
                                 previous.Voltage > moisturePoint.Voltage)
                            {
                                _isValidCurve = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    _isValidCurve = false;
                }

                if (_isValidCurve)
                {
                    Message = Resource.MoistureCurveWizard_CompetedSuccessfullyMessage;
                }
                else
                {
                    Message = Resource.Invalid_curve_generated___Please_attempt_calibration_again;
                }
            }

            /// <summary>
            /// The result is inverted on purpose: a valid curve ends the wizard, and only an
            /// invalid one allows a transition back to resampling.
            /// </summary>
            public override bool CanTransition
            {
                get
                {
                    if (_isValidCurve)
                        return false;
                    return true;
                }
            }

            public override CalibrationStateTransition Transition()
            {
                // An invalid curve restarts at the dry sample and keeps the same curve name. For a
                // valid curve this returns null, because no further transition is offered.
                if(!_isValidCurve)
                    return new CalibrationStateTransition(new LowSampleState(_calibrator));
                return null;
            }
        }

        public class HighSampleState : CalibrationState
        {
            private readonly MoistureCurveCalibrator _calibrator;

            public HighSampleState(MoistureCurveCalibrator calibrator)
            {
                if (calibrator == null)
                {
                    throw new ArgumentNullException(nameof(calibrator));
                }

                // Third step. It collects the wet moisture percent and then runs the wet sample.
                _calibrator = calibrator;
                Message = Resource.EnterHighMoisture;
                SettingProperties.Add(_calibrator.WetMoisturePercentProperty);
                TransitionMessage = Resource.Calibration_RunningSample;
            }

            public override bool CanTransition => true;

            public override CalibrationStateTransition Transition()
            {
                try
                {
                    // The calibration cycle must finish before the voltage and temperature
                    // properties are read, because those reads take the values the cycle produced.
                    _calibrator.MoistureCurveConfigurable.RunCalibrationCycle();

                    // The device reports millivolts, and this converts the reading to volts to
                    // match DryVoltage.
                    _calibrator.WetVoltage = (double)UnitConverter.ConvertValue(_calibrator.MoistureCurveConfigurable.MoistureVoltageProperty.Value, Unit.Millivolts, Unit.Volts);
                    _calibrator.ProbeTemperature = Convert.ToDouble(_calibrator.MoistureCurveConfigurable.MoistureProbeTemperatureProperty.Value);

                    // Voltages need to be in ascending order (lowest voltage value to highest voltage value) this helps
                    // produce a *somewhat* monotonic moisture curve.  If the dry sample comes back higher than wet voltage we need
                    // to prompt if they simply mixed up the samples. Also works if they put the wet electrode in the dry sample and
                    // the dry electrode in the wet sample.
                    if (_calibrator.WetVoltage < _calibrator.DryVoltage)
                    {
                        ToastNotification.SendError(Resource.Invalid_wet_sample___Voltage_read_higher_than_the_dry_sample___Try_running_the_wet_sample_again,Resource.Invalid_Calibration);
                        // Returning this same state instance keeps the user on the wet step with
                        // DryVoltage unchanged. Equal wet and dry voltages pass this check.
                        return new CalibrationStateTransition(this);
                    }

                    MoistureCurve curve;
                    if (_calibrator.MoistureCurveConfigurable.IsLinearCurveDevice)
                    {
                        // Linear devices get a linear curve and all other devices get the
                        // non-linear one. Both are built from the same name, temperature, two
                        // voltages and two percents.
                        curve = MoistureCurve.CreateNewLinearCurve(_calibrator.CurveName, _calibrator.ProbeTemperature, _calibrator.WetVoltage,
                            _calibrator.DryVoltage, _calibrator.WetPercent, _calibrator.DryPercent);
                    }
                    else
                    {
                        curve = MoistureCurve.CreateNewCurve(_calibrator.CurveName, _calibrator.ProbeTemperature, _calibrator.WetVoltage,
                            _calibrator.DryVoltage, _calibrator.WetPercent, _calibrator.DryPercent);
                    }

                    // The curve is written to the device before it is stored on the calibrator. If
                    // UpdateCurve throws, MoistureCurve keeps its previous value and the catch
                    // returns an error transition.
                    _calibrator.MoistureCurveConfigurable.UpdateCurve(curve);
                    _calibrator.MoistureCurve = curve;

                    return new CalibrationStateTransition(new GenerationCompleteState(_calibrator));
                }
                catch (Exception ex)
                {
                    return new CalibrationStateTransition(ex.Message, ex);
                }
            }
        }

        public class LowSampleState : CalibrationState
        {
            private readonly MoistureCurveCalibrator _calibrator;

            public LowSampleState(MoistureCurveCalibrator calibrator)
            {
                if(calibrator == null)
                    throw new ArgumentNullException("calibrator");

                // Second step, which is also where an invalid curve restarts. It collects the dry
                // moisture percent and then runs the dry sample.
                _calibrator = calibrator;
                Message = Resource.EnterLowMoisture;
                SettingProperties.Add(_calibrator.DryMoisturePercentProperty);
                TransitionMessage = Resource.Calibration_RunningSample;
            }

            public override bool CanTransition => true;
            public override CalibrationStateTransition Transition()
            {
                try
                {
                    _calibrator.MoistureCurveConfigurable.RunCalibrationCycle();

                    // The dry voltage is only stored here; it is compared against the wet voltage
                    // in HighSampleState.
                    _calibrator.DryVoltage = (double)UnitConverter.ConvertValue(_calibrator.MoistureCurveConfigurable.MoistureVoltageProperty.Value, Unit.Millivolts, Unit.Volts);
                    return new CalibrationStateTransition(new HighSampleState(_calibrator));
                }
                catch (Exception ex)
                {
                    return new CalibrationStateTransition(ex.Message, ex);
                }
            }
        }

        private class CurveNameValidator : TextPropertyValueValidator
        {
            private List<string> _curveNames;

            public CurveNameValidator(IMoistureCurveConfigurable grainGage) : base(1, 18)
            {
                FindExistingCurves(grainGage);
            }

            /// <summary>
            /// The value is returned unchanged, so a name with surrounding spaces is kept as typed
            /// and is not trimmed before the duplicate check.
            /// </summary>
            public override object Coerce(object value)
            {
                return value;
            }

            /// <summary>
            /// The checks run in this order: base rules, blank name, duplicate name, then invalid
            /// file-name characters. The first failure throws a PropertyValueValidationException
            /// carrying its resource message.
            /// </summary>
            protected override void ValidateValue(object value)
            {
                base.ValidateValue(value);
                var stringValue = (string)value;

                if (string.IsNullOrWhiteSpace(stringValue))
                {
                    throw new PropertyValueValidationException(Resource.MoistureCurveEditViewModel_this_Curve_name_required);
                }

                // The duplicate test is an exact, case-sensitive match, so "Corn" and "corn" count
                // as different names.
                if (_curveNames != null && _curveNames.Find(c => c == stringValue) != null)
                {
                    throw new PropertyValueValidationException(Resource.MoistureCurveEditViewModel_this_A_moisture_curve_with_this_name_already_exists_);
                }

                if (stringValue.ContainsInvalidFileNameCharacters())
                {
                    throw new PropertyValueValidationException(Resource.MoistureCurveEditViewModel_this_Name_contains_invalid_characters);
                }
            }

            private void FindExistingCurves(IMoistureCurveConfigurable grainGage)
            {
                _curveNames = grainGage.GetAvailableMoistureCurveNames().ToList();
            }
        }
    }
}
