/*
 * Drives the sample-collection step of a chamber calibration. The user enters known moisture, test
 * weight or constituent values, and RunSample asks the grain gage to process a sample and waits on
 * its calibration states. Meanwhile sub-cycle events append one CycleInfo per sub-cycle to
 * Samples. InvalidateCanTransition recomputes from Samples whether the current calibration type
 * has enough distinct values. Transition checks the same counts, may warn about a narrow moisture
 * range or load a reference curve, then finishes the calibration on the device and hands Samples
 * and any constituent offsets to a FinishChamberCalibration state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ViewModels;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;
using Mvvm.Overlay.Notification;
using Resource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Devices.Plugin.H2.ChamberCalibration
{
    public class ChamberCalibrationSampleState : ChamberCalibrationState
    {
        // property level vars 
        private readonly MoistureCurve _baseCalibration;
        private readonly string _calibrationName;
        private readonly H2ChamberCalibration _calibrator;
        private readonly int _chamberInsertsCount;
        private readonly IH2GrainGage _grainGage;

        /// <summary>
        /// Not readonly because Transition can switch a Full calibration to MoistureCurve.
        /// _calibrator.CalibrationType keeps the type it was given, so the checks in Transition
        /// that read it still see the original type.
        /// </summary>
        private ChamberCalibrationType _calibrationType;
        /// <summary>
        /// Cached result of InvalidateCanTransition; a change raises PropertyChanged for
        /// CanTransition.
        /// </summary>
        private bool _canTransition;
        /// <summary>
        /// Number of sub-cycles that finished during the current RunSample. It is reset when
        /// RunSample starts, used in each sample's "cycle.subcycle" label, and used to detect a
        /// missing sub-cycle event.
        /// </summary>
        private int _subCycleCount;

        /// <summary>
        /// Raised once for each sub-cycle sample added to Samples, from the sub-cycle event
        /// handler, with the new CycleInfo.
        /// </summary>
        public event EventHandler<CycleInfo> DataReceived;

        public ChamberCalibrationSampleState(string calibrationName, int chamberInsertsCount, IH2GrainGage grainGage, IApplicationServiceProvider serviceProvider, ChamberCalibrationType calibrationType, MoistureCurve baseCalibration, H2ChamberCalibration calibrator)
            : base(serviceProvider)
        {
            _baseCalibration = baseCalibration;
            _calibrationName = calibrationName;
            _calibrationType = calibrationType;
            _calibrator = calibrator;
            _chamberInsertsCount = chamberInsertsCount;
            _grainGage = grainGage;
            // The prompt depends on which values the type needs; MultiGrain and MultiGrainCement
            // gages in a Full calibration are only asked for moisture. An unrecognized type throws
            // before any collection is created.
            switch (calibrationType)
            {
                case ChamberCalibrationType.MoistureCurve:
                case ChamberCalibrationType.MoistureAdjust:
                case ChamberCalibrationType.M2Adjust:
                    Message = Devices.Properties.Resource.EnterKnownMoisture;
                    break;
                case ChamberCalibrationType.ScioAdjust:
                    Message = Devices.Properties.Resource.Enter_known_constituent_values_for_the_sample_;
                    break;
                case ChamberCalibrationType.TestWeight:
                    Message = Resource.CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_;
                    break;
                case ChamberCalibrationType.Full:
                    Message = grainGage.GrainGageType == GrainGageType.MultiGrain || grainGage.GrainGageType == GrainGageType.MultiGrainCement
                        ? Devices.Properties.Resource.CalibrationSampleState_CalibrationSampleState_Enter_the_known_Moisture_for_the_sample_
                        : Devices.Properties.Resource.EnterKnownMoistureTestWeight;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("calibrationType", calibrationType, null);
            }
            // Keys are lowercased when copied into each sample's ReferenceConstituents, so they
            // match the lowercased names used by CalculateConstituentOffsets.
            KnownConstituents = new Dictionary<string, String>();
            TransitionMessage = Devices.Properties.Resource.Processing;
            Samples = new List<CycleInfo>();
        }

        /// <summary>
        /// Sample collection has to end through Transition, so exiting from this state is refused.
        /// </summary>
        public override bool CanExitCalibration => false;

        public override bool CanTransition => _canTransition;

        public int CycleCount { get; private set; }

        public double? KnownMoisture { get; set; }

        public double? KnownTestWeight { get; set; }

        public Dictionary<string, String> KnownConstituents { get; set; }

        /// <summary>
        /// Stored in CustomView; reading returns null when the stored view is not an IView.
        /// </summary>
        public IView View
        {
            get { return CustomView as IView; }
            set { CustomView = value; }
        }

        public IList<CycleInfo> Samples { get; }

        public ChamberCalibrationCycleViewModel ViewModel { get; set; }

        /// <summary>
        /// Returns the prompt RunSample reports when neither a known moisture nor a known test
        /// weight was entered. MultiGrain and MultiGrainCement gages get the moisture prompt for
        /// any calibration type, and a null gage falls through to the type-based prompt.
        /// </summary>
        private String GetButtonMessage()
        {
            if (_grainGage != null)
            {
                if (_grainGage.GrainGageType == GrainGageType.MultiGrain ||
                    _grainGage.GrainGageType == GrainGageType.MultiGrainCement)
                {
                    return Devices.Properties.Resource.EnterMoistureToCycle;
                }
            }
            switch (_calibrationType)
            {
                case ChamberCalibrationType.MoistureCurve:
                case ChamberCalibrationType.MoistureAdjust:
                case ChamberCalibrationType.M2Adjust:
                    return Devices.Properties.Resource.EnterMoistureToCycle;
                case ChamberCalibrationType.ScioAdjust:
                    return Devices.Properties.Resource.Enter_constituent_values_to_cycle_;
                case ChamberCalibrationType.TestWeight:
                    return Resource.CalibrationSampleState_GetButtonMessage_Enter_test_weight_to_cycle;
                case ChamberCalibrationType.Full:
                    return Devices.Properties.Resource.InvalidMoistureTestWeight;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Recomputes CanTransition from Samples. RunSample calls it in its finally block, so it
        /// runs after every sample attempt, successful or not.
        /// </summary>
        public void InvalidateCanTransition()
        {
            // Sub-samples of one cycle are labeled "cycle.subcycle", so grouping by the part
            // before the dot counts cycles rather than sub-samples: "2.1" and "2.2" with a test
            // weight count as one.
            var testWeightSampleCount = Samples.Where(n => n.TestWeight2 != null).GroupBy(n => n.DisplayCycleNumber.Split('.').FirstOrDefault()).Count();
            var moistureSampleCount = Samples.Where(n => n.Moisture2 != null).GroupBy(n => n.DisplayCycleNumber.Split('.').FirstOrDefault()).Count();
            // Moisture2 holds the entered moisture as invariant text, identical for every
            // sub-sample of a cycle. Parsing it back and keeping only unique values means two
            // cycles both entered at 15.5 give a count of 1.
            List<Double> distinctSampleMoisture = new List<double>();
            if (Samples.Count > 0)
            {
                foreach (var sample in Samples)
                {
                    if (sample.Moisture2 != null)
                    {
                        var m = Convert.ToDouble(sample.Moisture2, CultureInfo.InvariantCulture);
                        if (!distinctSampleMoisture.Contains(m))
                        {
                            distinctSampleMoisture.Add(m);
                        }
                    }
                }
            }
            else
            {
                // With Samples emptied, cycle numbering restarts, so the next RunSample labels its
                // samples from 1.
                CycleCount = 0;
            }
            var previousCanTransition = _canTransition;
            switch (_calibrationType)
            {
                case ChamberCalibrationType.MoistureCurve:
                    _canTransition = distinctSampleMoisture.Count >= 2;
                    break;
                case ChamberCalibrationType.MoistureAdjust:
                case ChamberCalibrationType.M2Adjust:
                    _canTransition = distinctSampleMoisture.Count >= 1;
                    break;
                case ChamberCalibrationType.ScioAdjust:
                    _canTransition = distinctSampleMoisture.Count >= 2;
                    break;
                case ChamberCalibrationType.TestWeight:
                    _canTransition = testWeightSampleCount >= 1;
                    break;
                // GrainWizard test weight gages need only two distinct moistures. Other gages need
                // one test weight cycle and two cycles with moisture, where moistureSampleCount
                // counts cycles rather than distinct values.
                case ChamberCalibrationType.Full:
                    if (_grainGage.TestWeightType == TestWeightType.GrainWizard)
                    {
                        _canTransition = distinctSampleMoisture.Count >= 2;
                    }
                    else
                    {
                        _canTransition = testWeightSampleCount >= 1 && moistureSampleCount >= 2;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Raising only on change keeps a sample that does not alter the outcome from sending a
            // notification.
            if (_canTransition != previousCanTransition)
            {
                OnPropertyChanged(nameof(CanTransition));
            }
        }

        /// <summary>
        /// Validates the collected samples and picks the next step. A transition built from this
        /// state keeps the user collecting samples, and null is returned when no reference curve is
        /// chosen. A transition with a message and exception reports a device failure, and success
        /// moves to FinishChamberCalibration.
        /// </summary>
        public override CalibrationStateTransition Transition()
        {
            Logger.InfoFormatted("Chamber calibration transition after {0} samples", Samples.Count);

            // Same per-cycle test weight count as in InvalidateCanTransition.
            var testWeightSampleCount = Samples.Where(n => n.TestWeight2 != null).GroupBy(n => n.DisplayCycleNumber.Split('.').FirstOrDefault()).Count();            
            List<Double> distinctSampleMoistures = new List<double>();
            if (Samples.Count > 0)
            {
                foreach (var sample in Samples)
                {
                    if (sample.Moisture2 != null)
                    {
                        var m = Convert.ToDouble(sample.Moisture2, CultureInfo.InvariantCulture);
                        if (!distinctSampleMoistures.Contains(m))
                        {
                            distinctSampleMoistures.Add(m);
                        }
                    }
                    // Each sample is logged with its entered moisture and test weight alongside
                    // the readings taken at its sub-cycle.
                    Logger.InfoFormatted("Calibration Sample {0} Weight {1} Moisture {2} TestWeight {3} Volt {4} OscF {5} OscV {6} ProbeTemp {7}", sample.DisplayCycleNumber, sample.Weight, sample.Moisture2, sample.TestWeight2, sample.DisplayPlot, sample.OscF, sample.OscV, sample.ProbeTemperature);
                }
            }
            else
            {
                // Only a warning: evaluation continues, and the type checks below then produce
                // their own missing-sample message.
                ToastNotification.SendWarning(Devices.Properties.Resource.AtLeast1SampleRequiredMessage,
                    Devices.Properties.Resource.SampleRequired);
            }

            string remainingSampleMessage;
            // Picks the first unmet requirement for the type, or null when all are met; the
            // message is shown only after the range check and the Full-to-MoistureCurve switch
            // below. MoistureCurve and ScioAdjust count RunSample calls through CycleCount here,
            // while the other types count distinct moistures or test weight cycles.
            switch (_calibrationType)
            {
                case ChamberCalibrationType.MoistureCurve:
                    remainingSampleMessage = CycleCount >= 2 ? null : Devices.Properties.Resource.Calibration_requires_at_least_2_samples_for_Moisture_Curve;
                    break;
                case ChamberCalibrationType.MoistureAdjust:
                case ChamberCalibrationType.M2Adjust:
                    remainingSampleMessage = distinctSampleMoistures.Count >= 1 ? null : Devices.Properties.Resource.Moisture_sample_is_required;
                    break;
                case ChamberCalibrationType.TestWeight:
                    remainingSampleMessage = testWeightSampleCount >= 1 ? null : Devices.Properties.Resource.Test_weight_sample_is_required_for_sample;
                    break;
                case ChamberCalibrationType.ScioAdjust:
                    remainingSampleMessage = CycleCount >= 2 ? null : Devices.Properties.Resource.Calibration_requires_at_least_2_samples_for_Scio;
                    break;
                // For a non-GrainWizard Full calibration the test weight requirement is reported
                // before the moisture one, so only one message is shown at a time.
                case ChamberCalibrationType.Full:
                    if (_grainGage.TestWeightType == TestWeightType.GrainWizard)
                    {
                        remainingSampleMessage = distinctSampleMoistures.Count >= 2 ? null : Devices.Properties.Resource.At_least_2_moisture_samples_are_required;
                    }
                    else if (testWeightSampleCount < 1)
                    {
                        remainingSampleMessage = Devices.Properties.Resource.Test_weight_sample_is_required;
                    }
                    else if (distinctSampleMoistures.Count < 2)
                    {
                        remainingSampleMessage = Devices.Properties.Resource.At_least_2_moisture_samples_are_required;
                    }
                    else
                    {
                        remainingSampleMessage = null;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Moisture range check
            if (distinctSampleMoistures.Count > 1)
            {
                var moistureRange = distinctSampleMoistures.Max() - distinctSampleMoistures.Min();

                if (moistureRange < 3)
                {
                    // Starts as true so that choosing Ignore, whose command does nothing,
                    // continues; only Return sets it false. Wait blocks until the user picks an
                    // action.
                    bool ignore = true;
                    Logger.WarnFormatted("Moisture range was only {0} and expected to be at least 3 percent.", moistureRange);
                    BlockingUserNotification.SendWarning(Devices.Properties.Resource.MoistureRangeWarning,
                        Devices.Properties.Resource.InsufficientMoistureRange,
                        new UserNotificationAction(new RelayCommand(() => { }), Resource.CalibrationSampleState_Transition_Ignore),
                        new UserNotificationAction(new RelayCommand(() => ignore = false), Resource.CalibrationSampleState_Transition_Return))
                        .Wait();

                    if (!ignore)
                    {
                        // Returning this state lets the user add samples with a wider moisture
                        // spread.
                        return new CalibrationStateTransition(this);
                    }
                }
            }

            // Checked before remainingSampleMessage so that a Full calibration with one moisture
            // value is converted rather than rejected. The view model is re-initialized for
            // MoistureCurve with the SCiO constituent list or an empty one, and the cleared inputs
            // force new entries.
            if (_calibrationType == ChamberCalibrationType.Full &&
                distinctSampleMoistures.Count == 1 && testWeightSampleCount >= 1)
            {
                // When the user has not provided a moisture curve, use the cal weights to generate one.
                var newState = ChamberCalibrationType.MoistureCurve;
                KnownMoisture = null;
                KnownTestWeight = null;
                Message = Devices.Properties.Resource.EnterKnownMoisture;
                _calibrationType = newState;
                ViewModel.Initialize(this, _grainGage, newState, _calibrator.ScioConstituents ?? Array.Empty<string>());
                ViewModel.KnownMoisture = null;
                ViewModel.KnownTestWeight = null;
                ViewModel.CalibrationType = newState;
                return new CalibrationStateTransition(this);
            }

            // Any unmet requirement found by the switch above keeps the user in this state.
            if (!string.IsNullOrEmpty(remainingSampleMessage))
            {
                UserNotification.SendWarning(remainingSampleMessage, Resource.Cannot_proceed);
                return new CalibrationStateTransition(this);
            }
            // Reached when the type's requirement is met but there are still fewer than two
            // moistures for a non-SCiO model, or no test weight for a non-GrainWizard gage, as
            // with MoistureAdjust and one moisture. A reference curve is then loaded onto the
            // device, except when the calibrator's type is ScioAdjust.
            if ((distinctSampleMoistures.Count < 2 && _calibrator.MoistureModel != MoistureModelType.SCiO) ||
                (testWeightSampleCount == 0 && _grainGage.TestWeightType != TestWeightType.GrainWizard))
            {
                if (_calibrator.CalibrationType != ChamberCalibrationType.ScioAdjust)
                {
                    // WN-3335 Better messaging for why we can't continue
                    string message;
                    // The message tells the user why a curve is being asked for; with two or more
                    // moistures the only reason left is the missing test weight.
                    if (distinctSampleMoistures.Count == 0)
                    {
                        message = Resource.CalibrationSampleState_Transition_No_moisture_samples_were_provided__To_complete_the_calibration__an_existing_moisture_curve_will_be_used_;
                    }
                    else if (distinctSampleMoistures.Count == 1)
                    {
                        message = Resource.CalibrationSampleState_Transition_Only_1_moisture_sample_was_provided__To_complete_calibration__select_a_moisture_curve_to_adjust_;
                    }
                    else // (testWeightSampleCount == 0)
                    {
                        message = Resource.CalibrationSampleState_Transition_No_test_weight_samples_were_provided__To_complete_calibration__select_an_existing_calibration_to_use_for_test_weight_data_;
                    }

                    // Calibrating without insufficient moisture samples
                    MoistureCurve curve = _baseCalibration ?? CalibrationSelectorMessage.SelectCalibration(_grainGage.MoistureCurveConfigurable, message);
                    if (curve == null)
                    {
                        return null;
                    }
                    var commandResult = _grainGage.Commands.MoistureCurve.LoadMoistureCurve(curve);
                    // Waits up to 20 seconds for the device to store the curve; a failure ends the
                    // calibration with an error transition carrying the command's exception.
                    commandResult.Wait(true, 20000);
                    if (!commandResult.CompletedSuccessfully)
                    {
                        Logger.Error("Failed to store calibration curve.  Chamber calibration will be aborted");
                        return new CalibrationStateTransition(Resource.CalibrationSampleState_Transition_Failed_to_store_reference_calibration_curve_to_the_GrainGage__Calibration_will_be_aborted_, commandResult.Exception);
                    }
                }
            }
            // The device must acknowledge the finish command within 5 seconds; a timeout without
            // an exception is reported as a TimeoutException.
            var finishCommand = _grainGage.Commands.Calibration.FinishChamberCalibration();
            if (CommandHandler.WaitOnResult(finishCommand, true, 5000) !=
                CommandHandlerWaitResult.Completed
                || !finishCommand.CompletedSuccessfully)
            {
                Logger.Error("Finish chamber calibration command failed.");
                return new CalibrationStateTransition(Devices.Properties.Resource.FailedToFinishCommand, finishCommand.Exception ?? new TimeoutException(Devices.Properties.Resource.CommandTimedOut));
            }

            // Wait for state transition
            var stateResult = H2CalibrationState.Wait(_grainGage, CalibrationCommands.State.Complete, Devices.Properties.Resource.CalibrationSampleState_Transition_Timeout_awaiting_calibration_completion__Power_cycle_graingage__reconnect_and_try_again_, 25000);
            // A non-null result from waiting up to 25 seconds for the Complete state is passed on
            // as the transition.
            if (stateResult != null)
            {
                return stateResult;
            }
            // With a SCiO moisture model, the calibrator's crop is stored on the device after
            // completion, or an empty string when none was set.
            if (_calibrator.MoistureModel == MoistureModelType.SCiO)
            {
                if (!_grainGage.Commands.MoistureCurve.StoreScioCrop(_calibrator.ScioCrop ?? string.Empty))
                {
                    return new CalibrationStateTransition(Alta.Properties.Resource.ChamberCalibrationSampleState_Transition_Failed_to_store_SCiO_crop_, finishCommand.Exception ?? new TimeoutException(Devices.Properties.Resource.CommandTimedOut));
                }
            }

            // Offsets are computed only for a ScioAdjust calibrator; every other type passes an
            // empty dictionary on.
            Dictionary<String, double> constituentOffsets = new Dictionary<string, double>();
            if (_calibrator.CalibrationType == ChamberCalibrationType.ScioAdjust)
            {
                constituentOffsets = CalculateConstituentOffsets();
            }
            // The calibrator and the next state share the same Samples list.
            _calibrator.MoistureSamples = Samples;
            return new CalibrationStateTransition(new FinishChamberCalibration(_calibrationName, _chamberInsertsCount, _grainGage, ServiceProvider, Samples, _calibrator,constituentOffsets));
        }

        /// <summary>
        /// For each SCiO constituent plus moisture, in lowercase alphabetical order, averages
        /// reference minus measured over the samples that have non-blank values for both. For
        /// example, references 14 and 16 against readings 13.5 and 15.7 give (0.5 + 0.3) / 2 = 0.4.
        /// A constituent without such samples gets no entry.
        /// </summary>
        private Dictionary<String, double> CalculateConstituentOffsets()
        {
            Dictionary<String, double> offsets = new Dictionary<string, double>();
            foreach (var constituent in _calibrator.ScioConstituents.Append("moisture").Select(s => s.ToLowerInvariant()).OrderBy(s => s))
            {
                var constituentValues = Samples.Where(s => s.Constituents.ContainsKey(constituent) && !String.IsNullOrWhiteSpace(s.Constituents[constituent])
                    && s.ReferenceConstituents.ContainsKey(constituent) && !String.IsNullOrWhiteSpace(s.ReferenceConstituents[constituent]))
                    .Select(s => (Convert.ToDouble(s.Constituents[constituent]), Convert.ToDouble(s.ReferenceConstituents[constituent]))).ToArray();
                if (constituentValues.Any())
                {
                    var offset = constituentValues.Average(p => p.Item2 - p.Item1);
                    offsets.Add(constituent.ToLowerInvariant(), offset);
                    Logger.Info($"Computed offset {offset} for constituent {constituent}.");
                }
                else
                {
                    Logger.Info($"Not generating offset for constituent {constituent} because there were no valid samples to average.");
                }
            }
            return offsets;
        }

        /// <summary>
        /// Runs one calibration cycle: it validates the entered values, sends them to the gage, and
        /// waits through the device's sample input states while OnSubCycleStateChanged records the
        /// sub-samples. It returns success with a null transition, or failure with a transition
        /// describing why.
        /// </summary>
        public async Task<(bool success, CalibrationStateTransition transition)> RunSample()
        {
            // Incremented first, so CycleCount counts every attempt, including ones that fail
            // validation below.
            CycleCount++;
            _subCycleCount = 0;
            Logger.Debug($"Starting chamber calibration cycle number {CycleCount}");

            // Attached for the duration of this call and detached in finally, so sub-cycle events
            // outside a sample run add nothing to Samples.
            _grainGage.Commands.H2StateInfo.IsSubCycleStartedChanged += OnSubCycleStateChanged;
            try
            {
                // For a SCiO model, the gage's ScioModule is switched to the calibration's crop
                // before sampling. This is skipped during a TestWeight calibration or when that
                // crop is already active.
                if (_calibrator.MoistureModel == MoistureModelType.SCiO)
                {
                    var gg = _grainGage as IH3GrainGage;
                    if (gg != null &&
                        gg.ScioModule.ActiveCrop != _calibrator.ScioCrop &&
                        _calibrator.CalibrationType != ChamberCalibrationType.TestWeight)
                    {
                        await gg.ScioModule.SetActiveCrop(_calibrator.ScioCrop);
                    }
                }

                if (KnownMoisture == null && KnownTestWeight == null)
                {
                    var message = GetButtonMessage();
                    return (false, new CalibrationStateTransition(message, new DeviceCommandException(Devices.Properties.Resource.CalibrationFailed)));
                }

                // Both values must lie between 1 and 100, which also keeps the scaled values below
                // within Int16 range: 100 becomes 10000 for moisture and 1000 for test weight.
                if (KnownMoisture != null && (KnownMoisture < 1 || KnownMoisture > 100))
                {
                    return (false, new CalibrationStateTransition(Devices.Properties.Resource.InvalidMoisture, new DeviceCommandException(Devices.Properties.Resource.CalibrationFailed)));
                }

                if (KnownTestWeight != null && (KnownTestWeight < 1 || KnownTestWeight > 100))
                {
                    return (false, new CalibrationStateTransition(Devices.Properties.Resource.InvalidTestWeight, new DeviceCommandException(Devices.Properties.Resource.CalibrationFailed)));
                }

                // The device takes moisture in hundredths and test weight in tenths, so 15.5
                // becomes 1550 and 56.3 becomes 563.
                var moistureValue = KnownMoisture.Map(m => Convert.ToInt16(m * 100));
                var testWeight = KnownTestWeight.Map(t => Convert.ToInt16(t * 10));
                Logger.InfoFormatted("running calibration sample with moisture: {0} and testweight {1}", moistureValue, testWeight);
                var cmd = _grainGage.Commands.Calibration.ProcessSample(moistureValue, testWeight);
                // The command must complete within 5 seconds; a timeout without an exception is
                // reported as a TimeoutException.
                if (CommandHandler.WaitOnResult(cmd, true, 5000) != CommandHandlerWaitResult.Completed || !cmd.CompletedSuccessfully)
                {
                    return (false, new CalibrationStateTransition(Devices.Properties.Resource.ChamberCalibrationCycleFailed, cmd.Exception ?? new TimeoutException(Devices.Properties.Resource.CommandTimedOut)));
                }

                // The device must first enter SampleInputInProgress within 25 seconds and then
                // reach SampleInputComplete.
                var waitResult = H2CalibrationState.Wait(_grainGage, CalibrationCommands.State.SampleInputInProgress, Devices.Properties.Resource.CalibrationCommandTimeout, 25000);
                if (waitResult != null)
                {
                    return (false, waitResult);
                }

                // The completion timeout grows with the number of sub-samples: a MaxSubSampleCount
                // of 3 gives 3 * 10000 + 20000 = 50000 ms.
                var sampleTimeoutResult = H2CalibrationState.Wait(_grainGage, CalibrationCommands.State.SampleInputComplete, Devices.Properties.Resource.TimeoutAwaitingSampleTransition, _grainGage.MaxSubSampleCount * 10000 + 20000);
                if (sampleTimeoutResult != null)
                {
                    return (false, sampleTimeoutResult);
                }

                if (_subCycleCount == 0 || Samples.Count == 0)
                {
                    // Occasionally the Sub-Cycle event doesn't get issued here
                    // Adding in manual collection of the calibration sample here to ensure the data is gathered
                    Logger.Warn("Have not yet received the sub-cycle completion event to gather data");
                    var sw = Stopwatch.StartNew();
                    // The loop runs only while no sub-cycle has been counted; it polls every 20 ms
                    // and fails once more than 800 ms have passed.
                    while (_subCycleCount == 0)
                    {
                        if (sw.ElapsedMilliseconds > 800)
                        {
                            return (false, new CalibrationStateTransition(Resource.CalibrationSampleState_RunSample_Timeout_waiting_for_cycle_data, new InvalidOperationException()));
                        }
                        Thread.Sleep(20);
                    }
                }

                // Clearing the entered values makes the next cycle require fresh input; on any
                // failure above they are kept for a retry.
                KnownMoisture = null;
                KnownTestWeight = null;
                return (true, null);
            }
            finally
            {
                // Runs on every exit path, so CanTransition reflects whatever samples were
                // gathered, even after a failed cycle.
                InvalidateCanTransition();
                _grainGage.Commands.H2StateInfo.IsSubCycleStartedChanged -= OnSubCycleStateChanged;
                Logger.Debug($"Completed chamber calibration sample after {_subCycleCount} sub-cycles");
            }
        }

        /// <summary>
        /// Builds one CycleInfo for each finished sub-cycle from the gage's current plot readings
        /// and the values entered for this cycle. It labels the sample "CycleCount.subcycle", such
        /// as "2.3", appends it to Samples and raises DataReceived.
        /// </summary>
        private void OnSubCycleStateChanged(object sender, DevicePropertyChangedEventArgs<bool> e)
        {
            if (!e.NewValue) //NewValue False Means Sub Cycle Stopped
            {
                _subCycleCount++;
                Logger.InfoFormatted("Gathering sub-cycle {0} calibration data for cycle {1}", _subCycleCount, CycleCount);
                // Readings are taken when the sub-cycle stops, so they describe that sub-cycle.
                string moistureVoltage = _grainGage.Commands.H2PlotData.MoistureVoltage.GetConvertedValueAsStringInDisplayUnits();
                string weight = _grainGage.Commands.H2PlotData.ChamberWeight.GetConvertedValueAsStringInDisplayUnits();
                string moisture = _grainGage.MoistureDataSource.GetConvertedValueAsStringInDisplayUnits();
                string OscF = _grainGage.Commands.H2PlotData.OSCFrequency.Value.ToString(CultureInfo.InvariantCulture);
                string OscV = _grainGage.Commands.H2PlotData.OSCVoltage.Value.ToString(CultureInfo.InvariantCulture);
                string ProbeTemperature = _grainGage.Commands.H2PlotData.ProbeTemperature.Value.ToString(CultureInfo.InvariantCulture);

                CycleInfo sample = new CycleInfo(
                    moistureVoltage,
                    $"{CycleCount}.{_subCycleCount}",
                    weight,
                    String.Empty,
                    String.Empty,
                    false,
                    true,
                    false,
                    CycleCount,
                    CycleInfo.CycleType.SubSample,
                    255,
                    1,
                    _grainGage.TotalObservers)
                {
                    Moisture = moisture,
                    M2Moisture = moisture,
                    OscF = OscF,
                    OscV = OscV,
                    ProbeTemperature = ProbeTemperature
                };
                sample.Timestamp = DateTime.Now.ToString("G");
                sample.MoistureVoltage = moistureVoltage;
                // Moisture2 and TestWeight2 stay null when no value was entered, which is what the
                // counts in InvalidateCanTransition and Transition test for.
                sample.Moisture2 = KnownMoisture?.ToString(CultureInfo.InvariantCulture);
                sample.TestWeight2 = KnownTestWeight?.ToString(CultureInfo.InvariantCulture);
                // Measured SCiO constituents are stored under lowercased names with at most two
                // decimals, ready for comparison in CalculateConstituentOffsets.
                if (_grainGage is IH3GrainGage gg && gg.ScioModule != null)
                {
                    foreach (var property in gg.ScioModule.ConstituentDataSourceProperties)
                    {
                        sample.Constituents.Add(property.Name.ToLowerInvariant(), Convert.ToDouble(property.Value).ToString("0.##"));
                    }
                }

                foreach (var constituent in KnownConstituents)
                {
                    sample.ReferenceConstituents.Add(constituent.Key.ToLowerInvariant(), constituent.Value);
                }

                // The entered moisture is also stored as a reference constituent named "moisture",
                // so CalculateConstituentOffsets computes a moisture offset alongside the other
                // constituents.
                if (KnownMoisture != null)
                {
                    sample.ReferenceConstituents.Add("moisture", KnownMoisture.Value.ToString("0.##"));
                }

                Samples.Add(sample);
                RaiseDataReceived(sample);
            }
            else
            {
                // A started sub-cycle is only logged, numbered one past the sub-cycles already
                // finished.
                var cycle = _subCycleCount + 1;
                Logger.Debug($"Sub-cycle {cycle} started during chamber calibration");
            }
        }

        /// <summary>
        /// Derived classes can override this to change how new samples are announced.
        /// </summary>
        protected virtual void RaiseDataReceived(CycleInfo e)
        {
            DataReceived?.Invoke(this, e);
        }
    }
}
