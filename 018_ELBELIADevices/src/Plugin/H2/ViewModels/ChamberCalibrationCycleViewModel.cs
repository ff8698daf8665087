/*
 * Runs a calibration sampling screen: the user enters reference moisture, test weight or
 * constituent values, runs a cycle through the shared sample state, and the averaged sub-sample
 * results become a new cycle row in CycleData. Initialize has to come first, because it stores the
 * state and gauge, hooks their events, and decides which inputs the current calibration type
 * shows. PerformCycle pushes the entered values into the state and awaits RunSample on a worker
 * thread. It then averages that cycle's sub-samples and remembers the entered values for
 * LastValueCommand. Deleting a row asks the gauge firmware to drop the sample by index and
 * renumbers the later rows, and CanExecuteTransition recomputes CanProceedNext after every change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using JetBrains.Annotations;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ChamberCalibration;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using JS.Common.Logging;
using Microsoft.Scripting.Utils;
using Mvvm.Overlay;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.Plugin.H2.ViewModels
{
    /// <summary>
    /// Reference inputs are held in ReferenceValueEntryViewModel objects, and KnownMoisture and
    /// KnownTestWeight simply read and write their Value.
    /// </summary>
    public class ChamberCalibrationCycleViewModel : CycleDataQuadViewModel, ICustomCalibrationViewModel
    {
        private readonly ILogger _logger;
        private ObservableCollection<ReferenceValueEntryViewModel> _constituentEntryViewModels = new ObservableCollection<ReferenceValueEntryViewModel>();
        private string _cycleColorForeground;
        private ICommand _cycleCommand;
        private ChamberCalibrationSampleState _state;
        private IH2GrainGage _gateway;
        /// <summary>
        /// The next three fields hold the values entered for the last successful cycle.
        /// LastValueCommand uses them to refill the inputs.
        /// </summary>
        private double? _lastMoisture;
        private double? _lastTestWeight;
        private Dictionary<string, double?> _lastConstituents = new Dictionary<string, double?>();
        private bool _canProceedNext;
        private RelayCommand _lastValueCommand;
        private bool _propertiesAreReadOnly;
        private string _chamberCalibrationHelpStr;
        private string _transitionMessage;
        private bool _hasMoisture;
        /// <summary>
        /// Test weight is shown until Initialize decides otherwise; moisture starts hidden.
        /// </summary>
        private bool _hasTestWeight = true;
        private bool _hasM2Moisture;

        public ChamberCalibrationType CalibrationType { get; set; }

        public ChamberCalibrationCycleViewModel(ILogger logger)
        {
            _logger = logger;

            ShowCycleIcon = true;
            CycleColorForeground = "#FFFFFF";
            Status = Resource.ClickToRunASample;
            CycleColor = "#4CAF50";

            // The accepted ranges are 1 to 100 for moisture and 1 to 200 for test weight, both in
            // the units the user sees.
            MoistureEntryViewModel = new ReferenceValueEntryViewModel("Moisture", "%", 1d, 100d);
            TestWeightEntryViewModel = new ReferenceValueEntryViewModel("Test Weight", TestWeightDisplayUnits, 1d, 200d);
        }
        public ReferenceValueEntryViewModel MoistureEntryViewModel { get; }
        public ReferenceValueEntryViewModel TestWeightEntryViewModel { get; }

        public string CycleColorForeground
        {
            get { return _cycleColorForeground; }
            set { Set(ref _cycleColorForeground, value); }
        }

        public ICommand CycleCommand
        {
            // The command is created lazily, and CanCycle is re-evaluated whenever the command's
            // CanExecuteChanged is raised.
            get { return _cycleCommand ?? (_cycleCommand = new RelayCommand(PerformCycle, CanCycle)); }
        }

        public double? KnownMoisture
        {
            get { return MoistureEntryViewModel.Value; }
            set
            {
                MoistureEntryViewModel.Value = value;
            }
        }

        public double? KnownTestWeight
        {
            get { return TestWeightEntryViewModel.Value; }
            set
            {
                TestWeightEntryViewModel.Value = value;
            }
        }

        public string TestWeightDisplayUnits
        {
            get
            {
                // KnownTestWeight is entered in these display units and is converted back to
                // device units only when it is handed to the sample state.
                return DevicePropertyFormatter.ConvertToDisplayUnitsShort(GrainGageDataUnits.TestWeightDataSourceUnits);
            }
        }

        public string ChamberCalibrationHelpStr
        {
            get { return _chamberCalibrationHelpStr; }
            set { Set(ref _chamberCalibrationHelpStr, value); }
        }

        public string TransitionMessage
        {
            get { return _transitionMessage; }
            set { Set(ref _transitionMessage, value); }
        }

        public bool InvalidMoisture
        {
            // An invalid entry counts only while its field is shown. For example, an out-of-range
            // test weight does not block cycling when HasTestWeight is false.
            get { return MoistureEntryViewModel.IsInvalid && HasMoisture; }
        }

        public bool InvalidTestWeight
        {
            get { return TestWeightEntryViewModel.IsInvalid && HasTestWeight; }
        }

        public bool CanProceedNext
        {
            get { return _canProceedNext; }
            set
            {
                var wasValid = _canProceedNext;
                Set(ref _canProceedNext, value);
                if (wasValid != _canProceedNext)
                {
                    RaisePropertyChanged(nameof(CanProceedNext));
                }
            }
        }

        public ICommand LastValueCommand
        {
            get { return _lastValueCommand ?? (_lastValueCommand = new RelayCommand(LoadLastValue, CanLoadLastValue)); }
        }

        public bool HasTestWeight
        {
            get { return _hasTestWeight; }
            set { Set(ref _hasTestWeight, value); }
        }

        public bool PropertiesAreReadOnly
        {
            get { return _propertiesAreReadOnly; }
            set { Set(ref _propertiesAreReadOnly, value); }
        }

        public bool HasMoisture
        {
            get { return _hasMoisture; }
            set
            {
                Set(ref _hasMoisture, value);
            }
        }

        public bool HasM2Moisture
        {
            get { return _hasM2Moisture; }
            set { Set(ref _hasM2Moisture, value); }
        }

        public ObservableCollection<ReferenceValueEntryViewModel> ConstituentEntryViewModels
        {
            get { return _constituentEntryViewModels; }
            set
            {
                Set(ref _constituentEntryViewModels, value);
            }
        }

        private bool CanLoadLastValue()
        {
            // The button is off when any shown field already equals its remembered value. For
            // example, with moisture shown, a remembered 14.5 and a current 14.5, it returns false
            // even if test weight differs.
            if ((HasMoisture && KnownMoisture == _lastMoisture)
                || (HasTestWeight && KnownTestWeight == _lastTestWeight))
            {
                return false;
            }

            // The button is on when at least one shown field has a remembered value. Constituents
            // play no part in this decision.
            if ((HasMoisture && _lastMoisture.HasValue)
                || (HasTestWeight && _lastTestWeight.HasValue))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Values are copied regardless of the Has flags, but only when a remembered value exists,
        /// so a missing one leaves the current input untouched.
        /// </summary>
        private void LoadLastValue()
        {
            if (_lastMoisture.HasValue)
            {
                KnownMoisture = _lastMoisture.Value;
            }

            if (_lastTestWeight.HasValue)
            {
                KnownTestWeight = _lastTestWeight.Value;
            }

            // Remembered constituents are matched to the current entries by DisplayName. Names
            // with no matching entry are skipped, and remembered nulls are written back as nulls.
            foreach (var pair in _lastConstituents)
            {
                var knownConstituent = ConstituentEntryViewModels?.FirstOrDefault(c => c.DisplayName == pair.Key);
                if (knownConstituent != null)
                {
                    knownConstituent.Value = pair.Value;
                }
            }
        }

        private async void PerformCycle()
        {
            // At least one of moisture or test weight is required; constituent values alone do not
            // allow a cycle.
            if (KnownTestWeight == null && KnownMoisture == null)
            {
                UserNotification.SendWarning(Resource.ReferenceSampleRequiredForCalibrationCycle, Resource.ReferenceValueRequired);
                return;
            }

            // A Full calibration needs a value in every field it shows.
            if (CalibrationType == ChamberCalibrationType.Full
                && ((KnownTestWeight == null && HasTestWeight)
                || (KnownMoisture == null && HasMoisture)))
            {
                UserNotification.SendWarning(Resource.ReferenceSampleRequiredForCalibrationCycle, Resource.ReferenceValueRequired);
                return;
            }

            _logger.DebugFormatted("Performing chamber calibration cycle");

            // The busy flag matters because CanCycle returns false while it is set, so the command
            // stays disabled until the flag is cleared below.
            ShowCycleBusy = true;
            Status = Resource.Cycling;
            CycleColor = "#f44336";

            // The sampling runs on the thread pool. Returning null on any failure makes the code
            // below skip adding a row while still restoring the idle state.
            var result = await Task.Run(async () =>
            {
                _state.KnownMoisture = KnownMoisture;
                // Moisture is passed through unchanged, but test weight is converted from display
                // units to device units first.
                _state.KnownTestWeight = KnownTestWeight == null ? (double?)null : DevicePropertyFormatter.ConvertBackToDeviceUnits(KnownTestWeight.Value, GrainGageDataUnits.TestWeightDataSourceUnits);
                _state.KnownConstituents.Clear();
                foreach (var constituentValue in ConstituentEntryViewModels.Where(v => v.Value.HasValue))
                {
                    // The "0.##" format keeps up to two decimals and drops trailing zeros, so 12.5
                    // becomes "12.5" and 12.0 becomes "12".
                    _state.KnownConstituents.Add(constituentValue.DisplayName, constituentValue.Value.Value.ToString("0.##"));
                }
                // RunSample returns a pair: a success flag and, when one exists, a transition
                // whose error message is shown on failure.
                var transitionResult = await _state.RunSample();
                var success = transitionResult.Item1;
                var transition = transitionResult.Item2;
                if (!success)
                {
                    if (transition != null)
                    {
                        Status = transition.ErrorMessage;
                        ToastNotification.SendError(transition.ErrorMessage, Resource.FailedToCycle);
                    }
                    return null;
                }

                var knownTestWeight = KnownTestWeight?.ToString("0.##");
                var knownMoisture = KnownMoisture?.ToString("0.##");
                // Only the sub-samples tagged with the state's current CycleCount as their plot
                // number belong to this cycle.
                var subSamples = _state.Samples.Where(s => s.PlotNumber == _state.CycleCount && s.Type == CycleInfo.CycleType.SubSample).ToArray();

                if (subSamples.Length == 0)
                {
                    _logger.Warn($"Failed to find sub-cycle data for calibration cycle {_state.CycleCount}");
                    return null;
                }
                // DisplayPlot and Weight are averaged over those sub-samples. For example, plots
                // "2.10" and "2.20" average to 2.15 and are stored as "2.15".
                var avgPlot = subSamples.Average(s => Convert.ToDouble(s.DisplayPlot));
                var avgWeight = subSamples.Average(s => Convert.ToDouble(s.Weight));
                // The row records the reference moisture and test weight in display units, with
                // CycleCount used both as the cycle number and as the plot number.
                var cycleInfo = new CycleInfo(avgPlot.ToString("0.##"), _state.CycleCount.ToString(), avgWeight.ToString("0.##"), knownMoisture, knownTestWeight, false, true, false,
                    plotNumber: _state.CycleCount, type: CycleInfo.CycleType.Cycle);
                foreach (var pair in _state.KnownConstituents)
                {
                    // The reported key is looked up without regard to case, taking the first
                    // sub-sample's match. An entered "Protein" becomes "PROTEIN" if that is the
                    // sub-sample's key, and the entered name is used when that sub-sample has no
                    // such key.
                    var constituentName = subSamples.Select(s => s.Constituents.Keys.FirstOrDefault(k => string.Equals(k, pair.Key, StringComparison.InvariantCultureIgnoreCase))).FirstOrDefault() ?? pair.Key;
                    // The reference value is recorded even when no sub-sample reported that
                    // constituent; only the averaged measured value is skipped.
                    cycleInfo.ReferenceConstituents.Add(constituentName, pair.Value);
                    var constituentValues = subSamples.Where(s => s.Constituents.ContainsKey(constituentName)).Select(s => Convert.ToDouble(s.Constituents[constituentName])).ToArray();
                    if (constituentValues.Length == 0)
                    {
                        _logger.Warn($"No sub-sample reported constituent {constituentName} for calibration cycle {_state.CycleCount}");
                        continue;
                    }
                    var avgConstituent = constituentValues.Average();
                    cycleInfo.Constituents.Add(constituentName, avgConstituent.ToString("0.##"));
                }

                _logger.InfoFormatted("Completed sample {0} with average voltage: {1}. Expected moisture {2} testweight: {3}", cycleInfo.DisplayCycleNumber, cycleInfo.DisplayPlot, cycleInfo.Moisture, cycleInfo.TestWeight);
                // Values are remembered only after a successful cycle, so LastValueCommand never
                // offers inputs from a failed run.
                _lastMoisture = KnownMoisture;
                _lastTestWeight = KnownTestWeight;
                _lastConstituents.Clear();
                foreach (var constituentValue in ConstituentEntryViewModels)
                {
                    _lastConstituents.Add(constituentValue.DisplayName, constituentValue.Value);
                }
                return cycleInfo;
            });

            if (result != null)
            {
                // The delete command captures this specific row so that the confirmation and
                // firmware call act on it.
                result.DeleteCommand = new StrongRelayCommand(() => Delete(result));
                CycleData.Add(result);
            }

            ShowCycleBusy = false;
            ShowCycleIcon = true;
            CycleColor = "#4CAF50";
            Status = Resource.ClickToRunASample;
            (_cycleCommand as RelayCommand)?.RaiseCanExecuteChanged();
            _lastValueCommand.RaiseCanExecuteChanged();
            CanExecuteTransition();
            // A Full calibration keeps the entered values so the same sample can be cycled again.
            // Every other type clears moisture, test weight and constituents for the next sample.
            KnownMoisture = CalibrationType == ChamberCalibrationType.Full ? KnownMoisture : (double?)null;
            KnownTestWeight = CalibrationType == ChamberCalibrationType.Full ? KnownTestWeight : (double?)null;
            if (CalibrationType != ChamberCalibrationType.Full)
            {
                foreach (var constituentValue in ConstituentEntryViewModels)
                {
                    constituentValue.Value = null;
                }
            }

            // In Full mode with test weight shown, the inputs are locked after a cycle so that
            // further cycles use the same reference values.
            PropertiesAreReadOnly = CalibrationType == ChamberCalibrationType.Full && _hasTestWeight;
        }

        /// <summary>
        /// Nothing is removed here; the actual deletion runs only if the user picks the Delete
        /// action.
        /// </summary>
        private void Delete([NotNull] CycleInfo result)
        {
            UserNotification.SendWarning(
                string.Format(Resource.ConfirmSampleDeletionMessage, result.DisplayCycleNumber),
                Resource.ConfirmDelete,
                UserNotificationAction.ForAction(() => ConfirmDelete(result), Resource.Delete),
                UserNotificationAction.NoOp(Resource.Cancel)
            );
        }

        private async void ConfirmDelete([NotNull] CycleInfo result)
        {
            ProgressOverlayMessage msg = ProgressOverlayMessage.Show();
            await Task.Run(
                () =>
                {
                    // The firmware index is the row's position among Cycle-type rows only,
                    // ignoring sub-sample rows, and it is sent as a byte.
                    var index = CycleData.Where(d => d.Type == CycleInfo.CycleType.Cycle).ToList().IndexOf(result);
                    _logger.InfoFormatted("Deleting calibration sample {0} at index {1}", result.DisplayCycleNumber, index);

                    var toRemove = new List<CycleInfo>();
                    IDeviceCommandResult deletionResult = _gateway.Commands.Calibration.DeleteSample((byte)index);
                    // The call blocks the worker thread until the firmware answers. Anything other
                    // than successful execution counts as failure, and no local rows change.
                    var success = ELBELIA.Devices.Commands.CommandHandler.WaitOnResult(deletionResult, false) == ELBELIA.Devices.Commands.CommandHandlerWaitResult.CommandExecutedSuccessfully;
                    if (!success)
                    {
                        if (deletionResult.Exception != null)
                        {
                            _logger.Error(deletionResult.Exception.Message, deletionResult.Exception);
                        }

                        ToastNotification.SendError(string.Format(Resource.ChamberCalibrationCycleViewModel_ConfirmDelete_Failed_to_receive_firmware_response_for_deletion_of__0_, result.DisplayCycleNumber), Resource.DeletionFailed);
                        return;
                    }

                    // Every row sharing the deleted plot number is removed, which covers the cycle
                    // and its sub-samples. Each row after the first match has its plot number
                    // reduced by one, so plots 1, 2 and 3 become 1 and 2 after deleting plot 2.
                    foreach (var data in CycleData)
                    {
                        if (data.PlotNumber == result.PlotNumber)
                        {
                            toRemove.Add(data);
                            _state.Samples.Remove(data);
                        }
                        else if (toRemove.Count > 0)
                        {
                            data.PlotNumber--;
                        }
                    }

                    // Removing the rows from the bound collection is done on the UI thread, and
                    // the transition check runs only after the rows are gone.
                    Application.Current.BeginInvokeOnUI(() =>
                    {
                        foreach (var r in toRemove)
                        {
                            CycleData.Remove(r);
                        }
                        _state.InvalidateCanTransition();
                        CanExecuteTransition();
                    });

                    // Once no samples remain, the reference values in both this view model and the
                    // state are cleared and the inputs are unlocked again.
                    if (_state.Samples.Count == 0)
                    {
                        KnownMoisture = null;
                        KnownTestWeight = null;
                        _state.KnownMoisture = null;
                        _state.KnownTestWeight = null;
                        PropertiesAreReadOnly = false;
                    }
                });
            msg.RequestHide();
        }

        /// <summary>
        /// Rows raised by the state's DataReceived event are added on the UI thread, while the
        /// status text is set directly.
        /// </summary>
        private void OnDataReceived(object sender, CycleInfo e)
        {
            _logger.InfoFormatted("Completed chamber calibration sample: {0} - {1} volts. Weight: {2}", e.DisplayCycleNumber, e.DisplayPlot, e.Weight);
            Status = Resource.CompletedMeasurement_ + e.DisplayCycleNumber;
            Application.Current.BeginInvokeOnUI(() =>
            {
                CycleData.Add(e);
            });
        }

        /// <summary>
        /// Besides answering whether a cycle may start, this sets the button colours and the status
        /// text. When an input is invalid, the status shows the reason from GetButtonMessage.
        /// </summary>
        private bool CanCycle()
        {
            if (ShowCycleBusy)
            {
                return false;
            }

            if (InvalidMoisture || InvalidTestWeight)
            {
                CycleColor = "#FFC107";
                Status = GetButtonMessage();
                CycleColorForeground = "#000000";
                return false;
            }

            CycleColorForeground = "#FFFFFF";
            CycleColor = "#4CAF50";
            Status = Resource.ClickToRunASample;
            return true;
        }

        [CanBeNull]
        private string GetButtonMessage()
        {
            // M3 chamber gauges always ask for moisture, whatever the calibration type.
            if (_gateway != null && (_gateway.GrainGageType == GrainGageType.ChamberM3 || _gateway.GrainGageType == GrainGageType.UnloaderM3Chamber))
            {
                return Resource.EnterMoistureToCycle;
            }

            switch (CalibrationType)
            {
                case ChamberCalibrationType.MoistureCurve:
                case ChamberCalibrationType.MoistureAdjust:
                case ChamberCalibrationType.M2Adjust:
                    return Resource.EnterMoistureToCycle;
                case ChamberCalibrationType.TestWeight:
                    return ELBELIA.Alta.Properties.Resource.CalibrationSampleState_GetButtonMessage_Enter_test_weight_to_cycle;
                case ChamberCalibrationType.ScioAdjust:
                    return Resource.Enter_constituent_values_to_cycle;
                case ChamberCalibrationType.Full:
                case ChamberCalibrationType.Prompt:
                    return Resource.InvalidMoistureTestWeight;
            }

            // Reaching this point means the calibration type is not one of the handled values.
            throw new ArgumentOutOfRangeException();
        }

        public void Initialize(ChamberCalibrationSampleState state, IH2GrainGage grainGage, ChamberCalibrationType type, string[] constituents)
        {
            // Events are subscribed only on the first call, when both the state and gauge fields
            // are still null. Later calls replace the state and gauge without subscribing again,
            // while Cleanup unsubscribes from whichever objects are current.
            if (_state == null && _gateway == null)
            {
                grainGage.CycleRequested += WhenCycleRequested;
                state.DataReceived += OnDataReceived;
            }

            _state = state;
            _gateway = grainGage;

            // Each type picks which reference inputs are shown, the help text, and the transition
            // prompt.
            switch (type)
            {
                case ChamberCalibrationType.MoistureCurve:
                    HasTestWeight = false;
                    HasMoisture = true;
                    HasM2Moisture = false;
                    ChamberCalibrationHelpStr = Resource.CycleAsManySamplesAsDesiredSamples3;
                    TransitionMessage = Resource.ToCompleteCalibration;
                    PropertiesAreReadOnly = false;
                    break;
                case ChamberCalibrationType.M2Adjust:
                    HasTestWeight = false;
                    HasMoisture = true;
                    HasM2Moisture = true;
                    PropertiesAreReadOnly = false;
                    TransitionMessage = Resource.ToCompleteCalibration;
                    break;
                case ChamberCalibrationType.MoistureAdjust:
                    HasTestWeight = false;
                    HasMoisture = true;
                    HasM2Moisture = false;
                    PropertiesAreReadOnly = false;
                    ChamberCalibrationHelpStr = Resource.Run_a_moisture_sample_to_use_to_adjust_the_curve_;
                    TransitionMessage = Resource.ToCompleteCalibration;
                    break;
                case ChamberCalibrationType.ScioAdjust:
                    HasTestWeight = false;
                    HasMoisture = true;
                    HasM2Moisture = false;
                    PropertiesAreReadOnly = false;
                    ChamberCalibrationHelpStr = Resource.Cycle_unique_samples_with_known_constituent_values__It_is_strongly_recommended_to_run_at_least_20_samples_to_ensure_data_integrity_;
                    TransitionMessage = Resource.ToCompleteCalibration;
                    Application.Current.BeginInvokeOnUI(() =>
                    {
                        // The constituent entries accept 1 to 100 percent and are added on the UI
                        // thread because the collection is bound to the view.
                        CollectionUtils.AddRange(ConstituentEntryViewModels, constituents.Select(c => new ReferenceValueEntryViewModel(c, "%", 1d, 100d)));
                    });
                    break;
                case ChamberCalibrationType.TestWeight:
                    // Test weight is asked for only when the gauge does not measure it on board.
                    HasTestWeight = !(grainGage.TestWeightType == TestWeightType.OnBoard);
                    HasMoisture = false;
                    HasM2Moisture = false;
                    ChamberCalibrationHelpStr = Resource.ChamberCalibrationCycleViewModel_Initialize_Use_one_sample_clean_to_the_same_degree_as_normally_harvested_and_is_generally_within_3_5__of_sustainable_storage_moisture_level_for_that_type_of_grain__Multiple_cycles_of_this_sample_will_be_averaged_;
                    TransitionMessage = Resource.ToCompleteCalibration;
                    break;
                case ChamberCalibrationType.Full:
                    HasTestWeight = !(grainGage.TestWeightType == TestWeightType.OnBoard);
                    HasMoisture = true;
                    HasM2Moisture = false;
                    // M3 chamber gauges get a prompt for two samples of different moisture; other
                    // gauges get the closest-sample prompt, and both are followed by the averaging
                    // note.
                    var startString = grainGage.GrainGageType == GrainGageType.ChamberM3 || grainGage.GrainGageType == GrainGageType.UnloaderM3Chamber
                        ? ELBELIA.Alta.Properties.Resource.Two_samples_of_different_Moisture_are_required
                        : Resource.StartingWithTheSampleClosest;
                    ChamberCalibrationHelpStr = startString + Environment.NewLine + Environment.NewLine + Resource.CycleAsManySamplesAsDesiredCyclesAveraged;
                    TransitionMessage = Resource.ToContinueCalibration;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // The state's transition check is recomputed for the new configuration before
            // CanProceedNext is refreshed.
            _state.InvalidateCanTransition();
            CanExecuteTransition();
        }

        /// <summary>
        /// A cycle started from the gauge follows the same validity check as the button, and then
        /// PerformCycle is scheduled on the UI thread.
        /// </summary>
        private void WhenCycleRequested(object sender, EventArgs e)
        {
            if (CanCycle())
            {
                Application.Current.BeginInvokeOnUI(PerformCycle);
            }
        }

        /// <summary>
        /// Both event handlers hooked in Initialize are removed so the state and gauge no longer
        /// call into this view model.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (_state != null)
            {
                _state.DataReceived -= OnDataReceived;
            }

            if (_gateway != null)
            {
                _gateway.CycleRequested -= WhenCycleRequested;
            }
        }
        /// <summary>
        /// Moving on requires a state, at least one sample in it and at least one Cycle-type row.
        /// After that, the result depends on the state's CanTransition, and every failing check
        /// also sets CanProceedNext to false.
        /// </summary>
        public bool CanExecuteTransition()
        {
            if (_state == null)
            {
                CanProceedNext = false;
                return false;
            }

            if (_state.Samples.Count < 1)
            {
                CanProceedNext = false;
                return false;
            }

            if (CycleData == null)
            {
                CanProceedNext = false;
                return false;
            }

            if (CycleData.Count(d => d.Type == CycleInfo.CycleType.Cycle) < 1)
            {
                CanProceedNext = false;
                return false;
            }

            CanProceedNext = _state.CanTransition;
            return CanProceedNext;
        }
    }
}
