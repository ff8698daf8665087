/*
 * Drives the lightbox in which one moisture curve is edited, copied or recalibrated and tried out
 * on a grain measuring device. OnLightboxLoad takes a LightboxPayload, works on the value returned
 * by MoistureCurve.Copy, and picks one of three modes (Scio crop, M2 grain model, or EM) that
 * decide which setting editors, grid columns and graph are shown. Edits flow from the point grid
 * and the DeviceProperty editors into _currentCurve through LoadUserEditedCurve, which
 * LoadMoistureCurve runs before activating the curve on the device for OK, a calibration cycle or
 * recalibration. CloseLightbox compares the edits with the stored curve and either hides at once
 * or asks whether to save, discard or cancel. Hide is the shared exit: it closes the lightbox,
 * drops the gage's cycle handler and broadcasts a refresh message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.Scio.Api;
using JS.Common;
using JS.Common.Extensions;
using JS.Common.Logging;
using JS.Common.Units;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using Microsoft.Scripting.Utils;
using Mvvm.Overlay;
using Mvvm.Overlay.Lightboxes;
using Mvvm.Overlay.Notification;
using DevicesResource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Alta.ViewModels
{
    /// <summary>
    /// View model for the moisture curve edit light box
    /// </summary>
    public class MoistureCurveEditViewModel : GenericLightboxViewModel<MoistureCurveEditViewModel.LightboxPayload>, IDataErrorInfo
    {
        #region private fields
        private readonly ILogger _logger;
        /// <summary>
        /// Set by the last validity pass over MoisturePoints when any point broke a rule;
        /// CanSelectOk refuses while it is true, and through CanCycle that also blocks cycling,
        /// tare and recalibration.
        /// </summary>
        private bool _arePointsInvalid;
        private bool _canRecalibrate;
        private bool _canShowGraph;
        private RelayCommand<DataGridCellEditEndingEventArgs> _cellEditCmd;
        private LineSeries _collectionLineSeries;
        /// <summary>
        /// Bound to the copy dialog's option; SaveCopyOptions moves its value into IsM2 and then
        /// clears it for the next use.
        /// </summary>
        private bool _convertToM2;
        private bool _showConvertToM2;
        /// <summary>
        /// The working curve. LoadUserEditedCurve replaces it with a curve rebuilt from the
        /// editors, and CloseLightbox compares it with the configurable's stored copy to decide
        /// whether to prompt.
        /// </summary>
        private MoistureCurve _currentCurve;
        private string _curveName;
        /// <summary>
        /// Names of curves that already exist, loaded only when a copy is being made; the CurveName
        /// validation rejects any name in it, and while it is null no duplicate check is made.
        /// </summary>
        private List<string> _curveNames;
        private SeriesCollection _curveSeriesCollection;
        /// <summary>
        /// The calibration temperature and temperature coefficient editors used only in EM mode;
        /// ShowM2Settings and HideM2Settings swap this list and _m2Settings in and out of Settings.
        /// </summary>
        private List<DeviceSettingViewModel> _emSettings;
        private string _error;
        private IGrainMeasurer _grainMeasurer;
        /// <summary>
        /// Set when a grid cell edit is committed and cleared by OnSelectedCellChanged, which
        /// rebuilds the chart only when it was set.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// Decides whether closing prompts to save. It starts from the payload's IsNew flag, but
        /// CloseLightbox recomputes it from the editors, the points and the stored curve before
        /// using it.
        /// </summary>
        private bool _hasEdits;
        private string _headerText;
        private bool _isCycling;
        /// <summary>
        /// A curve loaded as new is deleted from the configurable when the user discards changes,
        /// instead of being restored from storage.
        /// </summary>
        private bool _isNewCurve;
        private bool _isEm;
        private bool _isM2;
        private bool _isScio;
        /// <summary>
        /// True whenever the measurer's moisture requirement is not Electromagnetic, including when
        /// there is no measurer; SetVisibleMoistureCurveColumns then strips the test weight and
        /// chamber columns.
        /// </summary>
        private bool _isW1;
        private List<DeviceSettingViewModel> _m2Settings;
        private IMoistureCurveConfigurable _moistureCurveConfigurable;
        private ObservableCollection<MoisturePointViewModel> _moisturePoints;
        private bool _runningTare;
        /// <summary>
        /// Assigned only when the measurer is an IScioDevice with Scio enabled;
        /// BeginRefreshScioModels reads models through it.
        /// </summary>
        private IScioApiClient _scioClient;
        private int _selectedIndex;
        private MoisturePointViewModel _selectedPoint;
        private ObservableCollection<DeviceSettingViewModel> _settings;
        private bool _showChamberWeightColumn;
        private bool _showGraph;
        private bool _showCopyDialogue;
        private bool _showPrimaryMoisture;
        private bool _showSecondaryMoisture;
        private bool _showSettings;
        private bool _showTestWeightColumn;
        private MoistureCurveSampleColumns _visibleMoistureCurveSampleColumns;
        #endregion

        #region private properties
        /// <summary>
        /// Column mask for EM curves, equal to the literal mask OnLightboxLoad and HideM2Settings
        /// pass: EM moisture, voltage and temperature alongside the shared weight and chamber
        /// columns.
        /// </summary>
        private const MoistureCurveSampleColumns EMColumns =
            MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.EMMoisture |
            MoistureCurveSampleColumns.MoistureRef |
            MoistureCurveSampleColumns.Voltage | MoistureCurveSampleColumns.Weight |
            MoistureCurveSampleColumns.TestWeight | MoistureCurveSampleColumns.TestWeightRef |
            MoistureCurveSampleColumns.ChamberWeight | MoistureCurveSampleColumns.CompensatedChamberVolume |
            MoistureCurveSampleColumns.Temperature;

        /// <summary>
        /// Column mask for M2 curves: plain moisture and an offset column instead of EM moisture,
        /// voltage and temperature.
        /// </summary>
        private const MoistureCurveSampleColumns M2Columns =
            MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.Moisture |
            MoistureCurveSampleColumns.MoistureRef |
            MoistureCurveSampleColumns.Weight | MoistureCurveSampleColumns.TestWeight |
            MoistureCurveSampleColumns.TestWeightRef |
            MoistureCurveSampleColumns.ChamberWeight | MoistureCurveSampleColumns.CompensatedChamberVolume |
            MoistureCurveSampleColumns.Offset;

        /// <summary>
        /// Column mask for Scio curves: the M2 columns without the offset.
        /// </summary>
        private const MoistureCurveSampleColumns ScioColumns =
            MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.Moisture |
            MoistureCurveSampleColumns.MoistureRef |
            MoistureCurveSampleColumns.Weight | MoistureCurveSampleColumns.TestWeight |
            MoistureCurveSampleColumns.TestWeightRef |
            MoistureCurveSampleColumns.ChamberWeight | MoistureCurveSampleColumns.CompensatedChamberVolume;

        /// <summary>
        /// Columns removed from every requested mask when _isW1 is true, so a W1 device never shows
        /// test weight or chamber data.
        /// </summary>
        private const MoistureCurveSampleColumns W1ColumnsToHide = MoistureCurveSampleColumns.TestWeight |
                                                                   MoistureCurveSampleColumns.TestWeightRef |
                                                                   MoistureCurveSampleColumns.ChamberWeight |
                                                                   MoistureCurveSampleColumns.CompensatedChamberVolume;
        #endregion

        /// <summary>
        /// One offset editor per constituent model, keyed by the lower-case model name so
        /// differently cased names share a property; filled only through
        /// GetOrCreateConstituentOffsetProperty and read back by LoadUserEditedCurve.
        /// </summary>
        protected Dictionary<string, DeviceProperty> ConstituentOffsetProperties { get; } =
            new Dictionary<string, DeviceProperty>();

        /// <summary>
        /// ShowGraph's setter also sets ShowSettings false; OnLightboxLoad later sets both to fit
        /// the curve's mode.
        /// </summary>
        public MoistureCurveEditViewModel(ILogger logger)
        {
            _constituents = new ObservableCollection<string>();
            _logger = logger;
            HeaderText = Resource.MoistureCurveEditViewModel_MoistureCurveEditViewModel_Moisture_Curve_Edit;
            ShowGraph = true;
        }

        /// <summary>
        /// Unwraps the message and hands its payload to the public overload, which can also be
        /// called directly.
        /// </summary>
        protected override void OnLightboxLoad(CustomPayloadMessage<LightboxPayload> msg)
        {
            OnLightboxLoad(msg.Payload);
        }

        /// <summary>
        /// Fills every editor and view option from the payload. A missing curve or configurable
        /// reports an error and hides at once, so nothing after those checks runs. The curve's mode
        /// is chosen here once; later only SaveCopyOptions changes IsM2 and IsEm.
        /// </summary>
        public void OnLightboxLoad(LightboxPayload bundle)
        {
            // A new curve starts marked as edited so that closing without changes still offers to
            // save it.
            _currentCurve = MoistureCurve.Copy(bundle.MoistureCurve);
            _hasEdits = bundle.IsNew;
            _isNewCurve = bundle.IsNew;
            var isCopy = bundle.IsCopy;
            if (_currentCurve == null)
            {
                UserNotification.SendError(
                    Resource
                        .MoistureCurveEditViewModel_OnLightboxLoad_Failed_to_load_the_moisture_curve_edit_screen_because_required_data_was_not_provided_,
                        "Melbevo");
                Hide();
                return;
            }

            _moistureCurveConfigurable = bundle.Configurable;
            if (_moistureCurveConfigurable == null)
            {
                UserNotification.SendError(
                    Resource
                        .MoistureCurveEditViewModel_OnLightboxLoad_Failed_to_load_the_moisture_curve_edit_screen_because_required_data_was_not_provided_,
                        "Melbevo");
                Hide();
                return;
            }

            // Recalibration is offered only when the calibrator is an IChamberCalibrator, which is
            // the type Recalibrate casts it to.
            CanRecalibrate = _moistureCurveConfigurable?.Calibrator is IChamberCalibrator;

            _grainMeasurer = bundle.GrainMeasurer;
            // With no measurer the comparison is false, so both extra grid columns stay hidden.
            var isEm = _grainMeasurer?.MoistureRequired == MoistureRequirementType.Electromagnetic;
            ShowChamberWeightColumn = isEm;
            ShowTestWeightColumn = isEm;
            // The chart holds one line with a transparent fill; the series collection must exist
            // before SetupDataset runs, because that method writes the points into
            // CollectionLineSeries.
            var lineSeries = new LineSeries {Title = "Moisture", Values = new ChartValues<ObservablePoint>(), Fill = Brushes.Transparent};
            CollectionLineSeries = lineSeries;
            var series = new SeriesCollection {CollectionLineSeries};
            CurveSeriesCollection = series;
            SetupDataset();

            // These setters write into lazily created DeviceProperty editors, which the settings
            // list and LoadUserEditedCurve use later.
            CalibrationTemp = _currentCurve.CalibrationTemperature;
            EmF = _currentCurve.EMFCoefficient;
            EmV = _currentCurve.EMVCoefficient;
            EmZ = _currentCurve.EMZCoefficient;
            TempCompCoef = _currentCurve.TemperatureCoefficient;

            // MinimumWeightThresholdOverride is seeded from FullChamberWeight; LoadUserEditedCurve
            // writes it back into FullChamberWeight when the device exposes that override.
            FullChamberWeightProperty.SetValue(_currentCurve.FullChamberWeight);
            MinimumWeightThresholdOverride.SetValue(_currentCurve.FullChamberWeight);
            FullBucketWeightProperty.SetValue(_currentCurve.FullBucketWeight);
            EffectiveCupVolumeProperty.SetValue(_currentCurve.EffectiveCupVolume);
            InsertCountProperty.SetValue(_currentCurve.ChamberInsertsCount);

            M2GrainModelProperty.SetValue(_currentCurve.M2GrainModel);
            // A NaN M2 offset in the stored curve is shown as 0.
            M2OffsetProperty.SetValue(!float.IsNaN(_currentCurve.M2Offset) ? _currentCurve.M2Offset : 0f);
            // A non-blank ScioCrop wins; otherwise any grain model other than Low means M2, and
            // anything else is EM. Example: an empty ScioCrop with model Low gives IsM2 false and
            // IsEm true.
            _isScio = !string.IsNullOrWhiteSpace(_currentCurve.ScioCrop);
            IsM2 = !_isScio && (int)(GrainModel)M2GrainModelProperty.Value != (int) GrainModel.Low;
            IsEm = !_isScio && !IsM2;
            // A null measurer also makes this true, because the null-conditional comparison is
            // then not equal.
            _isW1 = _grainMeasurer?.MoistureRequired !=
                    MoistureRequirementType.Electromagnetic;
            // The convert-to-M2 option in the copy dialog appears only for an EM curve on a
            // measurer that is not W1 by either the moisture requirement or the test weight type.
            ShowConvertToM2 = IsEm && !_isW1 && _grainMeasurer != null &&
                              _grainMeasurer.TestWeightType != TestWeightType.W1;

            //Select current crop in picklist. Must add to picklist values first.
            var selectedCrop = _isScio ? _currentCurve.ScioCrop : "None";
            if (ScioCropProperty.Formatter is StringPickList pickList)
            {
                // Clearing drops crops left over from an earlier load; the refresh started below
                // adds the device's crops later on the UI thread.
                pickList.PickListValues.Clear();

                //BeginRefreshScioModels updates the picklist with the latest values
                if (_grainMeasurer is IScioDevice scioDevice && scioDevice.ScioEnabled)
                {
                    // Without an API client no refresh starts and the picklist holds only the
                    // current crop.
                    _scioClient = scioDevice.ApiClient;
                    if (_scioClient != null)
                    {
                        BeginRefreshScioModels(pickList);
                    }
                }

                //make sure that the current crop is still available in picklist until we populate from the device.
                if (!pickList.PickListValues.Contains(selectedCrop))
                {
                    pickList.PickListValues.Add(selectedCrop);
                }
            }

            // The value is set after the picklist holds it; a curve with no Scio crop selects the
            // "None" entry, which LoadUserEditedCurve turns back into an empty crop.
            ScioCropProperty.SetValue(selectedCrop);

            // CurveName's setter also copies the name into HeaderText.
            CurveName = _currentCurve.Name;
            _logger.Debug(
                $"Loading moisture curve edit view model. TestWeightType: {_grainMeasurer?.TestWeightType}.");

            var settings = new ObservableCollection<DeviceSettingViewModel>();

            // Both mode-specific lists are built for every curve so a later switch can swap them
            // in and out of Settings.
            _emSettings = new List<DeviceSettingViewModel>
            {
                DeviceSettingViewModel.GetViewModel(CalibrationTempProperty, null, null, _logger),
                DeviceSettingViewModel.GetViewModel(TempCompCoefProperty, null, null, _logger)
            };

            _m2Settings = new List<DeviceSettingViewModel>
            {
                DeviceSettingViewModel.GetViewModel(M2GrainModelProperty, null, null, _logger),
                DeviceSettingViewModel.GetViewModel(M2OffsetProperty, null, null, _logger)
            };

            // Only the first matching branch adds editors: an EM test weight type gets the three
            // EM coefficients; otherwise a device with MinimumWeightThresholdOverride in its
            // chamber info group gets bucket weight and that override; otherwise any non-W1
            // measurer gets the chamber editors.
            if (_grainMeasurer?.TestWeightType == TestWeightType.EM)
            {
                settings.Add(DeviceSettingViewModel.GetViewModel(EmfProperty, null, null, _logger));
                settings.Add(DeviceSettingViewModel.GetViewModel(EmVProperty, null, null, _logger));
                settings.Add(DeviceSettingViewModel.GetViewModel(EmZProperty, null, null, _logger));
            }
            else if (_grainMeasurer?.FindInfoByPropertyName("MinimumWeightThresholdOverride",ReservedPropertyGroupings.ChamberInfoGrouping)!=null)
            {
                settings.Add(DeviceSettingViewModel.GetViewModel(FullBucketWeightProperty, null, null, _logger));
                settings.Add(DeviceSettingViewModel.GetViewModel(MinimumWeightThresholdOverride, null, null, _logger));
            }
            else if (_grainMeasurer != null && _grainMeasurer.TestWeightType != TestWeightType.W1)
            {
                // A module whose name contains "BDS" suppresses the four chamber editors, while
                // the Scio crop editor needs a module whose name contains "DSP" and a Scio curve.
                var isW2 = ((Device)_grainMeasurer).DeviceModules.Any(m => m.ModuleName.Contains("BDS"));
                if (!isW2)
                {
                    settings.Add(
                        DeviceSettingViewModel.GetViewModel(EffectiveCupVolumeProperty, null, null, _logger));
                    settings.Add(
                        DeviceSettingViewModel.GetViewModel(FullChamberWeightProperty, null, null, _logger));
                    settings.Add(
                        DeviceSettingViewModel.GetViewModel(FullBucketWeightProperty, null, null, _logger));
                    settings.Add(
                        DeviceSettingViewModel.GetViewModel(InsertCountProperty, null, null, _logger));
                }

                if (((Device)_grainMeasurer).DeviceModules.Any(m => m.ModuleName.Contains("DSP")) && _isScio)
                {
                    settings.Add(DeviceSettingViewModel.GetViewModel(ScioCropProperty, null, null, _logger));
                }
            }

            // The graph is allowed only for EM curves; setting ShowGraph false here also brings up
            // the settings panel.
            CanShowGraph = !_isScio && !IsM2;
            ShowGraph = CanShowGraph;
            Settings = settings;
            ShowPrimaryMoisture = true;
            // M2 swaps in the M2 editors, Scio only sets its columns, and EM appends the EM
            // editors after the device editors. ShowM2Settings finds no EM editors to remove yet,
            // since they have not been added.
            if (IsM2)
            {
                ShowM2Settings();
                SetVisibleMoistureCurveColumns(MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.Moisture |
                                               MoistureCurveSampleColumns.MoistureRef |
                                               MoistureCurveSampleColumns.Weight |
                                               MoistureCurveSampleColumns.TestWeight |
                                               MoistureCurveSampleColumns.TestWeightRef |
                                               MoistureCurveSampleColumns.ChamberWeight |
                                               MoistureCurveSampleColumns.CompensatedChamberVolume |
                                               MoistureCurveSampleColumns.Offset);
            }
            else if (_isScio)
            {
                SetVisibleMoistureCurveColumns(MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.Moisture |
                                               MoistureCurveSampleColumns.MoistureRef |
                                               MoistureCurveSampleColumns.Weight |
                                               MoistureCurveSampleColumns.TestWeight |
                                               MoistureCurveSampleColumns.TestWeightRef |
                                               MoistureCurveSampleColumns.ChamberWeight |
                                               MoistureCurveSampleColumns.CompensatedChamberVolume);
            }
            else
            {
                Settings.AddRange(_emSettings);
                SetVisibleMoistureCurveColumns(MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.EMMoisture |
                                               MoistureCurveSampleColumns.MoistureRef |
                                               MoistureCurveSampleColumns.Voltage | MoistureCurveSampleColumns.Weight |
                                               MoistureCurveSampleColumns.TestWeight |
                                               MoistureCurveSampleColumns.TestWeightRef |
                                               MoistureCurveSampleColumns.ChamberWeight |
                                               MoistureCurveSampleColumns.CompensatedChamberVolume |
                                               MoistureCurveSampleColumns.Temperature);
            }

            // For a copy, existing names are loaded for the duplicate check and the proposed name
            // is built from Resource.AppendCopyFormat and the original name. While
            // ShowCopyDialogue is true, OK, cycle, tare, recalibrate, add and delete are all
            // disabled.
            if (isCopy)
            {
                _curveNames = _moistureCurveConfigurable.GetAvailableMoistureCurveNames().ToList();

                CurveName = string.Format(CultureInfo.CurrentCulture, Resource.AppendCopyFormat,
                    _currentCurve.Name);

                ShowCopyDialogue = true;
            }

            // A cycle requested at the gage runs PerformCycle here; Hide and Cleanup both remove
            // this handler.
            if (_grainMeasurer is IHMGrainGage hmGrainGage)
            {
                hmGrainGage.CycleRequested += WhenCycleRequested;
            }

            // Calibration samples passed by the caller are appended after any rows already
            // present, and the numbering of later cycles continues from them.
            if (bundle.MoistureCalibrationSamples != null)
            {
                Samples.AddRange(bundle.MoistureCalibrationSamples);
                RaisePropertyChanged(nameof(Samples));
            }
        }

        /// <summary>
        /// Returns the single offset editor for a constituent, creating it on first use. The label
        /// splits the name on whitespace, upper-cases each word's first letter and adds " Offset":
        /// "crude protein" becomes "Crude Protein Offset". The label is passed as both of the first
        /// two constructor arguments, and LoadUserEditedCurve matches settings by that Name.
        /// </summary>
        private DeviceProperty GetOrCreateConstituentOffsetProperty(string constituentName)
        {
            var key = constituentName.ToLowerInvariant();
            if (ConstituentOffsetProperties.ContainsKey(key))
            {
                return ConstituentOffsetProperties[key];
            }

            // Convert model names to a readable label:
            var displayName = string.Join(" ", constituentName.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1))) +
                " Offset";
            // The offset editor is constructed with -255 and 255 as its validator bounds and no
            // units.
            var prop = new DeviceProperty(displayName, displayName,
                "Offset value added to NIR " + displayName + " readings.", null,
                new DecimalPropertyValueValidator(-255, 255, 2),
                new DecimalValueFormatter(3, 1), new DevicePropertyUnits(Unit.None));
            ConstituentOffsetProperties[key] = prop;
            return prop;
        }

        /// <summary>
        /// Fetches the device's models on a thread pool task and applies them on the UI thread:
        /// missing crop names join the picklist, and for the crop matching the current picklist
        /// value, ignoring case, its models fill Constituents and each gets an offset editor in
        /// Settings. Any failure is only logged, and the picklist keeps what it had.
        /// </summary>
        private void BeginRefreshScioModels(StringPickList pickList)
        {
            Task.Run(async () =>
            {
                try
                {
                    var models = await _scioClient.GetModels(true);
                    Application.Current.InvokeOnUI(() =>
                    {
                        foreach (var cropName in models.Crops.Select(c => c.CropName))
                        {
                            if (!pickList.PickListValues.Contains(cropName))
                            {
                                pickList.PickListValues.Add(cropName);
                            }
                        }

                        // The crop is matched against the picklist value at the time the results
                        // arrive, so a crop picked meanwhile is the one used.
                        var crop = models.Crops.FirstOrDefault(c => c.CropName.Equals((string)ScioCropProperty.Value,
                            StringComparison.InvariantCultureIgnoreCase));
                        if (crop != null)
                        {
                            Constituents.Clear();
                            // Models whose names contain "moisture" in any case are left out of
                            // Constituents; the rest get an upper-case first letter, so "protein"
                            // shows as "Protein".
                            Constituents.AddRange(crop.Models.Where(m => !m.ToLowerInvariant().Contains("moisture"))
                                .Select(m => char.ToUpperInvariant(m[0]) + m.Substring(1)));

                            //Populate offset settings for each constituent model provided
                            // Set values from config (idempotent)
                            if (_currentCurve?.ConstituentOffsets != null)
                            {
                                // Stored offsets go into the editors before view models are made
                                // so each editor opens with the saved value; a stored key the crop
                                // lacks still gets a property, but no editor in Settings.
                                foreach (var kvp in _currentCurve.ConstituentOffsets)
                                {
                                    var key = kvp.Key.ToLowerInvariant();
                                    GetOrCreateConstituentOffsetProperty(key).SetValue(kvp.Value);
                                }
                            }


                            // We need a stable order of properties 
                            // Sort the props so our order doesn’t depend on dictionary enumeration, and the 
                            // order stays consistent across runs.
                            var offsetSettings = crop.Models.OrderBy(m => m)
                                .Select(GetOrCreateConstituentOffsetProperty)
                                .Select(p => DeviceSettingViewModel.GetViewModel(p, null, null, _logger))
                                .ToArray();
                            // The offset editors are appended after the editors added during load.
                            Settings.AddRange(offsetSettings);
                        }
                    });
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to refresh SCiO models.", e);
                }
            });
        }

        /// <summary>
        /// Removes the cycle handler as Hide does; removing a handler that is no longer attached
        /// has no effect.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (_grainMeasurer is IHMGrainGage hmGrainGage)
            {
                hmGrainGage.CycleRequested -= WhenCycleRequested;
            }
        }

        /// <summary>
        /// Observable list of <see cref="MoisturePointViewModel"/> objects
        /// </summary>
        public ObservableCollection<MoisturePointViewModel> MoisturePoints
        {
            get => _moisturePoints;
            // Moving the CollectionChanged handler to the new collection keeps every add, insert
            // and remove rerunning SetupDataset; edits to a point's values are not collection
            // changes and reach the chart through OnSelectedCellChanged.
            set
            {
                if (_moisturePoints != null)
                {
                    _moisturePoints.CollectionChanged -= MoisturePointsCollectionChanged;
                }

                _moisturePoints = value;

                if (_moisturePoints != null)
                {
                    _moisturePoints.CollectionChanged += MoisturePointsCollectionChanged;
                }

                RaisePropertyChanged(nameof(MoisturePoints));
            }
        }
        /// <summary>
        /// Each command below is created on first read and cached in its backing field, so the view
        /// always binds to the same instance.
        /// </summary>
        private ICommand _okCommand;

        /// <summary>
        /// Command to select OK and save the moisture curve
        /// </summary>
        public ICommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(SelectOkWrapper, CanSelectOk));

        /// <summary>
        /// Holds the header text for the lightbox
        /// </summary>
        public string HeaderText
        {
            get => _headerText;
            set => Set(nameof(HeaderText), ref _headerText, value);
        }

        /// <summary>
        /// returns concatenated chamber weight and units
        /// </summary>
        public string ChamberWeightText => $"{ChamberWeightUnits} {DevicesResource.ChamberWeight}";

        /// <summary>
        /// returns concatenated compensated chamber volume with the corrected units
        /// </summary>
        public string CompensatedChamberVolumeText =>
            $"{CompensatedChamberVolumeUnits} {Resource.MoistureCurveEditViewModel_EffectiveCupVolumeProperty_Compensated_Chamber_Volume}";

        private ICommand _newPointCmd;

        /// <summary>
        /// Command to add a new moisture point
        /// </summary>
        public ICommand NewMoisturePointCommand =>
            _newPointCmd ?? (_newPointCmd = new RelayCommand(AddNewPoint, CanAddNewPoint));

        private ICommand _deletePointCmd;

        /// <summary>
        /// Command to delete a moisture point
        /// </summary>
        public ICommand DeleteMoisturePointCommand =>
            _deletePointCmd ?? (_deletePointCmd = new RelayCommand(DeletePoint, CanDeletePoint));

        /// <summary>
        /// Holds the selected moisture point
        /// </summary>
        public MoisturePointViewModel SelectedPoint
        {
            get => _selectedPoint;
            set => Set(nameof(SelectedPoint), ref _selectedPoint, value);
        }

        /// <summary>
        /// Grid position of the selection; AddNewPoint and DeletePoint use it together with
        /// SelectedPoint.
        /// </summary>
        public int SelectedMoisturePointIndex
        {
            get => _selectedIndex;
            set => Set(nameof(SelectedMoisturePointIndex), ref _selectedIndex, value);
        }

        /// <summary>
        /// Rows recorded by calibration cycles or passed in the payload; PerformCycle numbers each
        /// new row as the current count plus one.
        /// </summary>
        private ObservableCollection<MoistureCurveSample> _samples = new ObservableCollection<MoistureCurveSample>();

        public ObservableCollection<MoistureCurveSample> Samples
        {
            get => _samples;
            set => Set(nameof(Samples), ref _samples, value);
        }

        /// <summary>
        /// Gets or sets the series collection for the chart on the lightbox
        /// </summary>
        public SeriesCollection CurveSeriesCollection
        {
            get => _curveSeriesCollection;
            set => Set(nameof(CurveSeriesCollection), ref _curveSeriesCollection, value);
        }

        /// <summary>
        /// gets or sets the collection line series for the chart on the lightbox
        /// </summary>
        public LineSeries CollectionLineSeries
        {
            get => _collectionLineSeries;
            set => Set(nameof(CollectionLineSeries), ref _collectionLineSeries, value);
        }

        /// <summary>
        /// Command called when a cell was changed on the data grid
        /// </summary>
        public RelayCommand<DataGridCellEditEndingEventArgs> CellEditedCommand =>
            _cellEditCmd ?? (_cellEditCmd = new RelayCommand<DataGridCellEditEndingEventArgs>(OnCellChanged));

        private ICommand _keyDownCmd;

        /// <summary>
        /// Command called when a key was pressed while view a cell on the data greed
        /// </summary>
        public ICommand OnDataGridKeyDownCmd =>
            _keyDownCmd ?? (_keyDownCmd = new RelayCommand<KeyEventArgs>(OnKeyDown));

        private ICommand _cycleCmd;

        /// <summary>
        /// command to cycle the grain gage and add a moisture sample to the curve
        /// </summary>
        public ICommand CycleCommand
        {
            get
            {
                // Cycling shares CanCycle with tare and recalibration, so all three are blocked by
                // the same conditions.
                return _cycleCmd ?? (_cycleCmd = new RelayCommand(PerformCycle, CanCycle)
                       );
            }
        }

        private ICommand _selectedCellCmd;
        /// <summary>
        /// Command to handle when the selected cell has changed in the datagrid
        /// </summary>
        public ICommand SelectedCellChangedCmd =>
            _selectedCellCmd ?? (_selectedCellCmd = new RelayCommand(OnSelectedCellChanged));

        /// <summary>
        /// True while PerformCycle runs; CanCycle and CanSelectOk both refuse during it.
        /// </summary>
        public bool IsCycling
        {
            get => _isCycling;
            set => Set(nameof(IsCycling), ref _isCycling, value);
        }

        /// <summary>
        /// Set at load from the grain model and afterwards only by SaveCopyOptions; IsEm is kept as
        /// its complement for non-Scio curves.
        /// </summary>
        public bool IsM2
        {
            get => _isM2;
            private set => Set(nameof(IsM2), ref _isM2, value);
        }

        public bool IsEm
        {
            get => _isEm;
            private set => Set(nameof(IsEm), ref _isEm, value);
        }

        private ObservableCollection<string> _constituents;

        public ObservableCollection<string> Constituents
        {
            get => _constituents;
            private set => Set(nameof(Constituents), ref _constituents, value);
        }

        /// <summary>
        /// Turning the permission off also hides the graph and shows the settings; turning it on
        /// leaves the current view alone. Set reports false when the value is unchanged, so nothing
        /// else happens then.
        /// </summary>
        public bool CanShowGraph
        {
            get => _canShowGraph;
            set
            {
                if (Set(nameof(CanShowGraph), ref _canShowGraph, value))
                {
                    if (!value)
                    {
                        ShowGraph = false;
                    }
                }
            }
        }

        /// <summary>
        /// ShowGraph and ShowSettings are two sides of one choice: either setter writes both
        /// backing fields as opposites and raises both notifications, so exactly one panel is
        /// visible.
        /// </summary>
        public bool ShowGraph
        {
            get => _showGraph;
            set
            {
                _showGraph = value;
                _showSettings = !value;
                RaisePropertyChanged(nameof(ShowGraph));
                RaisePropertyChanged(() => ShowSettings);
            }
        }

        public bool ShowPrimaryMoisture
        {
            get => _showPrimaryMoisture;
            set => Set(nameof(ShowPrimaryMoisture), ref _showPrimaryMoisture, value);
        }

        public bool ShowSecondaryMoisture
        {
            get => _showSecondaryMoisture;
            set => Set(nameof(ShowSecondaryMoisture), ref _showSecondaryMoisture, value);
        }

        /// <summary>
        /// Mirror of ShowGraph; setting true here hides the graph.
        /// </summary>
        public bool ShowSettings
        {
            get => _showSettings;
            set
            {
                _showSettings = value;
                _showGraph = !value;
                RaisePropertyChanged(nameof(ShowSettings));
                RaisePropertyChanged(() => ShowGraph);
            }
        }

        private ICommand _toggleGraphCmd;

        public ICommand ToggleGraphCommand =>
            _toggleGraphCmd ?? (_toggleGraphCmd = new RelayCommand(ToggleGraph));

        private DeviceProperty _calibrationTempProperty;

        /// <summary>
        /// Calibration temperature editor in Celsius, constructed with -255 and 255 as validator
        /// bounds.
        /// </summary>
        protected DeviceProperty CalibrationTempProperty =>
            _calibrationTempProperty ?? (_calibrationTempProperty = new DeviceProperty("CalTemp",
                Resource.CalibrationTempColon,
                Resource
                    .MoistureCurveEditViewModel_CalibrationTempProperty_The_probe_temperature_at_the_time_the_calibration_was_done__always_degrees_celsius_,
                    null, new DecimalPropertyValueValidator(-255, 255, 2),
                new DecimalValueFormatter(3, 1), new DevicePropertyUnits(Unit.Celsius)));

        private DeviceProperty _emfProperty;

        /// <summary>
        /// The three EM coefficient editors share the -255 and 255 bounds and have no units; they
        /// are listed only for devices with an EM test weight type.
        /// </summary>
        protected DeviceProperty EmfProperty => _emfProperty ?? (_emfProperty = new DeviceProperty("Emf", "EmF",
                                                    Resource
                                                        .MoistureCurveEditViewModel_EmfProperty_EM_Frequency_coefficient_to_use_when_computing_EM_Test_Weight,
                                                        null,
                                                    new DecimalPropertyValueValidator(-255, 255, 2),
                                                    new DecimalValueFormatter(3, 1),
                                                    new DevicePropertyUnits(Unit.None)));

        private DeviceProperty _emVProperty;

        protected DeviceProperty EmVProperty => _emVProperty ?? (_emVProperty = new DeviceProperty("EmV", "EmV",
                                                    Resource
                                                        .MoistureCurveEditViewModel_EmVProperty_EM_Voltage_coefficient_to_use_when_computing_EM_Test_Weight,
                                                        null,
                                                    new DecimalPropertyValueValidator(-255, 255, 2),
                                                    new DecimalValueFormatter(3, 1),
                                                    new DevicePropertyUnits(Unit.None)));

        private DeviceProperty _emZProperty;

        protected DeviceProperty EmZProperty => _emZProperty ?? (_emZProperty = new DeviceProperty("EmZ", "EmZ",
                                                    Resource.MoistureCurveEditViewModel_EmZProperty_EMZ_coefficient_to_use_when_computing_EM_Test_Weight,
                                                        null,
                                                    new DecimalPropertyValueValidator(-255, 255, 2),
                                                    new DecimalValueFormatter(3, 1),
                                                    new DevicePropertyUnits(Unit.None)));

        private DeviceProperty _tempCompCoefProperty;

        /// <summary>
        /// Temperature coefficient editor with the same bounds as the EM coefficients but a
        /// different formatter argument.
        /// </summary>
        protected DeviceProperty TempCompCoefProperty =>
            _tempCompCoefProperty ?? (_tempCompCoefProperty = new DeviceProperty("TempCoef",
                Resource.MoistureCurveEditViewModel_TempCompCoefProperty_Temperature_Coefficient,
                Resource.MoistureCurveEditViewModel_TempCompCoefProperty_The_moisture_blade_temperature_coefficient,
                null, new DecimalPropertyValueValidator(-255, 255, 2), new DecimalValueFormatter(3, 4),
                new DevicePropertyUnits(Unit.None)));

        private DeviceProperty _effectiveCupVolumeProperty;

        /// <summary>
        /// Compensated chamber volume editor, constructed with 0 and int.MaxValue as bounds and
        /// cubic centimetre and cubic inch units; its display text also feeds each cycle sample's
        /// volume.
        /// </summary>
        protected DeviceProperty EffectiveCupVolumeProperty => _effectiveCupVolumeProperty ?? (_effectiveCupVolumeProperty =
                                                                   new DeviceProperty("CupVol",
                                                                       Resource
                                                                           .MoistureCurveEditViewModel_EffectiveCupVolumeProperty_Compensated_Chamber_Volume,
                                                                       Resource.MoistureCurveEditViewModel_EffectiveCupVolumeProperty_The_effective_volume_of_the_test_weight_chamber__Calibrated_so_that_test_weights_can_better_match_a_referenced_standard,
                                                                           null,
                                                                       new DecimalPropertyValueValidator(0, int.MaxValue,
                                                                           2),
                                                                       new DecimalValueFormatter(3, 3),
                                                                       new DevicePropertyUnits(
                                                                           Unit.CubicCentimeters,
                                                                           Unit.CubicCentimeters,
                                                                           Unit.CubicInches)));

        private DeviceProperty _fullChamberWeightProperty;

        /// <summary>
        /// Uses the gage's weight validator, formatter and units so the value shows in the device's
        /// weight units.
        /// </summary>
        protected DeviceProperty FullChamberWeightProperty =>
            _fullChamberWeightProperty ?? (_fullChamberWeightProperty = new DeviceProperty("RefChamberWeight",
                Resource.MoistureCurveEditViewModel_FullChamberWeightProperty_Full_Chamber_Weight,
                Resource
                    .MoistureCurveEditViewModel_FullChamberWeightProperty_The_reference_weight_used_to_consider_the_chamber_full__This_setting__along_with_the_chamber_head_room__indicates_the_minimum_amount_of_weight_required_in_the_bucket_for_the_moisture_and_testweight_to_be_included_in_the_cycle_totals__Also__this_is_the_threshold_that_determines_if_there_is_enough_weight_to_trigger_additional_sub_cycles_if_the_max_sub_cycle_count_has_not_been_met_,
                    null, GrainGageDataUnits.WeightDataSourceValidator, GrainGageDataUnits.WeightDataSourceFormatter,
                GrainGageDataUnits.WeightDataSourceUnits));

        private DeviceProperty _minimumWeightThresholdOverrideProperty;

        /// <summary>
        /// Shown instead of the full chamber weight when the device exposes this override, and
        /// saved into the curve's FullChamberWeight.
        /// </summary>
        protected DeviceProperty MinimumWeightThresholdOverride =>
            _minimumWeightThresholdOverrideProperty ?? (_minimumWeightThresholdOverrideProperty = new DeviceProperty("RefMinWeightOverride",
                DevicesResource.MinimumWeightThresholdOverrideProperty,
                DevicesResource.MinimumWeightThresholdOverrideProperty_Description,
                    null, GrainGageDataUnits.WeightDataSourceValidator, GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits));

        private DeviceProperty _fullBucketWeightProperty;

        /// <summary>
        /// Bucket weight editor using the same weight validator, formatter and units as the chamber
        /// weight.
        /// </summary>
        protected DeviceProperty FullBucketWeightProperty =>
            _fullBucketWeightProperty ?? (_fullBucketWeightProperty = new DeviceProperty("RefBucketWeight",
                Resource.MoistureCurveEditViewModel_FullBucketWeightProperty_Full_Bucket_Weight,
                Resource
                    .MoistureCurveEditViewModel_FullBucketWeightProperty_The_reference_weight_used_to_consider_the_bucket_full__This_setting__along_with_the_trip_point__indicates_the_amount_of_weight_required_in_the_bucket_for_a_cycle_to_trip_,
                null, GrainGageDataUnits.WeightDataSourceValidator, GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits));

        private DeviceProperty _insertCountProperty;

        /// <summary>
        /// Chamber insert count editor, constructed with 0 and 3 as validator bounds;
        /// LoadUserEditedCurve unboxes its value as int.
        /// </summary>
        protected DeviceProperty InsertCountProperty => _insertCountProperty ?? (_insertCountProperty =
                                                            new DeviceProperty("RefInsertCountProperty",
                                                                Resource.ChamberInserts,
                                                                Resource.The_number_of_inserts_present_in_the_chamber_Description,
                                                                    null,
                                                                new NumericPropertyValueValidator(0, 3)));

        private DeviceProperty _m2GrainModelProperty;

        /// <summary>
        /// Grain model editor with a GrainModelPickList; the chosen model decides at load whether
        /// the curve is treated as M2.
        /// </summary>
        protected DeviceProperty M2GrainModelProperty =>
            _m2GrainModelProperty ?? (_m2GrainModelProperty = new DeviceProperty("RefM2GrainModelProperty",
                Resource.MoistureCurveEditViewModel_M2GrainModelProperty_H2_Moisture_2_0_Grain_Model,
                Resource
                    .MoistureCurveEditViewModel_M2GrainModelProperty_The_grain_model_used_for_H2_Moisture_2_0_calculation__Set_to_the_type_of_Grain_being_harvested_,
                    null,
                new EnumValidator<GrainModel>(GrainModel.Low), new GrainModelPickList()));

        private DeviceProperty _m2OffsetProperty;

        /// <summary>
        /// Offset bounds span the float range because LoadUserEditedCurve narrows the value to
        /// float for the curve's M2Offset.
        /// </summary>
        protected DeviceProperty M2OffsetProperty => _m2OffsetProperty ?? (_m2OffsetProperty = new DeviceProperty(
                                                         "RefM2OffsetProperty",
                                                         Resource
                                                             .MoistureCurveEditViewModel_M2OffsetProperty_H2_Moisture_2_0_Adjustment_Coefficient,
                                                         Resource
                                                             .MoistureCurveEditViewModel_M2OffsetProperty_The_calibration_factor_used_for_H2_Moisture_2_0_moisture_calculation__Generated_by_the_chamber_calibration_wizard_,
                                                             null,
                                                         new DecimalPropertyValueValidator(float.MinValue,
                                                             float.MaxValue, 3),
                                                         new DecimalValueFormatter(3, 3)));

        private DeviceProperty _scioCropProperty;

        /// <summary>
        /// The picklist starts empty; OnLightboxLoad and BeginRefreshScioModels fill it.
        /// </summary>
        protected DeviceProperty ScioCropProperty =>
            _scioCropProperty ?? (_scioCropProperty = new DeviceProperty("RefScioCrop",
                Resource.SCiO_Crop,
                Resource.The_crop_model_to_use_for_SCiO_sensor_scans_,
                    null, new StringPropertyValueValidator(), new StringPickList(Enumerable.Empty<string>())));

        /// <summary>
        /// Wraps the editor's value and unboxes it as double. The setter compares with
        /// object.Equals against the boxed value, so it writes and notifies only when the value
        /// really changes; EmF, EmV, EmZ and TempCompCoef follow the same pattern.
        /// </summary>
        public double CalibrationTemp
        {
            get => (double)CalibrationTempProperty.Value;
            set
            {
                if (!object.Equals(CalibrationTempProperty.Value, value))
                {
                    CalibrationTempProperty.SetValue(value);
                    RaisePropertyChanged(() => CalibrationTemp);
                }
            }
        }

        public double EmF
        {
            get => (double)EmfProperty.Value;
            set
            {
                if (!object.Equals(EmfProperty.Value, value))
                {
                    EmfProperty.SetValue(value);
                    RaisePropertyChanged(nameof(EmF));
                }
            }
        }

        public double EmV
        {
            get => (double)EmVProperty.Value;
            set
            {
                if (!object.Equals(EmVProperty.Value, value))
                {
                    EmVProperty.SetValue(value);
                    RaisePropertyChanged(nameof(EmV));
                }
            }
        }

        public double EmZ
        {
            get => (double)EmZProperty.Value;
            set
            {
                if (!object.Equals(EmZProperty.Value, value))
                {
                    EmZProperty.SetValue(value);
                    RaisePropertyChanged(nameof(EmZ));
                }
            }
        }

        public double TempCompCoef
        {
            get => (double)TempCompCoefProperty.Value;
            set
            {
                if (!object.Equals(TempCompCoefProperty.Value, value))
                {
                    TempCompCoefProperty.SetValue(value);
                    RaisePropertyChanged(nameof(TempCompCoef));
                }
            }
        }

        private ICommand _saveCoefficientsCmd;

        public ICommand SaveCoefficientSettingsCommand => _saveCoefficientsCmd ?? (_saveCoefficientsCmd =
                                                              new RelayCommand(SaveCoefficients,
                                                                  CanSaveCoefficients));

        /// <summary>
        /// Raises a notification on every write, even when the value is unchanged.
        /// </summary>
        public bool ShowCopyDialogue
        {
            get => _showCopyDialogue;
            set
            {
                _showCopyDialogue = value;
                RaisePropertyChanged(() => ShowCopyDialogue);
            }
        }

        public bool ConvertToM2
        {
            get => _convertToM2;
            set
            {
                _convertToM2 = value;
                RaisePropertyChanged(() => ConvertToM2);
            }
        }

        public bool ShowConvertToM2
        {
            get => _showConvertToM2;
            set
            {
                _showConvertToM2 = value;
                RaisePropertyChanged(nameof(ShowConvertToM2));
            }
        }

        /// <summary>
        /// Also sets HeaderText, so after load the header shows the curve name rather than the
        /// constructor's title.
        /// </summary>
        public string CurveName
        {
            get => _curveName;
            set
            {
                _curveName = value;
                HeaderText = value;
                RaisePropertyChanged(() => CurveName);
            }
        }

        private ICommand _saveNameCmd;

        public ICommand SaveNameCommand => _saveNameCmd ??
                                           (_saveNameCmd = new RelayCommand(SaveCopyOptions, CanSaveCopyOptions));

        /// <summary>
        /// Held for whether the test weight column is visible
        /// </summary>
        public bool ShowTestWeightColumn
        {
            get => _showTestWeightColumn;
            private set => Set(nameof(ShowTestWeightColumn), ref _showTestWeightColumn, value);
        }

        /// <summary>
        /// Holds if the chamber weight and volume columns are visible
        /// </summary>
        public bool ShowChamberWeightColumn
        {
            get => _showChamberWeightColumn;
            private set => Set(nameof(ShowChamberWeightColumn), ref _showChamberWeightColumn, value);
        }

        /// <summary>
        /// gets the test weight units from the grain gage device
        /// </summary>
        public string TestWeightUnits =>
            DevicePropertyFormatter.ConvertToDisplayUnitsShort(_grainMeasurer
                .TestWeightDataSource.DevicePropertyUnits);

        /// <summary>
        /// gets the chamber weight units from the grain gage device
        /// </summary>
        public string ChamberWeightUnits => _grainMeasurer?.TestWeightDataSource.Dependencies
            .FirstOrDefault(p => p.Name == "ChamberWeight")
            .NullableFlatMap1(prop => DevicePropertyFormatter.ConvertToDisplayUnitsShort(prop.DevicePropertyUnits));

        /// <summary>
        /// Gets the weight units from the grain gage device
        /// </summary>
        public string WeightUnits =>
            DevicePropertyFormatter.ConvertToDisplayUnitsShort(_grainMeasurer.WeightDataSource
                .DevicePropertyUnits);

        /// <summary>
        /// gets the compensated chamber volume units from the grain gage device
        /// </summary>
        public string CompensatedChamberVolumeUnits =>
            DevicePropertyFormatter.ConvertToDisplayUnitsShort(EffectiveCupVolumeProperty.DevicePropertyUnits);

        private ICommand _tareCmd;

        /// <summary>
        /// command to tare the weight data source on the current grain gage device
        /// </summary>
        public ICommand TareCommand
        {
            get
            {
                // Tare uses CanCycle as its guard, so it is blocked while a cycle or tare runs,
                // while the copy dialog is open or while the curve cannot be saved.
                return _tareCmd ?? (_tareCmd = new RelayCommand(PerformTare, CanCycle));
            }
        }

        /// <summary>
        /// Holds whether the device is currently running a tare calibration
        /// </summary>
        public bool RunningTare
        {
            get => _runningTare;
            private set => Set(nameof(RunningTare), ref _runningTare, value);
        }

        /// <summary>
        /// Handles the data error checking for this view model
        /// </summary>
        /// <param name="columnName">the name of the column the user just edited</param>
        /// <returns>error message if error was found; otherwise, empty string</returns>
        public string this[string columnName]
        {
            // Validation for data binding. Error is shared, so every query first clears it and
            // then sets it for the queried column; only CurveName has rules.
            get
            {
                Error = string.Empty;
                switch (columnName)
                {
                    case "CalibrationTemp":
                        break;

                    case "EmF":
                        break;

                    case "EmV":
                        break;

                    case "EmZ":
                        break;

                    // Rules run in order and each failure overwrites Error, so the last failing
                    // rule is the one reported: a 20-character name that also duplicates an
                    // existing one reports the length message.
                    case "CurveName":
                        if (string.IsNullOrWhiteSpace(CurveName))
                        {
                            Error = Resource.MoistureCurveEditViewModel_this_Curve_name_required;
                        }

                        // Exact, case-sensitive match against _curveNames, which is filled only
                        // for copies.
                        if (_curveNames?.Find(c => c == _curveName) != null)
                        {
                            Error = Resource.MoistureCurveEditViewModel_this_A_moisture_curve_with_this_name_already_exists_;
                        }

                        if (CurveName.ContainsInvalidFileNameCharacters())
                        {
                            Error = Resource.MoistureCurveEditViewModel_this_Name_contains_invalid_characters;
                        }

                        // A name longer than 18 characters is rejected.
                        if(CurveName?.Length>18)
                            Error = Resource.MoistureCurveEditViewModel_this_Name_exceeds_maximum_length;

                        break;

                    case "TempCompCoef":
                        break;
                }

                return Error;
            }
        }

        /// <summary>
        /// Holds the error value for the data error checking
        /// </summary>
        public string Error
        {
            get => _error;
            set => Set(nameof(Error), ref _error, value);
        }

        /// <summary>
        /// A list of <see cref="DeviceSettingViewModel"/> objects that represent settings related to the selected calibration curve
        /// </summary>
        public ObservableCollection<DeviceSettingViewModel> Settings
        {
            get => _settings;
            set => Set(nameof(Settings), ref _settings, value);
        }

        private ICommand _recalibrateCommand;

        /// <summary>
        /// Needs a chamber calibrator and the same state that allows a cycle.
        /// </summary>
        public ICommand RecalibrateCommand =>
            _recalibrateCommand ?? (_recalibrateCommand = new RelayCommand(Recalibrate,
                () => CanRecalibrate && CanCycle()));

        public bool CanRecalibrate
        {
            get => _canRecalibrate;
            set => Set(nameof(CanRecalibrate), ref _canRecalibrate, value);
        }

        /// <summary>
        /// Holds what columns are visible for the moisture curves data grid
        /// </summary>
        public MoistureCurveSampleColumns VisibleMoistureCurveSampleColumns
        {
            get => _visibleMoistureCurveSampleColumns;
            set => Set(nameof(VisibleMoistureCurveSampleColumns), ref _visibleMoistureCurveSampleColumns, value);
        }

        /// <summary>
        /// Sets allowed <see cref="MoistureCurveSampleColumns"/>. This function is for necessary operation where we hide
        /// specific non-applicable columns based on <see cref="MoistureCurveEditViewModel.ShowChamberWeightColumn"/>
        /// and <see cref="MoistureCurveEditViewModel.ShowTestWeightColumn"/> values.
        /// If you want to implement <see cref="MoistureCurveSampleColumns"/> as public or internal property, use this method to set allowed value.
        /// </summary>
        /// <param name="newColumns"><see cref="MoistureCurveSampleColumns"/></param>
        private void SetVisibleMoistureCurveColumns(MoistureCurveSampleColumns newColumns)
        {
            // Example: with _isW1 set, the EM mask loses test weight, test weight ref, chamber
            // weight and compensated chamber volume, leaving sample, EM moisture, moisture ref,
            // voltage, weight and temperature.
            if (_isW1)
            {
                VisibleMoistureCurveSampleColumns = newColumns & ~W1ColumnsToHide;
            }
            else
            {
                VisibleMoistureCurveSampleColumns = newColumns;
            }
        }


        /// <summary>
        /// Runs when the user picks Save in the prompt that Recalibrate raised: saves and hides,
        /// then enters Recalibrate again, whose CloseLightbox pass checks the state afresh.
        /// </summary>
        private async void RecalibrateAfterSelectOk()
        {
            await SelectOk();
            _hasEdits = false;
            Recalibrate();
        }

        /// <summary>
        /// Runs when the user picks discard in that prompt: restores or deletes the curve, then
        /// enters Recalibrate again.
        /// </summary>
        private async void RecalibrateAfterDiscardChanges()
        {
            await DiscardChanges();
            _hasEdits = false;
            Recalibrate();
        }

        /// <summary>
        /// Closes the lightbox before recalibrating. The close arguments carry the two methods
        /// above, so a save prompt continues the recalibration after Save or discard instead of
        /// just closing.
        /// </summary>
        private async void Recalibrate()
        {
            var eventArgs = new ToolboxCancelledEventArgs
            {
                Ok = RecalibrateAfterSelectOk,
                Discard = RecalibrateAfterDiscardChanges
            };
            CloseLightbox(eventArgs);
            // When edits exist, CloseLightbox sets StopClose and shows the prompt; otherwise it
            // has already hidden the lightbox and recalibration goes on here.
            if (eventArgs.StopClose)
            {
                return;
            }

            _logger.Info($"Recalibrating: {_currentCurve}");

            // Recalibration needs this curve active on the device. When the active curve differs
            // by name or by Scio crop, the current edits are loaded behind a progress overlay and
            // other views are told to refresh their curve lists.
            if (_moistureCurveConfigurable.ActiveCurve?.Name != _currentCurve.Name || _currentCurve.ScioCrop != _moistureCurveConfigurable.ActiveCurve?.ScioCrop)
            {
                //if I haven't saved a new moisture curve, I need to activate a moisture curve
                var msg = ProgressOverlayMessage.Show(Resource.LoadingMoistureCurve, true);
                await LoadMoistureCurve();
                msg.RequestHide();
                Messenger.Default.Send(new GenericMessage<string>("RefreshMoistureCurves"));
            }

            // The cast relies on CanRecalibrate, which RecalibrateCommand requires.
            var chamberCalibrator = (IChamberCalibrator)_moistureCurveConfigurable.Calibrator;
            chamberCalibrator.StartRecalibration(_currentCurve);
            // The callback given to CalibratorViewModel.Show restarts recalibration of the same
            // curve.
            CalibratorViewModel.Show(chamberCalibrator, _grainMeasurer,
                c => chamberCalibrator.StartRecalibration(_currentCurve));
        }

        /// <summary>
        /// Callback from the grain measurer when cycle has been requested. 
        /// </summary>
        private void WhenCycleRequested(object sender, EventArgs e)
        {
            // CanCycle is evaluated on the thread that raised the event; PerformCycle is then
            // queued to the UI thread.
            if (CanCycle())
            {
                Application.Current.BeginInvokeOnUI(PerformCycle);
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="MoisturePointViewModel"/> objects from a collection of <see cref="MoisturePoint"/> objects
        /// </summary>
        private ObservableCollection<MoisturePointViewModel> GetMoisturePointViewModelCollection(
            Collection<MoisturePoint> moisturePoints)
        {
            // One view model per curve point, in the curve's order.
            var mpViewModelCollection = new ObservableCollection<MoisturePointViewModel>();
            foreach (var point in moisturePoints)
            {
                mpViewModelCollection.Add(new MoisturePointViewModel(point));
            }

            return mpViewModelCollection;
        }

        /// <summary>
        /// Sets up the dataset for the charted moisture points
        /// </summary>
        private void SetupDataset()
        {
            // View models are built from the curve only when none exist, so grid edits survive
            // later calls; DiscardChanges sets MoisturePoints to null to force a rebuild.
            // Assigning through the property also attaches the collection handler.
            if (MoisturePoints == null)
            {
                MoisturePoints = GetMoisturePointViewModelCollection(_currentCurve.MoisturePoints);
            }

            // The arrays only need to be non-null so that the validity pass also charts the
            // points.
            var numberValues = MoisturePoints.Count;
            var x = new double[numberValues];
            var y = new double[numberValues];

            LoadMoisturePointArrayAndCheckValidity(x, y);
        }

        /// <summary>
        /// Loads moisture points into the provided arrays and checks for validity
        /// </summary>
        /// <param name="x">the array to hold the moisture value for each MoisturePointViewModel</param>
        /// <param name="y">the array to hold the voltage value for each MoisturePointViewModel</param>
        /// <returns>true if the points are valid; otherwise, false</returns>
        private bool LoadMoisturePointArrayAndCheckValidity(double[] x, double[] y)
        {
            // The series values are replaced on each pass, so the chart holds exactly the current
            // points.
            CollectionLineSeries.Values = new ChartValues<ObservablePoint>();

            //clear the two error states (2-pt curve check and pt ordering check)
            _arePointsInvalid = false;

            MoisturePointViewModel prev = null;
            var firstPoint = MoisturePoints.FirstOrDefault();
            // An empty list fails here too; the first point must be exactly (0, 0).
            if (firstPoint == null || Math.Abs(firstPoint.Moisture - 0.0) > double.Epsilon || Math.Abs(firstPoint.Voltage - 0.0) > double.Epsilon)
            {
                _arePointsInvalid = true;
                Error = Resource.MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_First_point_must_be_0_0;
            }

            // Each problem overwrites Error, so the last one found is the message shown, while
            // _arePointsInvalid records that at least one occurred.
            foreach (var point in MoisturePoints)
            {
                if (prev != null)
                {
                    // Both values must rise strictly: (0,0), (10, 1.2), (10, 1.5) fails at the
                    // third point because moisture 10 is not above 10.
                    if (prev.Moisture >= point.Moisture || prev.Voltage >= point.Voltage)
                    {
                        Error = Resource.MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Curve_points_must_be_in_incrementing_order;
                        _arePointsInvalid = true;
                    }
                }

                // Moisture times 100 must fit a 16-bit signed range; the limit is 32767 / 100 =
                // 327.67, shown as "327.67".
                if (point.Moisture * 100 > short.MaxValue || point.Moisture * 100 < short.MinValue)
                {
                    var maxValue = short.MaxValue / 100d;
                    Error = string.Format(CultureInfo.CurrentCulture, Resource.MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Moisture_point_out_of_range___Max_value_is___0_, maxValue.ToString("0.##", CultureInfo.CurrentCulture));
                    _arePointsInvalid = true;
                }

                // Voltage times 1000 must fit the same range: 32767 / 1000 = 32.767, shown after
                // Math.Floor as "32".
                if (point.Voltage * 1000 > short.MaxValue || point.Voltage * 1000 < short.MinValue)
                {
                    var maxValue = Math.Floor(short.MaxValue / 1000d);
                    Error = string.Format(CultureInfo.CurrentCulture, Resource.MoistureCurveEditViewModel_LoadMoisturePointArrayAndCheckValidity_Voltage_point_out_of_range___Max_value_is___0_, maxValue.ToString("0.##", CultureInfo.CurrentCulture));
                    _arePointsInvalid = true;
                }

                if (x != null && y != null)
                {
                    // Chart points are (voltage, moisture), so voltage runs along the X axis.
                    CollectionLineSeries.Values.Add(new ObservablePoint(point.Voltage, point.Moisture));
                }

                prev = point;
            }

            return !_arePointsInvalid;
        }

        /// <summary>
        /// checks the validation of the moisture points and returns the status
        /// </summary>
        /// <returns>true if the points are valid; else, false</returns>
        public bool CheckMoisturePointValidity()
        {
            // Null arrays run every check without adding chart points; PerformCycle, SelectOk and
            // CloseLightbox call this before using the points.
            return LoadMoisturePointArrayAndCheckValidity(null, null);
        }

        /// <summary>
        /// Callback for the collection changed event
        /// </summary>
        private void MoisturePointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, insert or remove rebuilds the chart and reruns validation.
            SetupDataset();
        }

        /// <summary>
        /// returns the status of whether a point can be deleted
        /// </summary>
        /// <returns>true if SelectedPoint is not null; else, false.</returns>
        private bool CanDeletePoint()
        {
            // Deleting is blocked while the copy dialog is open.
            if (ShowCopyDialogue)
            {
                return false;
            }

            return SelectedPoint != null;
        }

        /// <summary>
        /// Deletes the SelectedPoint from the curve
        /// </summary>
        private void DeletePoint()
        {
            //keep the index of the selected point in tact
            var index = SelectedMoisturePointIndex;
            // Removal triggers CollectionChanged and with it SetupDataset. Example: with five
            // points, deleting index 2 leaves four; 4 > 2, so index 2 is selected again and now
            // holds the former fourth point. Deleting the last point leaves the selection to the
            // grid.
            MoisturePoints.Remove(SelectedPoint);
            if (MoisturePoints.Count > index)
            {
                //select the next item in the list
                SelectedMoisturePointIndex = index;
            }
        }

        /// <summary>
        /// callback for when a key is pressed while viewing a cell in the data grid
        /// </summary>
        private void OnKeyDown(KeyEventArgs obj)
        {
            // Backspace with the caret right after a single leading digit that precedes the
            // decimal point removes that digit: "5.25" with the caret at 1 becomes ".25", and the
            // key is marked handled so the grid does not also act on it.
            if (obj.Key == Key.Back)
            {
                if (obj.OriginalSource is TextBox textBox)
                {
                    if (textBox.CaretIndex == 1 && textBox.Text.Length > 1 && textBox.Text[textBox.CaretIndex] == '.')
                    {
                        //add keyboard handler
                        var substring = textBox.Text.Substring(textBox.CaretIndex);
                        // The one-shot handler is attached before the text is replaced so it sees
                        // that change, marks it handled and detaches itself.
                        textBox.TextChanged += OnTextInput;
                        textBox.Text = substring;
                        obj.Handled = true;
                    }
                }
            }
        }

        private void OnTextInput(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            textChangedEventArgs.Handled = true;
            ((TextBox)sender).TextChanged -= OnTextInput;
        }

        private bool CanSaveCoefficients()
        {
            // With no settings list there is nothing invalid, so coefficients count as savable.
            return Settings?.All(setting => !setting.IsInvalid) ?? true;
        }

        private void SaveCoefficients()
        {
            // The coefficients are copied from the property editors into the working curve;
            // LoadUserEditedCurve calls this once it has made the built curve the working one.
            _currentCurve.EMFCoefficient = Convert.ToDouble(EmF, CultureInfo.CurrentCulture);
            _currentCurve.EMVCoefficient = Convert.ToDouble(EmV, CultureInfo.CurrentCulture);
            _currentCurve.EMZCoefficient = Convert.ToDouble(EmZ, CultureInfo.CurrentCulture);
            _currentCurve.TemperatureCoefficient = Convert.ToDouble(TempCompCoef, CultureInfo.CurrentCulture);
        }

        [Localizable(false)]
        private void ToggleGraph()
        {
            // Flips between graph and settings; when the graph becomes visible the series
            // collection is announced again so the chart redraws.
            ShowGraph = !ShowGraph;
            if (ShowGraph)
            {
                RaisePropertyChanged(() => CurveSeriesCollection);
            }
        }

        /// <summary>
        /// Guards cycle, tare and recalibrate. The checks run cheapest first, and the final one
        /// reuses CanSelectOk, so anything that blocks OK also blocks a cycle.
        /// </summary>
        private bool CanCycle()
        {
            if (ShowCopyDialogue)
            {
                return false;
            }

            if (_grainMeasurer is IEnableable enableable && !enableable.IsEnabled)
            {
                return false;
            }

            if (IsCycling)
            {
                return false;
            }

            var status = CanSelectOk();
            if (status)
            {
                // Clears any message left from an earlier failed check once the state is valid
                // again.
                Error = string.Empty;
            }

            return status;
        }

        /// <summary>
        /// Runs one calibration cycle with the edited curve and records its readings as a new
        /// sample row. Invalid points stop it before anything is sent to the device.
        /// </summary>
        private async void PerformCycle()
        {
            if (!CheckMoisturePointValidity())
            {
                UserNotification.SendError(
                    Resource.MoistureCurveEditViewModel_PerformCycle_Check_the_moisture_points_for_invalid_values,
                    Resource.MoistureCurveEditViewModel_PerformCycle_Invalid_Moisture_Points);
                return;
            }

            try
            {
                // Setting IsCycling first makes CanCycle and CanSelectOk refuse until the finally
                // block resets it.
                IsCycling = true;
                // The current edits are built and activated first; a false result (gage disabled
                // or a load failure) leads to the toast below instead of a cycle.
                if (await LoadMoistureCurve())
                {
                    _logger.DebugFormatted("Performing calibration cycle");
                    // RunCalibrationCycle runs on a thread pool task, and the readings below are
                    // taken after it returns.
                    await Task.Run(() => { _moistureCurveConfigurable.RunCalibrationCycle(); });

                    var moisture = _moistureCurveConfigurable.MoistureDataSource.DevicePropertyUnits
                        .GetConvertedValueInDisplayUnits(
                            (double)_moistureCurveConfigurable.MoistureDataSource.Value);

                    // The EM moisture reference comes from the data source's "EmMoisture"
                    // dependency, converted with the moisture units; it stays 0 when absent.
                    var moistureRef = _moistureCurveConfigurable.MoistureDataSource.Dependencies?
                            .FirstOrDefault(d => d.Name == "EmMoisture");

                    double mRef = 0;
                    if (moistureRef != null)
                    {
                        mRef = _moistureCurveConfigurable.MoistureDataSource.DevicePropertyUnits
                            .GetConvertedValueInDisplayUnits((double)moistureRef.Value);
                    }

                    var voltage = _moistureCurveConfigurable.MoistureVoltageProperty.DevicePropertyUnits
                        .GetConvertedValueInDisplayUnits(
                            (double)_moistureCurveConfigurable.MoistureVoltageProperty.Value);

                    double weight = 0;
                    if (_grainMeasurer != null)
                    {
                        // Prefers the aggregator's weight for the material cycle's test subtype;
                        // when that yields no value, falls back to the weight data source's
                        // current value.
                        weight = _grainMeasurer?.GrainMeasurementAggregator?.GetWeightData((ushort)CycleIds.Material, (ushort)CycleSubType.Test).NullableFlatMap2(p=>p.Units.GetConvertedValueInDisplayUnits(p.Data)) ??
                                 _grainMeasurer.WeightDataSource.DevicePropertyUnits
                                     .GetConvertedValueInDisplayUnits((double)_grainMeasurer.WeightDataSource.Value);
                    }

                    double testWeight = 0;
                    if (_grainMeasurer != null)
                    {
                        // Test weight follows the same order: aggregator test weight data first,
                        // then the test weight data source.
                        testWeight = _grainMeasurer?.GrainMeasurementAggregator?.GetTestWeightData((ushort) CycleIds.Material, (ushort) CycleSubType.Test).NullableFlatMap2(p=>p.Units.GetConvertedValueInDisplayUnits(p.Data)) ??
                                     _grainMeasurer.TestWeightDataSource.DevicePropertyUnits
                                         .GetConvertedValueInDisplayUnits((double)_grainMeasurer.TestWeightDataSource
                                             .Value);
                    }

                    double chamberWeight = 0;
                    if (_grainMeasurer!=null)
                    {
                        // Chamber weight is tried in three places: the aggregator's
                        // "ChamberWeight" dependency, then the test weight source's "BDSWeight"
                        // dependency, then 0.
                        chamberWeight = _grainMeasurer?.GrainMeasurementAggregator?.GetTestWeightData((ushort) CycleIds.Material, (ushort) CycleSubType.Test)?.DependencyValues.FirstOrDefault(p => p.Key.Name == "ChamberWeight").Key.NullableFlatMap2(p=>p.DevicePropertyUnits.GetConvertedValueInDisplayUnits((double)p.Value))
                                                                 ?? _grainMeasurer.TestWeightDataSource.Dependencies
                                                                    .FirstOrDefault(p => p.Name == "BDSWeight")
                                                                    .NullableFlatMap2(p => p.DevicePropertyUnits
                                                                        .GetConvertedValueInDisplayUnits(
                                                                            (double)p.Value)) ?? 0;
                    }

                    var temperature = _moistureCurveConfigurable.MoistureProbeTemperatureProperty.DevicePropertyUnits
                        .GetConvertedValueInDisplayUnits(
                            (double)_moistureCurveConfigurable.MoistureProbeTemperatureProperty.Value);

                    // Keys are display names; a duplicate name makes Add throw, which the catch
                    // below reports as a curve load error.
                    var constituents = new Dictionary<string, string>();
                    if (_grainMeasurer is IConstituentDataProvider constituentDataProvider)
                    {
                        foreach (var model in constituentDataProvider.ConstituentDataSourceProperties)
                        {
                            constituents.Add(model.DisplayName, model.DisplayValue);
                        }
                    }

                    var sample = new MoistureCurveSample { ConstituentData = constituents };

                    // Numbering continues from the rows present: with three samples the new one is
                    // number 4.
                    sample.SetSampleNumber(Samples.Count + 1);
                    sample.SetMoisture(moisture);
                    sample.SetEMMoisture(mRef);
                    sample.SetVoltage(voltage);
                    sample.SetTemperature(temperature);
                    sample.SetWeight(weight);
                    sample.SetTestWeight(testWeight);
                    sample.SetChamberWeight(chamberWeight);

                    // The volume is parsed from the editor's display text; if parsing fails the
                    // sample keeps no compensated volume.
                    if (double.TryParse(EffectiveCupVolumeProperty.DisplayValue, out var volume))
                    {
                        sample.SetCompensatedChamberVolume(volume);
                    }

                    // Only M2 samples carry the current M2 offset.
                    if (IsM2)
                    {
                        sample.SetOffset((double)M2OffsetProperty.Value);
                    }

                    // The row is queued on the UI dispatcher because Samples is bound to the grid.
                    Application.Current.BeginInvokeOnUI(() =>
                    {
                        Samples.Add(sample);
                    });

                    _logger.InfoFormatted(
                        "Moisture curve sample {0} moisture {1} test weight {2} volts {3} temp {4}",
                        sample.Sample, sample.Moisture, sample.TestWeight, sample.Voltage, sample.Temperature);
                }
                else
                {
                    ToastNotification.SendError(
                        Resource
                            .MoistureCurveEditViewModel_PerformCycle_Failed_to_load_moisture_curve__Cycle_cannot_be_performed,
                        Resource.MoistureCurveEditViewModel_PerformCycle_Moisture_curve_load_failed);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                UserNotification.SendError(Resource.MoistureCurveEditViewModel_CurveLoadErrorMessage,
                    Resource.MoistureCurveEditViewModel_CurveLoadErrorCaption);
            }
            finally
            {
                // Always runs, even after a failed load or an exception, so the commands are
                // re-enabled through the requery.
                IsCycling = false;
                CommandManager.InvalidateRequerySuggested();
                RaisePropertyChanged(() => Samples);
            }
        }

        /// <summary>
        /// Marks the grid as changed on every committed edit. The column at display index 1 is
        /// parsed and reformatted to three decimals, so "2.5" becomes "2.500"; text that does not
        /// parse is left as typed.
        /// </summary>
        private void OnCellChanged(DataGridCellEditEndingEventArgs obj)
        {
            if (obj.EditAction == DataGridEditAction.Commit)
            {
                _hasChanges = true;
                if (obj.Column.DisplayIndex == 1)
                {
                    if (obj.EditingElement is TextBox tb && double.TryParse(tb.Text, out var value))
                    {
                        tb.Text = value.ToString("0.000", CultureInfo.CurrentCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the chart and reruns validation only after a committed edit, then clears the
        /// flag for the next edit.
        /// </summary>
        public void OnSelectedCellChanged()
        {
            if (_hasChanges)
            {
                SetupDataset();
            }

            _hasChanges = false;
        }

        /// <summary>
        /// Blocked while the copy dialog is open; otherwise allowed until the curve has 22 points.
        /// </summary>
        private bool CanAddNewPoint()
        {
            if (ShowCopyDialogue)
            {
                return false;
            }

            return MoisturePoints == null || MoisturePoints.Count < 22;
        }

        /// <summary>
        /// Adds a point. With a selected row that is not the last, a point is inserted before it,
        /// halfway to the previous row; otherwise a point is appended.
        /// </summary>
        private void AddNewPoint()
        {
            if (MoisturePoints == null)
            {
                MoisturePoints = new ObservableCollection<MoisturePointViewModel>();
            }

            // The condition reduces to a selected point whose index lies between 0 and Count - 2;
            // the last row never gets a midpoint, and falls through to appending.
            if (MoisturePoints.Count >= SelectedMoisturePointIndex && SelectedMoisturePointIndex >= 0 &&
                SelectedPoint != null &&
                SelectedMoisturePointIndex >= 0 && SelectedMoisturePointIndex < MoisturePoints.Count - 1)
            {
                double newMoisture;
                double newVoltage;
                if (SelectedMoisturePointIndex == 0)
                {
                    // At index 0 the candidate is (0, 0); when the list already holds that point,
                    // nothing is inserted and control falls through to appending.
                    newMoisture = 0d;
                    newVoltage = 0d;
                }
                else
                {
                    // Midpoint of the selected row and the one before it, rounded to three
                    // decimals. Example: rows (10, 1.0) and (20, 2.0) with the second selected
                    // give (15, 1.5).
                    newMoisture = Math.Round((SelectedPoint.Moisture + MoisturePoints[SelectedMoisturePointIndex - 1].Moisture) / 2, 3);
                    newVoltage = Math.Round((SelectedPoint.Voltage + MoisturePoints[SelectedMoisturePointIndex - 1].Voltage) / 2, 3);
                }
                var newPoint = new MoisturePointViewModel(newMoisture, newVoltage);
                // Contains uses MoisturePointViewModel's own equality.
                if (!MoisturePoints.Contains(newPoint))
                {
                    var index = SelectedMoisturePointIndex;
                    // Inserting pushes the selected row down; the index is restored so the
                    // selection sits on the new point.
                    MoisturePoints.Insert(SelectedMoisturePointIndex, newPoint);
                    SelectedMoisturePointIndex = index;
                    return;
                }
            }

            // Appends (0, 0) when absent. Otherwise it starts from the last point's moisture and
            // adds 1 until the point is new: with a last moisture of 20 it appends (21, 0). Its
            // voltage stays 0, so the ordering check flags it until a voltage is entered.
            var newAddPt = new MoisturePointViewModel(0, 0);
            if (!MoisturePoints.Contains(newAddPt))
            {
                MoisturePoints.Add(newAddPt);
            }
            else
            {
                if (MoisturePoints.Count > 0)
                {
                    var firstXValue = MoisturePoints.Last().Moisture;
                    newAddPt.Moisture = firstXValue;
                }

                do
                {
                    newAddPt.Moisture++;
                } while (MoisturePoints.Contains(newAddPt));

                MoisturePoints.Add(newAddPt);
            }

            // Selects the last row, which is the point just appended.
            SelectedPoint = MoisturePoints.LastOrDefault();
        }

        /// <summary>
        /// Checks if the ok button can be clicked
        /// </summary>
        /// <returns>true if the ok button can be clicked; otherwise, false</returns>
        private bool CanSelectOk()
        {
            // Decides whether the curve may be saved; CanCycle also relies on it. Only the
            // coefficient, setting and curve type failures set Error; the earlier checks return
            // false silently.
            if (ShowCopyDialogue)
            {
                return false;
            }

            if (_arePointsInvalid)
            {
                return false;
            }

            // A curve needs at least two points.
            if (MoisturePoints == null || MoisturePoints.Count < 2)
            {
                return false;
            }

            if (RunningTare)
            {
                return false;
            }

            if (IsCycling)
            {
                return false;
            }

            // The first point is checked directly against (0, 0) here, independently of the last
            // validity pass.
            if (Math.Abs(MoisturePoints.First().Moisture - 0.0) > double.Epsilon ||
                Math.Abs(MoisturePoints.First().Voltage - 0.0) > double.Epsilon)
            {
                return false;
            }

            if (!CanSaveCoefficients())
            {
                Error = Resource.MoistureCurveEditViewModel_CanSelectOk_Invalid_coefficient;
                return false;
            }

            if (Settings != null)
            {
                var invalidSetting = Settings.FirstOrDefault(s => s.IsInvalid);
                if (invalidSetting != null)
                {
                    Error = Resource.MoistureCurveEditViewModel_CanSelectOk_Invalid_value_for_ + invalidSetting.Name;
                    return false;
                }
            }

            // The configurable decides whether this kind of curve suits it; the message names the
            // curve's type.
            if (!_moistureCurveConfigurable.ValidateCurveType(_currentCurve))
            {
                Error = string.Format(Resource.MoistureCurveEditViewModel_SelectedCalibrationIntendedFor__0__ErrorMessage, _currentCurve.IsScio ? "SCiO" : "EM");
                return false;
            }

            // Clears any earlier message once every check passes.
            Error = string.Empty;
            return true;
        }

        /// <summary>
        /// wrapper function for the SelectOk function that so that it can be used on a delegate
        /// </summary>
        private void SelectOkWrapper()
        {
            // Drops the returned task so the method fits a parameterless Action for the command
            // and the save prompt.
            SelectOk();
        }

        /// <summary>
        /// selects the ok command's selected moisture curve and loads it onto the device
        /// </summary>
        private async Task SelectOk()
        {
            // Saves the edits: invalid points stop it; otherwise it activates the edited curve on
            // the device behind an overlay, stores it through UpdateCurve and closes the lightbox.
            if (!CheckMoisturePointValidity())
            {
                UserNotification.SendError(
                    Resource.MoistureCurveEditViewModel_PerformCycle_Check_the_moisture_points_for_invalid_values,
                    Resource.MoistureCurveEditViewModel_PerformCycle_Invalid_Moisture_Points);
                return;
            }

            //show progress overlay
            var msg =
                ProgressOverlayMessage.Show(
                    string.Format(Resource.MoistureCurveEditViewModel_SelectOk_Storing__0_, _currentCurve.Name), true);

            // Activation builds _currentCurve from the editors; a failure there is reported inside
            // LoadMoistureCurve and saving still goes ahead.
            await LoadMoistureCurve();

            //hide progress overlay
            msg.RequestHide();

            //save selected moisture curve
            try
            {
                // IO and argument errors while storing are logged and shown; the lightbox still
                // closes after them.
                _moistureCurveConfigurable.UpdateCurve(_currentCurve);
            }
            catch (IOException e)
            {
                _logger.Error(e.Message, e);
                UserNotification.SendError(e.Message, Resource.MoistureCurveEditViewModel_SelectOk_Failed_to_save_moisture_curve);
            }
            catch (ArgumentException e)
            {
                _logger.Error(e.Message, e);
                UserNotification.SendError(e.Message, Resource.MoistureCurveEditViewModel_SelectOk_Failed_to_save_moisture_curve);
            }

            Hide();
        }

        /// <summary>
        /// Builds a fresh curve from the working one and the editors, then makes it the working
        /// curve. Editor values are read here, so LoadMoistureCurve saves the editors first.
        /// </summary>
        private void LoadUserEditedCurve()
        {
            var curve = MoistureCurve.Copy(_currentCurve);

            // The points are replaced by the grid's underlying MoisturePoint objects, in grid
            // order.
            curve.MoisturePoints.Clear();
            foreach (var point in MoisturePoints)
            {
                curve.MoisturePoints.Add(point.MoisturePoint);
            }

            curve.Name = CurveName;
            curve.CalibrationTemperature = Convert.ToDouble(CalibrationTemp, CultureInfo.CurrentCulture);
            curve.EffectiveCupVolume = (double)EffectiveCupVolumeProperty.Value;
            curve.FullBucketWeight = (double)FullBucketWeightProperty.Value;
            curve.TemperatureCoefficient = (double)TempCompCoefProperty.Value;
            curve.ChamberInsertsCount = (int)InsertCountProperty.Value;
            curve.M2GrainModel = (GrainModel)M2GrainModelProperty.Value;
            curve.M2Offset = (float)(double)M2OffsetProperty.Value;

            // For each offset property the user has changed, store the changed value in the calibration
            foreach (var kvp in ConstituentOffsetProperties.Where(p => Settings.Any(s => s.Setting.Name == p.Value.Name)))
            {
                // Only offsets whose editor appears in Settings (matched by Name) are written,
                // under lower-case keys; other keys already in the curve are kept.
                curve.ConstituentOffsets[kvp.Key] = (double)kvp.Value.Value;
            }

            var crop = (string)ScioCropProperty.Value;
            // A blank crop or "None" becomes an empty crop, which the next load reads as a
            // non-Scio curve.
            curve.ScioCrop = !string.IsNullOrWhiteSpace(crop) && crop != "None" ? crop : string.Empty;

            // Uses the same device check as OnLightboxLoad, so the editor that was shown is the
            // one saved.
            if (_grainMeasurer?.FindInfoByPropertyName("MinimumWeightThresholdOverride", ReservedPropertyGroupings.ChamberInfoGrouping) != null)
            {
                curve.FullChamberWeight = (double)MinimumWeightThresholdOverride.Value;
            }
            else
            {
                curve.FullChamberWeight = (double)FullChamberWeightProperty.Value;
            }

            // SaveCoefficients writes the EM coefficients into the new curve, so it must run after
            // this assignment.
            _currentCurve = curve;
            SaveCoefficients();
        }

        /// <summary>
        /// Makes the working curve the device's active curve. With loadUserEditedCurve false the
        /// curve is sent as it stands, which DiscardChanges needs after restoring it. Returns false
        /// when the gage is disabled or anything throws; the exception is logged and shown.
        /// </summary>
        private async Task<bool> LoadMoistureCurve(bool loadUserEditedCurve = true)
        {
            try
            {
                //get the values from any device setting editors that are open
                foreach (var anEditor in Settings)
                {
                    // Saving each open editor pushes pending input into its DeviceProperty value
                    // before the curve is built from those values.
                    anEditor.Save();
                }

                if (loadUserEditedCurve)
                {
                    LoadUserEditedCurve();
                }

                // A disabled gage keeps the built curve but nothing is sent to the device.
                if (_grainMeasurer is IHMGrainGage thresholdGage && !thresholdGage.IsEnabled)
                {
                    _logger.WarnFormatted("Graingage is not enabled so moisture curve will not be loaded to device");
                    return false;
                }

                // ActivateCurve runs on a thread pool task; the chart and validation are refreshed
                // afterwards.
                await Task.Run(() => { _moistureCurveConfigurable.ActivateCurve(_currentCurve); });
                SetupDataset();
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                UserNotification.SendError(
                    Resource
                        .MoistureCurveEditViewModel_LoadMoistureCallback_The_moisture_curve_failed_to_be_loaded_to_the_device_,
                    Resource.MoistureCurveEditViewModel_LoadMoistureCallback_Failed_to_load_moisture_curve);
                return false;
            }
        }

        /// <summary>
        /// Marks taring so CanSelectOk and CanCycle refuse, then runs the tare on a
        /// BackgroundWorker; OnTareComplete clears the flag.
        /// </summary>
        private void PerformTare()
        {
            RunningTare = true;
            var bw = new BackgroundWorker();
            bw.DoWork += PerformTareThread;
            bw.RunWorkerCompleted += OnTareComplete;
            //run in separate thread so the UI is not frozen
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Reports any tare exception, then always clears RunningTare and requeries the commands so
        /// they re-enable.
        /// </summary>
        private void OnTareComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                _logger.Error(e.Error.Message, e.Error);
                UserNotification.SendError(e.Error.Message, Resource.CalibrationViewModel_Tare_Tare_Error);
            }

            RunningTare = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Runs on the worker thread; devices that are not ITarableDevice are skipped, and the
        /// overlay is hidden even when Tare throws.
        /// </summary>
        private void PerformTareThread(object sender, DoWorkEventArgs e)
        {
            //show progress overlay
            var msg = ProgressOverlayMessage.Show(Resource.Cal_TaringTransitionMessage, true);
            try
            {
                (_grainMeasurer as ITarableDevice)?.Tare();
            }
            finally
            {
                //hide progress overlay
                msg.RequestHide();
            }
        }

        /// <summary>
        /// Handles closing of the lightbox
        /// </summary>
        /// <param name="eventArgs">arguments associated with the event</param>
        protected override void CloseLightbox(ToolboxCancelledEventArgs eventArgs)
        {
            //check for unsaved changes
            if (Settings != null)
            {
                // _hasEdits is rebuilt from the editors, so the initial value from the payload
                // only counts when Settings is null.
                _hasEdits = Settings.Any(s => s.IsInvalid || s.IsDirty);

                //check different fields from textbox
                if (_currentCurve != null && MoisturePoints != null)
                {
                    // Only the first differing field among point count, EmF (beyond 0.001),
                    // calibration temperature (beyond 0.01) and name is noted.
                    if (_currentCurve.MoisturePoints.Count != MoisturePoints.Count)
                    {
                        _hasEdits = true;
                    }
                    else if (Math.Abs(EmF - _currentCurve.EMFCoefficient) > 0.001)
                    {
                        _hasEdits = true;
                    }
                    else if (Math.Abs(CalibrationTemp - _currentCurve.CalibrationTemperature) > 0.01)
                    {
                        _hasEdits = true;
                    }
                    else if (_currentCurve.Name != CurveName)
                    {
                        _hasEdits = true;
                    }

                    if (!_hasEdits)
                    {
                        // Compares point by point with tolerances of 0.001 for moisture and
                        // 0.00099 for voltage: a voltage of 1.2000 against 1.2005 differs by
                        // 0.0005 and is not an edit.
                        for (var i = 0; i < MoisturePoints.Count; i++)
                        {
                            if (Math.Abs(MoisturePoints[i].Moisture - _currentCurve.MoisturePoints[i].Moisture) > 0.001)
                            {
                                _hasEdits = true;
                                break;
                            }

                            if (Math.Abs(MoisturePoints[i].Voltage - _currentCurve.MoisturePoints[i].Voltage) > 0.00099)
                            {
                                _hasEdits = true;
                                break;
                            }
                        }
                    }
                }
            }

            // With no edit found, the working curve is compared with the stored one through
            // MoistureCurve.AreSame; a curve not stored at all counts as edited.
            if (_currentCurve != null && !_hasEdits)
            {
                //check the existing curve for changes
                if (_moistureCurveConfigurable.HasCurve(_currentCurve.Name))
                {
                    if (!MoistureCurve.AreSame(_moistureCurveConfigurable.GetCurve(_currentCurve.Name), _currentCurve))
                    {
                        _hasEdits = true;
                    }
                }
                else
                {
                    _hasEdits = true;
                }
            }

            //Lose our edits
            if (!_hasEdits || !CanSelectOk() || !CheckMoisturePointValidity())
            {
                //close out
                Hide();
                // Closes without saving when nothing changed, or when the current state cannot be
                // saved because CanSelectOk or the point check fails; such edits are dropped
                // without a prompt.
                return;
            }

            //Don't let the user close out, don't know if they want to save or discard changes.
            eventArgs.StopClose = true;

            // Save and discard use the caller's callbacks when given, as Recalibrate does,
            // otherwise the plain save and discard; Cancel keeps the lightbox open.
            UserNotification.SendWarning(
                Resource
                    .MoistureCurveEditViewModel_OnToolboxCancelled_Would_you_like_to_save_this_moisture_curve_,
                Resource.MoistureCurveEditViewModel_OnToolboxCancelled_Save_Changes_,
                UserNotificationAction.ForAction(
                        eventArgs.Ok ?? SelectOkWrapper,
                        Resource.MoistureCurveEditViewModel_OnToolboxCancelled_Save),
                UserNotificationAction.ForAction(eventArgs.Discard ?? DiscardChangesWrapper,
                    Resource.ConnectedDevicesViewModel_ToggleDeviceEnabled_No__discard),
                UserNotificationAction.ForAction(CancelWarning, Resource.Cancel_Button_Text)
                );
        }

        /// <summary>
        /// Reruns validation and redraws the chart with the existing points after the user cancels
        /// the save prompt.
        /// </summary>
        private void CancelWarning()
        {
            //refresh points so errors (negative values and non-incrementing values) will be fixed
            SetupDataset();
        }

        /// <summary>
        /// Drops the returned task so the method fits an Action.
        /// </summary>
        private void DiscardChangesWrapper()
        {
            DiscardChanges();
        }
        /// <summary>
        /// Undoes the session's changes, then closes: a new curve is deleted, a stored curve is
        /// restored into the editors, the grid and the device, and a curve missing from storage is
        /// only logged.
        /// </summary>
        private async Task DiscardChanges()
        {
            //delete the current curve
            if (_currentCurve != null)
            {
                try
                {
                    if (_isNewCurve)
                    {
                        _logger.Warn("Deleting curve " + _currentCurve.Name + " because user indicated to discard");
                        _moistureCurveConfigurable.DeleteCurve(_currentCurve.Name);
                    }
                    else if (_moistureCurveConfigurable.HasCurve(_currentCurve.Name))
                    {
                        // Editors are undone first, then every saved field is copied into both the
                        // working curve and the bound properties.
                        foreach (var setting in Settings)
                        {
                            setting.Undo();
                        }

                        var savedCurve = _moistureCurveConfigurable.GetCurve(_currentCurve.Name);
                        _logger.InfoFormatted(
                            "Resetting edited moisture curve because user is discarding changes");
                        // Each chained assignment sets the bound property and the working curve to
                        // the saved value.
                        _currentCurve.CalibrationTemperature = CalibrationTemp = savedCurve.CalibrationTemperature;
                        _currentCurve.EMFCoefficient = EmF = savedCurve.EMFCoefficient;
                        _currentCurve.EMVCoefficient = EmV = savedCurve.EMVCoefficient;
                        _currentCurve.EMZCoefficient = EmZ = savedCurve.EMZCoefficient;
                        _currentCurve.TemperatureCoefficient = TempCompCoef = savedCurve.TemperatureCoefficient;
                        _currentCurve.FullBucketWeight = savedCurve.FullBucketWeight;
                        _currentCurve.FullChamberWeight = savedCurve.FullChamberWeight;
                        _currentCurve.ChamberInsertsCount = savedCurve.ChamberInsertsCount;
                        _currentCurve.M2GrainModel = savedCurve.M2GrainModel;
                        _currentCurve.M2Offset = savedCurve.M2Offset;

                        _currentCurve.MoisturePoints.Clear();
                        foreach (var point in savedCurve.MoisturePoints)
                        {
                            _logger.DebugFormatted(
                                $"reverting to point {point.Moisture}% v:{point.Voltage}");
                            _currentCurve.MoisturePoints.Add(point);
                        }

                        // Clearing the collection makes SetupDataset rebuild the view models from
                        // the restored points.
                        MoisturePoints = null;
                        SetupDataset();
                        _logger.DebugFormatted(
                            $"Restoring Curve {_currentCurve},");
                        var msg = ProgressOverlayMessage.Show(
                            string.Format(Resource.MoistureCurveEditViewModel_DiscardChanges_Restoring_Curve__0_,
                                _currentCurve.Name), true);
                        // Passing false sends the restored curve as it is rather than rebuilding
                        // it from the editors.
                        var loaded = await LoadMoistureCurve(false);
                        msg.RequestHide();
                        if (!loaded)
                        {
                            _logger.WarnFormatted(
                                "Failed to reset moisture curve. Connection to GrainGage lost?");
                            ToastNotification.SendError(
                                Resource
                                    .MoistureCurveEditViewModel_DiscardChanges_Failed_to_reset_moisture_curve__Connection_to_GrainGage_lost_,
                                Resource.MoistureCurveEditViewModel_DiscardChanges_Moisture_curve_load_failed);
                        }
                    }
                    else
                    {
                        _logger.Warn("Curve: " + _currentCurve.Name + " does not exist to discard changes");
                    }
                }
                catch (Exception e)
                {
                    // Any failure is only logged as a warning; the lightbox still closes.
                    _logger.Warn(e.Message, e);
                }
            }
            else
            {
                _logger.Error("There is no curve to discard");
            }

            //close out
            Hide();
        }

        /// <summary>
        /// called when the save options for the copy curve dialog
        /// </summary>
        /// <returns>true if the string is not empty; else, false</returns>
        private bool CanSaveCopyOptions()
        {
            // _error is set by the CurveName validation, so a duplicate, too long or invalid name
            // keeps the copy dialog open.
            return string.IsNullOrEmpty(_error) && !string.IsNullOrWhiteSpace(CurveName) && _currentCurve != null;
        }

        private void SaveCopyOptions()
        {
            // The dialog's option replaces the mode flag directly, so an unchecked option leaves
            // IsM2 false.
            IsM2 = ConvertToM2;
            ShowCopyDialogue = false;
            ConvertToM2 = false;
            // If IM2 is unchecked, IsEm get flag instead
            IsEm = !_isScio && !IsM2;
        }

        /// <summary>
        /// Switches the editors, columns and moisture view to M2: EM editors are removed, M2
        /// editors added, and the graph is disallowed.
        /// </summary>
        public void ShowM2Settings()
        {
            foreach (var set in _emSettings)
            {
                Settings.Remove(set);
            }

            // Checking the first entry stops a second call from adding the M2 editors twice.
            if (!Settings.Contains(_m2Settings[0]))
            {
                Settings.AddRange(_m2Settings);
            }

            SetVisibleMoistureCurveColumns(MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.Moisture |
                                           MoistureCurveSampleColumns.MoistureRef | MoistureCurveSampleColumns.Weight |
                                           MoistureCurveSampleColumns.TestWeight |
                                           MoistureCurveSampleColumns.TestWeightRef |
                                           MoistureCurveSampleColumns.ChamberWeight |
                                           MoistureCurveSampleColumns.CompensatedChamberVolume |
                                           MoistureCurveSampleColumns.Offset);

            ShowPrimaryMoisture = true;
            ShowSecondaryMoisture = false;

            // Disallowing the graph also hides it and shows the settings.
            CanShowGraph = false;
        }

        /// <summary>
        /// Reverse of ShowM2Settings: M2 editors out, EM editors in, EM columns, secondary
        /// moisture, and the graph allowed again.
        /// </summary>
        public void HideM2Settings()
        {
            foreach (var set in _m2Settings)
            {
                Settings.Remove(set);
            }

            if (!Settings.Contains(_emSettings[0]))
            {
                Settings.AddRange(_emSettings);
            }

            SetVisibleMoistureCurveColumns(MoistureCurveSampleColumns.Sample | MoistureCurveSampleColumns.EMMoisture |
                                           MoistureCurveSampleColumns.MoistureRef |
                                           MoistureCurveSampleColumns.Voltage | MoistureCurveSampleColumns.Weight |
                                           MoistureCurveSampleColumns.TestWeight | MoistureCurveSampleColumns.TestWeightRef |
                                           MoistureCurveSampleColumns.ChamberWeight | MoistureCurveSampleColumns.CompensatedChamberVolume |
                                           MoistureCurveSampleColumns.Temperature);

            ShowPrimaryMoisture = false;
            ShowSecondaryMoisture = true;

            CanShowGraph = true;
        }
        /// <summary>
        /// Hides the lightbox screen
        /// </summary>
        private void Hide()
        {
            // Closes without a result, drops the cycle handler so the gage no longer starts cycles
            // here, and broadcasts "RefreshMoistureCurves" so listeners reload their curve lists.
            CurrentLightboxMessage.RequestHide(LightboxResult.NoData);
            if (_grainMeasurer is IHMGrainGage hmGrainGage)
            {
                hmGrainGage.CycleRequested -= WhenCycleRequested;
            }

            Messenger.Default.Send(new GenericMessage<string>("RefreshMoistureCurves"));
        }

        /// <summary>
        /// Read-only bundle carrying everything OnLightboxLoad needs; only the samples are
        /// optional.
        /// </summary>
        public class LightboxPayload
        {
            public LightboxPayload(
                bool isNew,
                bool isCopy,
                MoistureCurve moistureCurve,
                IMoistureCurveConfigurable configurable,
                IGrainMeasurer grainMeasurer,
                IList<MoistureCurveSample> moistureCalibrationSamples = null
            )
            {
                IsNew = isNew;
                IsCopy = isCopy;
                MoistureCurve = moistureCurve;
                Configurable = configurable;
                GrainMeasurer = grainMeasurer;
                MoistureCalibrationSamples = moistureCalibrationSamples;
            }

            public bool IsNew { get; }
            public bool IsCopy { get; }
            public MoistureCurve MoistureCurve { get; }
            public IMoistureCurveConfigurable Configurable { get; }
            public IGrainMeasurer GrainMeasurer { get; }
            public IList<MoistureCurveSample> MoistureCalibrationSamples { get; }
        }

        /// <summary>
        /// Builds a payload without calibration samples.
        /// </summary>
        public static LightboxPayload GetLightboxBundle(
            IMoistureCurveConfigurable moistureCurveConfigurable,
            IGrainMeasurer grainMeasurer,
            MoistureCurve moistureCurve,
            bool isCopy,
            bool isNew = false)
        {
            return new LightboxPayload(
                isNew,
                isCopy,
                moistureCurve,
                moistureCurveConfigurable,
                grainMeasurer
            );
        }

        /// <summary>
        /// Wraps the arguments in a payload and sends it as a lightbox message for the moisture
        /// curve lightbox, which delivers it to OnLightboxLoad.
        /// </summary>
        public static void ShowLightbox(
            IMoistureCurveConfigurable moistureCurveConfigurable,
            IGrainMeasurer grainMeasurer,
            MoistureCurve selectedCurve,
            bool isCopy,
            bool isNew = false,
            IList<MoistureCurveSample> moistureCalibrationSamples = null)
        {
            var bundle = new LightboxPayload(
                isNew,
                isCopy,
                selectedCurve,
                moistureCurveConfigurable,
                grainMeasurer,
                moistureCalibrationSamples
            );
            new MelbevoLightboxMessage<LightboxPayload>(MelbevoLightbox.MoistureCurve, bundle).Send();
        }
    }
}
