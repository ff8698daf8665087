/*
 * Runs a grain-gage chamber calibration as a chain of states. H2ChamberCalibration records the
 * device insert count and builds a ChamberCalibrationStartState. That state's Transition begins
 * the calibration on the device, stores the curve name and hands off to CalibrationSampleState.
 * There, RunSample is called once per cycle and collects per-sub-cycle readings from device
 * events; Transition then finishes the calibration on the device and builds
 * FinishChamberCalibration. FinishChamberCalibration reads back weights, volume and curve data,
 * writes a CSV log and a summary, and fills in the provider's curve. CompleteCalibration then
 * saves that curve unless this is a recalibration, and CancelCalibration restores the insert count
 * captured at start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ViewModels;
using ELBELIA.Devices.Plugin.H2.Views;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Plugins;
using JS.Common;
using JS.Common.Extensions;
using JS.Common.Logging;
using Mvvm.Overlay.Notification;
using AltaResource = ELBELIA.Alta.Properties.Resource;
using Resource = ELBELIA.Devices.Properties.Resource;

namespace ELBELIA.Devices.Plugin.H2
{
    /// <summary>
    /// Per-run data lives on this object: the insert count captured at start, the recalibration
    /// flag, the base curve and the calibration type. Both Start methods reset all four before
    /// building the first state, so a second run does not inherit values from the first.
    /// </summary>
    public class H2ChamberCalibration : IChamberCalibrator
    {
        private readonly IH2GrainGage _grainGage;
        private readonly PluginConfiguration _configuration;
        /// <summary>
        /// Set true only by StartRecalibration and back to false by StartCalibration.
        /// CompleteCalibration reads it to decide whether the curve is written to disk and what the
        /// lightbox's last argument is.
        /// </summary>
        private bool _isRecalibration;
        /// <summary>
        /// Device insert count read before the start state can change it. CancelCalibration writes
        /// this value back, so it must be captured before ChamberCalibrationStartState.Transition
        /// sends the newly chosen count.
        /// </summary>
        private int _systemChamberInsertCountInitial;
        /// <summary>
        /// Full for StartCalibration and Prompt for StartRecalibration. The start state shows the
        /// calibration-type selector only for Prompt.
        /// </summary>
        public ChamberCalibrationType CalibrationType { get; private set; } = ChamberCalibrationType.Full;
        /// <summary>
        /// Only stores its dependencies; no device command is sent until one of the Start methods
        /// runs.
        /// </summary>
        public H2ChamberCalibration(IH2GrainGage grainGage, PluginConfiguration configuration)
        {
            _grainGage = grainGage;
            _configuration = configuration;
            _configuration = configuration;
            _isRecalibration = false;
            
        }

        /// <summary>
        /// Null for a fresh calibration. For a recalibration it holds the curve passed in, which
        /// supplies the curve name, the default insert count and the M2 grain model to the start
        /// state.
        /// </summary>
        public MoistureCurve BaseCalibration { get; private set; }

        /// <summary>
        /// Vision gages get the moisture-curve label; every other gage type gets the
        /// chamber-calibration label.
        /// </summary>
        public string Name
        {
            get
            {
                if (_grainGage.GrainGageType != GrainGageType.Vision) { return Resource.ChamberCalibration; }
                return Resource.MoistureCurve;
            }
        }

        public string DisplayName => Name;

        /// <summary>
        /// Every gage type except Vision gets a description; Vision gets null.
        /// </summary>
        public string Description
        {
            get
            {
                if (_grainGage.GrainGageType != GrainGageType.Vision) { return AltaResource.H2ChamberCalibration_Description_Moisture___TestWeight_Calibration; }
                return null;
            }
        }
        public IDictionary<string, object> Descriptors => null;
        public bool TareOnCompletion => false;
        /// <summary>
        /// The abort is sent only when the device calibration state is neither Idle nor
        /// Initializing. The insert-count restore and the plot reset run in every case, so
        /// cancelling before any cycle still writes back the count captured at start.
        /// </summary>
        public void CancelCalibration()
        {
            var grainGageCalibrationCommands = _grainGage.Commands.Calibration;
            if (grainGageCalibrationCommands.CalibrationState != CalibrationCommands.State.Idle
                && grainGageCalibrationCommands.CalibrationState != CalibrationCommands.State.Initializing)
            {
                _grainGage.Logger.Info($"Cancelling chamber calibration from state {grainGageCalibrationCommands.CalibrationState}");
                // cancels the calibration or cycle
                grainGageCalibrationCommands.AbortChamberCalibration();
            }
            // resets the chamber insert count
            _grainGage.Commands.SystemSettings.InsertCount.TrySetValue(_systemChamberInsertCountInitial, true);
            // resets the plots
            _grainGage.Commands.H2PlotData.Reset();
        }
        /// <summary>
        /// The curve read here is the provider's in-memory curve, which FinishChamberCalibration
        /// filled in. A fresh calibration writes it to disk with UpdateCurve before the editor
        /// opens. A recalibration skips the disk write here.
        /// </summary>
        public void CompleteCalibration()
        {
            _grainGage.Logger.InfoFormatted("Completed chamber calibration: {0}", _grainGage.MoistureCurveProvider.MoistureCurve.ToString());

            if (!_isRecalibration)
            {
                // store the new curve
                _grainGage.Logger.Debug("Updating curve on disk.");
                _grainGage.MoistureCurveConfigurable.UpdateCurve(_grainGage.MoistureCurveProvider.MoistureCurve);
            }

            // The edit lightbox opens for both kinds of run. The fourth argument is fixed at
            // false, and the fifth is true only for a fresh calibration.
            MoistureCurveEditViewModel.ShowLightbox(_grainGage.MoistureCurveConfigurable, _grainGage,
                _grainGage.MoistureCurveProvider.MoistureCurve, false,
                !_isRecalibration);
        }

        /// <summary>
        /// Resets every per-run field for a new Full calibration, so a previous recalibration's
        /// base curve and flag cannot leak into this run.
        /// </summary>
        public CalibrationState StartCalibration()
        {
            // Snapshot taken first; the start state later overwrites the device insert count, and
            // CancelCalibration needs the original.
            _systemChamberInsertCountInitial = _grainGage.Commands.SystemSettings.InsertCount.Value;
            BaseCalibration = null;
            CalibrationType = ChamberCalibrationType.Full;
            _isRecalibration = false;
            return StartCalibrationInternal();
        }

        /// <summary>
        /// Shared by both start paths. With no base curve (a fresh calibration), the grain model
        /// falls back to GrainModel.None; otherwise it comes from the base curve's M2GrainModel.
        /// </summary>
        private CalibrationState StartCalibrationInternal()
        {
            _grainGage.Logger.Info($"Beginning chamber calibration of type {this.CalibrationType}");
            return new ChamberCalibrationStartState(_grainGage, _configuration, CalibrationType, BaseCalibration, BaseCalibration?.M2GrainModel ?? GrainModel.None);
        }

        /// <summary>
        /// Recalibration is offered unconditionally; it always starts in Prompt mode.
        /// </summary>
        public bool CanRecalibrate => true;
        /// <summary>
        /// Prompt mode makes the start state show the type selector instead of the name and insert
        /// settings. The base curve's name is then used as the calibration name in Transition.
        /// </summary>
        public CalibrationState StartRecalibration(MoistureCurve baseCalibration)
        {
            _systemChamberInsertCountInitial = _grainGage.Commands.SystemSettings.InsertCount.Value;
            BaseCalibration = baseCalibration;
            CalibrationType = ChamberCalibrationType.Prompt;
            _isRecalibration = true;
            return StartCalibrationInternal();
        }

        /// <summary>
        /// Common base for the three states below. Each gets the service provider and a logger
        /// obtained under a fixed name, so all states log to the same category.
        /// </summary>
        public abstract class ChamberCalibrationState : H2CalibrationState
        {
            protected ChamberCalibrationState(IApplicationServiceProvider serviceProvider)
            {
                ServiceProvider = serviceProvider;
                Logger = serviceProvider.GetLogger("H2ChamberCalibration");
            }

            public IApplicationServiceProvider ServiceProvider { get; }
            public ILogger Logger { get; }
        }

        /// <summary>
        /// First state of a run. Its constructor prepares the settings, the type list and (on the
        /// UI thread) the views. Its Transition starts the device calibration and returns the
        /// sampling state.
        /// </summary>
        public class ChamberCalibrationStartState : ChamberCalibrationState
        {
            /// <summary>
            /// One entry in the Prompt-mode selector. The view binds to CalibrationTypes, and the
            /// user's choice lands in SelectedItem, whose CalibrationType replaces Prompt in
            /// Transition.
            /// </summary>
            public class ChamberCalibrationTypeDescriptor
            {
                public ChamberCalibrationTypeDescriptor(ChamberCalibrationType calibrationType, string name, string description)
                {
                    CalibrationType = calibrationType;
                    Description = description;
                    Name = name;
                }

                public ChamberCalibrationType CalibrationType { get; }
                public string Name { get; }
                public string Description { get; }
            }

            private readonly IH2GrainGage _grainGage;
            /// <summary>
            /// Backing field filled on first read of CalibrationNameProperty; the other three
            /// IDeviceSetting fields work the same way for their properties.
            /// </summary>
            private IDeviceSetting _calibrationWeightProperty;
            private IDeviceSetting _chamberInsertsCountProperty;
            private IDeviceSetting _grainModelProperty;
            private IDeviceSetting _moistureModelTypeProperty;
            /// <summary>
            /// Both _view and _viewModel are assigned inside the BeginInvokeOnUI callback, not in
            /// the constructor body. Transition reads _viewModel and hands both to the sample
            /// state, so that callback must have run before Transition.
            /// </summary>
            private IView _view;
            private ChamberCalibrationCycleViewModel _viewModel;
            private readonly PluginConfiguration _configuration;
            /// <summary>
            /// Starts as the constructor's type. In Prompt mode Transition replaces it with the
            /// selected descriptor's type before any later use.
            /// </summary>
            private ChamberCalibrationType _calibrationType = ChamberCalibrationType.Full;
            private readonly MoistureCurve _baseCalibration;
            /// <summary>
            /// Seeded from the base curve. Transition overwrites it from GrainModelProperty for
            /// every type except M2Adjust, which keeps the base curve's model.
            /// </summary>
            private GrainModel _m2GrainModel;

            /// <summary>
            /// Builds the settings the user must fill in before Transition. The visible set depends
            /// on gage type and on whether the type is Prompt.
            /// </summary>
            public ChamberCalibrationStartState(IH2GrainGage grainGage,
                PluginConfiguration configuration,
                ChamberCalibrationType calibrationType,
                MoistureCurve baseCalibration,
                GrainModel m2GrainModel)
                : base(configuration.ApplicationServiceProvider)
            {
                _configuration = configuration;
                _grainGage = grainGage;
                TransitionMessage = Resource.Taring;

                DataProperties.Add(_grainGage.Commands.SystemSettings.InsertCount);                
                _calibrationType = calibrationType;
                // UI objects must be created on the UI thread, so this block is queued and may run
                // after the constructor returns. The mode selector binds to this state, making
                // CalibrationTypes and SelectedItem visible to it. It becomes CustomView only in
                // Prompt mode; otherwise the cycle view is kept for the sample state.
                Application.Current.BeginInvokeOnUI(() =>
                {
                    
                    var viewFactory = ServiceProvider.GetService<IViewFactory>();
                    var viewModelLocator = ServiceProvider.GetService<IViewModelLocator>();
                    var chamberCalibrationView = viewFactory.GetView<ChamberCalibrationCycleView>();
                    var chamberCalibrationViewModel = viewModelLocator.GetFromKernel<ChamberCalibrationCycleViewModel>(MelbevoViewContext.Setup, true, null);
                    chamberCalibrationViewModel.CalibrationType = calibrationType;
                    var chamberCalibrationTypeView = viewFactory.GetView<ChamberCalibrationModeSelector>();
                    chamberCalibrationTypeView.DataContext = this;
                    chamberCalibrationView.DataContext = chamberCalibrationViewModel;

                    _viewModel = chamberCalibrationViewModel;
                    _view = chamberCalibrationView;
                    if (_calibrationType == ChamberCalibrationType.Prompt) {  CustomView = chamberCalibrationTypeView; }
                });

                // MoistureAdjust and MoistureCurve are offered for every gage type. TestWeight and
                // M2Adjust are added only for gage types other than H800 and Vision, giving two or
                // four entries.
                CalibrationTypes = new List<ChamberCalibrationTypeDescriptor>
                {
                    new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.MoistureAdjust,
                        AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Moisture_Adjust,
                        AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Using_minimum_of_1_sample__adjust_an_existing_moisture_curve_),
                    new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.MoistureCurve,
                        AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Moisture_Curve,
                        AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Generate_a_new_moisture_curve_)
                };
                
                if (_grainGage.GrainGageType != GrainGageType.H800 && _grainGage.GrainGageType != GrainGageType.Vision)
                {
                    CalibrationTypes.Add(new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.TestWeight,
                        AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Test_Weight,
                        AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Generate_or_update_test_weight_chamber_calibrations_));
                    CalibrationTypes.Add(new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.M2Adjust,
                        "H2 Moisture 2.0 Model Adjust",
                        "Adjust the calibrated model coefficient for a H2 Moisture 2.0 model curve."));
                }
                
                _calibrationType = calibrationType;
                _baseCalibration = baseCalibration;
                _m2GrainModel = m2GrainModel;
                // Defaults the insert count to the base curve's value on a recalibration and to 0
                // when there is no base curve.
                ChamberInsertsCountProperty.SetValue(baseCalibration?.ChamberInsertsCount ?? 0);
                
                // setup UI
                if (calibrationType != ChamberCalibrationType.Prompt)
                {
                    // Outside Prompt mode the user enters a name, an insert count (every type
                    // except Vision), and an M2 toggle (neither Vision nor H800).
                    SettingProperties.Add(CalibrationNameProperty);
                    if (grainGage.GrainGageType != GrainGageType.Vision) { SettingProperties.Add(ChamberInsertsCountProperty); }
                    Message = Resource.EnterCalibrationName;
                    // only H2 classic has single moisture model calibration
                    if (grainGage.GrainGageType != GrainGageType.Vision && grainGage.GrainGageType != GrainGageType.H800)
                    {
                        // Each validation result of the M2 toggle goes to InvalidateGrainModel,
                        // which shows or hides the grain-model setting. Transition unsubscribes on
                        // each of its return paths.
                        SettingProperties.Add(MoistureModelTypeProperty);
                        ((DefaultPropertyValueValidator)MoistureModelTypeProperty.Validator).OnValidateReceived +=
                            InvalidateGrainModel;
                    }
                }
                else
                {
                    Message = AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Please_select_a_calibration_type;
                }
                // The view toggle is disabled only while the user must pick a calibration type.
                CanToggleView = !(_calibrationType == ChamberCalibrationType.Prompt);
            }

            /// <summary>
            /// A true result shows the grain-model setting. A false result hides it and resets it
            /// to GrainModel.None, so Transition reads None for a non-M2 calibration instead of a
            /// model picked before the toggle was cleared.
            /// </summary>
            private void InvalidateGrainModel(object sender, bool value)
            {
                if (value)
                {
                    SettingProperties.Add(GrainModelProperty);
                }
                else
                {

                    SettingProperties.TryRemove(GrainModelProperty);
                    GrainModelProperty.SetValue(GrainModel.None);
                }
            }
            /// <summary>
            /// Each setting is created once on first access and reused afterwards. This ensures the
            /// same instance is added to SettingProperties, subscribed to and read in Transition.
            /// </summary>
            public IDeviceSetting CalibrationNameProperty => _calibrationWeightProperty ?? (_calibrationWeightProperty = CreateCalibrationNameProperty());
            public IDeviceSetting ChamberInsertsCountProperty => _chamberInsertsCountProperty ?? (_chamberInsertsCountProperty = CreateChamberInsertsProperty());
            public IDeviceSetting GrainModelProperty => _grainModelProperty ?? (_grainModelProperty = CreateGrainModelProperty());
            public IDeviceSetting MoistureModelTypeProperty => _moistureModelTypeProperty ?? (_moistureModelTypeProperty = CreateMoistureModelProperty());

            /// <summary>
            /// Names must be 1 to 18 characters long and must also pass ValidateCalibrationName.
            /// </summary>
            private IDeviceSetting CreateCalibrationNameProperty()
            {
                return new DeviceProperty("name", "Name", null,
                        new StringPropertyValueValidator(ValidateCalibrationName)
                        {
                            MinLength = 1,
                            MaxLength = 18
                        },
                        new DefaultValueFormatter(),
                        DevicePropertyUnits.None);
            }


            /// <summary>
            /// Accepts insert counts from 0 to 3 inclusive.
            /// </summary>
            private IDeviceSetting CreateChamberInsertsProperty()
            {
                return new DeviceProperty("chamberInserts",
                    "Chamber Inserts",
                    "Chamber Inserts",
                        null,
                        new NumericPropertyValueValidator(0, 3),
                        new DefaultValueFormatter(),
                        DevicePropertyUnits.None);
            }

            /// <summary>
            /// Restricts values to GrainModel members and offers them through a pick list.
            /// </summary>
            private IDeviceSetting CreateGrainModelProperty()
            {
                return new DeviceProperty("GrainModelProperty",
                    "Grain Model",
                        null,
                        new EnumValidator<GrainModel>(),
                        new GrainModelPickList());
            }

            /// <summary>
            /// Boolean setting whose validator raises OnValidateReceived, which drives the
            /// grain-model setting's visibility.
            /// </summary>
            private IDeviceSetting CreateMoistureModelProperty()
            {
                return new DeviceProperty("MoistureModelTypeProperty",
                    "Enable M2.0",
                    "Enable M2.0",
                        null,
                        new DefaultPropertyValueValidator(typeof(bool)),
                        new BooleanValueFormatter());
            }

            /// <summary>
            /// Rejects names containing characters not allowed in file names. It also rejects any
            /// name that matches, ignoring case, the file name without extension of an .xml or .m2m
            /// file in the Curves folder under the configuration root.
            /// </summary>
            private bool ValidateCalibrationName(string arg)
            {
                if (arg.ContainsInvalidFileNameCharacters())
                {
                    return false;
                }

                var testDir = Path.Combine(_configuration.ConfigurationRoot, "Curves");
                var curveFiles = Directory
                    .GetFiles(testDir, "*.xml")
                    .Concat(Directory.GetFiles(testDir, "*.m2m"))
                    .ToArray();

                foreach (var calibration in curveFiles)
                {
                    // Both sides are lowercased with invariant rules. For example, "Wheat" is
                    // rejected when Curves holds "wheat.m2m" or "WHEAT.xml".
                    if (arg.ToLowerInvariant() == Path.GetFileNameWithoutExtension(calibration)?.ToLowerInvariant())
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Outside Prompt mode the state can advance at any time. In Prompt mode a calibration
            /// type must first be selected.
            /// </summary>
            public override bool CanTransition => _calibrationType != ChamberCalibrationType.Prompt || SelectedItem != null;
            public ChamberCalibrationTypeDescriptor SelectedItem { get; set; }
            public List<ChamberCalibrationTypeDescriptor> CalibrationTypes { get; }

            /// <summary>
            /// The order of steps matters. The name, insert count and type are fixed first. The
            /// device calibration is begun and awaited, then tare values are fetched and the name
            /// stored. Only then is the sample state built.
            /// </summary>
            public override CalibrationStateTransition Transition()
            {
                // In emulator mode the suffix "_emu" is appended after validation has already run,
                // so the validator never checks the suffixed name.
                if (_grainGage.EnableEmulator)
                {
                    CalibrationNameProperty.SetValue($"{CalibrationNameProperty.Value}_emu");
                }

                // Sends the chosen insert count to the device. CancelCalibration later writes back
                // the value snapshotted at start.
                _grainGage.Commands.SystemSettings.InsertCount.TrySetValue((int)ChamberInsertsCountProperty.Value, true);


                // Prompt mode has no name setting, so it uses the base curve's name;
                // StartRecalibration supplies that curve.
                var calibrationName = _calibrationType != ChamberCalibrationType.Prompt ? (string)CalibrationNameProperty.Value : _baseCalibration.Name;
                _grainGage.Logger.Info($"Beginning chamber calibration: {calibrationName}");

                // Prompt is resolved here before anything else reads the type. The view model is
                // updated too, so the cycle view reflects the selected type.
                if (_calibrationType == ChamberCalibrationType.Prompt)
                {
                    _calibrationType = SelectedItem.CalibrationType;
                    _viewModel.CalibrationType = _calibrationType;
                }

                // H2 moisture 2.0 model 
                bool isM2 = _calibrationType == ChamberCalibrationType.M2Adjust || (bool)MoistureModelTypeProperty.Value;
                // The isM2 flag above is true for M2Adjust or when the M2 toggle is set. Every
                // type but M2Adjust takes the grain model from GrainModelProperty.
                if (_calibrationType != ChamberCalibrationType.M2Adjust)
                    _m2GrainModel = (GrainModel)GrainModelProperty.Value;

                // Clearing CustomView removes the Prompt-mode selector; the sample state installs
                // the cycle view through its View setter.
                CustomView = null;

                // The first argument is false only for M2Adjust. The M2 flag, grain model and
                // insert count are passed along as chosen above.
                var beginCommandResult = _grainGage.Commands.Calibration.BeginChamberCalibration(
                    !(_calibrationType == ChamberCalibrationType.M2Adjust), isM2, _m2GrainModel, (int)ChamberInsertsCountProperty.Value);

                // Waits up to 5000 ms and requires both a successful wait and a successful
                // command. When the command recorded no exception, a TimeoutException is reported
                // instead.
                if (CommandHandler.WaitOnResult(beginCommandResult, true, 5000) != CommandHandlerWaitResult.Successful || !beginCommandResult.CompletedSuccessfully)
                {
                    ((DefaultPropertyValueValidator)MoistureModelTypeProperty.Validator).OnValidateReceived -= InvalidateGrainModel;
                    return new CalibrationStateTransition(Resource.FailedToBeginChamberCalibration, beginCommandResult.Exception ?? new TimeoutException(Resource.CommandTimedOut));
                }

                // Wait returns null once the device reaches AwaitingEnter; otherwise it returns
                // the failure transition, which is passed straight up.
                var failedToStartSamplingTransition = Wait(_grainGage, CalibrationCommands.State.AwaitingEnter, Resource.TimeoutAwaitingSampleTransition);
                if (failedToStartSamplingTransition != null)
                {
                    ((DefaultPropertyValueValidator)MoistureModelTypeProperty.Validator).OnValidateReceived -= InvalidateGrainModel;
                    return failedToStartSamplingTransition;
                }

                // A failed tare retrieval is only logged and does not stop the calibration.
                try
                {
                    _grainGage.Commands.H2ControlCommands.RetrieveTareValuesAsync().Wait();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }


                // A failure here aborts the run. The transition carries the begin command's
                // exception when present, or a timeout exception.
                if (!_grainGage.Commands.MoistureCurve.StoreCurveName(calibrationName))
                {
                    ((DefaultPropertyValueValidator)MoistureModelTypeProperty.Validator).OnValidateReceived -= InvalidateGrainModel;
                    return new CalibrationStateTransition(Resource.FailedToStoreCalibrationName, beginCommandResult.Exception ?? new TimeoutException(Resource.CommandTimedOut));
                }

                Logger.Debug("Entering chamber calibration sampling state");
                // The sample state receives the resolved type, the base curve and the insert
                // count. It reuses the view and view model built on the UI thread; setting View
                // makes the cycle view its CustomView.
                var newCalibrationState = new CalibrationSampleState(calibrationName, (int)ChamberInsertsCountProperty.Value, _grainGage, ServiceProvider, _calibrationType, _baseCalibration)
                {
                    View = _view,
                    ViewModel = _viewModel,
                };
                // The view model is initialized after the sample state exists, because it is given
                // that state.
                _viewModel.Initialize(newCalibrationState, _grainGage, _calibrationType);
                ((DefaultPropertyValueValidator)MoistureModelTypeProperty.Validator).OnValidateReceived -= InvalidateGrainModel;

                return new CalibrationStateTransition(newCalibrationState);
            }
        }

        /// <summary>
        /// Terminal state. All work happens in the constructor: it snapshots the previous values,
        /// queries the current ones, retrieves the curve, writes the CSV log, builds the summary
        /// message and copies the results onto the provider's curve. It never transitions.
        /// </summary>
        public class FinishChamberCalibration : ChamberCalibrationState
        {
            private readonly IList<CycleInfo> _samples;

            public FinishChamberCalibration(string calibrationName,
                int chamberInsertsCount,
                IH2GrainGage gg,
                IApplicationServiceProvider serviceProvider,
                IList<CycleInfo> samples)
                : base(serviceProvider)
            {
                _samples = samples;
                Logger.Debug( "Finishing chamber calibration");
                var effectiveVolumeProperty = gg.Commands.TestWeightSensor.CompensatedChamberVolume;
                var fullChamberWeightProperty = gg.Commands.WeightSensor.FullChamberWeight;
                var fullBucketWeightProperty = gg.Commands.WeightSensor.FullBucketWeight;
                // Previous values are read from the cached properties before any query refreshes
                // them, so the summary can show old against new.
                double previousEffectiveCupVolume = effectiveVolumeProperty.Value;
                var previousFullChamberWeight = fullChamberWeightProperty.Value;
                var previousFullBucketWeight = fullBucketWeightProperty.Value;
				// Read before RetrieveMoistureCurve, so it holds the offset as it stood before the
				// curve was fetched.
				var previousM2Offset = gg.Commands.MoistureCurve.M2Offset;

                double currentCupWeight;
                // Each read below waits up to 5000 ms. On failure it sends an error toast and
                // falls back to NaN, which then appears in the summary and is stored on the curve.
                var refreshValueResult = effectiveVolumeProperty.QueryPropertyValue();
                var waitResult = CommandHandler.WaitOnResult(refreshValueResult, false, 5000);
                if (waitResult != CommandHandlerWaitResult.Successful)
                {
                    ToastNotification.SendError(
                            string.Format(AltaResource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_test_weight_cup_volume___0_, refreshValueResult.Exception?.Message),
                            AltaResource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
                    currentCupWeight = Double.NaN;
                }
                else
                {
                    // The variable named currentCupWeight holds the refreshed effective volume
                    // value.
                    currentCupWeight = effectiveVolumeProperty.Value;
                }

                double currentFullChamberWeight;
                refreshValueResult = fullChamberWeightProperty.QueryPropertyValue();
                waitResult = CommandHandler.WaitOnResult(refreshValueResult, false, 5000);
                // The minimum weight threshold is queried only after the full chamber weight
                // succeeded. Its wait result decides the same check, so a failure of either query
                // gives NaN for the full chamber weight. The threshold value itself is not used
                // here.
                if (waitResult == CommandHandlerWaitResult.Successful)
                {
                    refreshValueResult =
                        gg.Commands.WeightSensor.MinimumWeightThreshold.QueryPropertyValue();
                    waitResult = CommandHandler.WaitOnResult(refreshValueResult, false, 5000);
                }

                if (waitResult != CommandHandlerWaitResult.Successful)
                {
                    ToastNotification.SendError(
                            string.Format(AltaResource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_chamber_weight___0_, refreshValueResult.Exception?.Message),
                            AltaResource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
                    currentFullChamberWeight = Double.NaN;
                }
                else
                {
                    currentFullChamberWeight = fullChamberWeightProperty.Value;
                }

                double currentFullBucketWeight;
                refreshValueResult = fullBucketWeightProperty.QueryPropertyValue();
                waitResult = CommandHandler.WaitOnResult(refreshValueResult, false, 5000);
                if (waitResult != CommandHandlerWaitResult.Successful)
                {
                    ToastNotification.SendError(
                            string.Format(AltaResource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_bucket_weight___0_, refreshValueResult.Exception?.Message),
                            AltaResource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
                    currentFullBucketWeight = Double.NaN;
                }
                else
                {
                    currentFullBucketWeight = fullBucketWeightProperty.Value;
                }

                Logger.Debug("Retrieving calibrated moisture curve");
                // A failed curve retrieval only sends a toast. The code continues with whatever
                // offset and curve data are already held.
                var result = gg.Commands.MoistureCurve.RetrieveMoistureCurve();
                waitResult = CommandHandler.WaitOnResult(result, false, 5000);
                if (waitResult != CommandHandlerWaitResult.Successful)
                {
                    ToastNotification.SendError(
                        string.Format(AltaResource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_moisture_curve___0_, result.Exception?.Message),
                        AltaResource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
                }

                // Read after the retrieval, so it is the offset produced by this calibration; it
                // goes to the log, the summary and the curve.
                float newOffsetValue = gg.Commands.MoistureCurve.M2Offset;

                // CSV output is written only when a calibration logger is configured. The header
                // is registered and written on each finish before the rows.
                if (gg.CalibrationLogger != null)
                {
                    string[] csvHeaders =
                    { "CurveName", "GrainType", "Timestamp", "Sample", "RefMoisture (%)", "RefTestWeight (kg/hL)",
                    "OscF (MHz)", "OscV (mV)", "ProbeTemp (C)", "ChamberWeight (kg)", "TestWeight (kg/hL)", "M2Moisture (%)",
                     "MoistVolts (V)", "ChamberVolume (cm^3)", "Offset (%)"};

                    foreach (var header in csvHeaders)
                    {
                        gg.CalibrationLogger.AddDiagnosticNameToHeader(header);
                    }
                    gg.CalibrationLogger.WriteHeader();
                    
                    foreach (var sample in _samples)
                    {
                        // The displayed weight string is parsed, converted back to ChamberWeight's
                        // device units, then divided by 1000. For example, a device-unit value of
                        // 1250 becomes 1.25 in the kg column.
                        double weight = DevicePropertyFormatter.ConvertBackToDeviceUnits(double.Parse(sample.Weight), gg.Commands.H2PlotData.ChamberWeight.DevicePropertyUnits) / 1000d;

                        // Uses the volume property's current value rather than the NaN fallback.
                        // With weight 1.25 and volume 1600, the result is 1250 / 1600 × 100 =
                        // 78.125, logged as "78.13".
                        double testWeight = (weight * 1000d) / effectiveVolumeProperty.Value * 100.0; // kg/hL

                        // Keys match the header names. ChamberVolume and Offset are left out of
                        // the per-sample rows and logged once in the summary row below.
                        Dictionary<string, string> logElements = new Dictionary<string, string>()
                        {
                            { "CurveName", gg.Commands.MoistureCurve.CurveName },
                            { "GrainType", gg.Commands.MoistureCurve.M2GrainModel.ToString() },
                            { "Timestamp", sample.Timestamp },
                            { "Sample", sample.DisplayCycleNumber },
                            { "RefMoisture (%)", sample.Moisture2 },
                            { "RefTestWeight (kg/hL)", String.Format("{0:F}",sample.TestWeight2) },
                            { "OscF (MHz)",  sample.OscF },
                            { "OscV (mV)" ,  sample.OscV },
                            { "ProbeTemp (C)",  sample.ProbeTemperature },
                            { "ChamberWeight (kg)", String.Format("{0:F}", weight) },
                            { "M2Moisture (%)",  sample.M2Moisture },
							{ "MoistVolts (V)",  sample.DisplayPlot },
                            { "TestWeight (kg/hL)", String.Format("{0:F}", testWeight) }
                        };

                        gg.CalibrationLogger.LogData(logElements);
                    }
                    
                    // Log curve info (chamber volume, chamber offset)
                    var logCalibratedElements = new Dictionary<string, string>()
                        {
                            { "CurveName", gg.Commands.MoistureCurve.CurveName },
                            { "GrainType", gg.Commands.MoistureCurve.M2GrainModel.ToString() },
                            { "ChamberVolume (cm^3)", effectiveVolumeProperty.Value.ToString( CultureInfo.InvariantCulture ) },
							{ "Offset (%)", newOffsetValue.ToString( "F" )}
                        };


                    // One extra row holds the curve-wide values: the chamber volume in invariant
                    // format and the new offset with two decimals.
                    gg.CalibrationLogger.LogData(logCalibratedElements);
                }
                var propertyModel = effectiveVolumeProperty;
                // This is the same curve object that CompleteCalibration later saves and opens in
                // the editor.
                var moistureCurve = ((IHMGrainGage)gg).MoistureCurveProvider.MoistureCurve;
                // Each summary value is converted to display units and followed by the short unit
                // label; NaN values are passed through the same formatting.
                var previousVolumeResult = propertyModel.GetConvertedValueAsStringInDisplayUnits(previousEffectiveCupVolume) + " " + propertyModel.DevicePropertyUnits.ConvertToDisplayUnitsShort();
                var newVolumeResult = propertyModel.GetConvertedValueAsStringInDisplayUnits(currentCupWeight) + " " + propertyModel.DevicePropertyUnits.ConvertToDisplayUnitsShort();

                var previousFullChamberWeightResult = fullChamberWeightProperty.GetConvertedValueAsStringInDisplayUnits(previousFullChamberWeight) + " " + fullChamberWeightProperty.DevicePropertyUnits.ConvertToDisplayUnitsShort();
                var newFullChamberWeightResult = fullChamberWeightProperty.GetConvertedValueAsStringInDisplayUnits(currentFullChamberWeight) + " " + fullChamberWeightProperty.DevicePropertyUnits.ConvertToDisplayUnitsShort();

                var previousBucketChamberWeightResult = fullBucketWeightProperty.GetConvertedValueAsStringInDisplayUnits(previousFullBucketWeight) + " " + fullBucketWeightProperty.DevicePropertyUnits.ConvertToDisplayUnitsShort();
                var newBucketChamberWeightResult = fullBucketWeightProperty.GetConvertedValueAsStringInDisplayUnits(currentFullBucketWeight) + " " + fullBucketWeightProperty.DevicePropertyUnits.ConvertToDisplayUnitsShort();

                var insertCountProperty = chamberInsertsCount.ToString();

                // Vision summaries show only the name, point count and insert count. Other gages
                // also show old and new full chamber weight, volume and bucket weight.
                if (gg.GrainGageType == GrainGageType.Vision)
                {
                    Message = string.Format(Resource.MoistureCalibrationCompleted,
                        calibrationName,
                         moistureCurve.MoisturePoints.Count,
                         insertCountProperty);
                }
                else
                {
                    Message = string.Format(Resource.ChamberCalibrationCompleted,
                       calibrationName,
                        previousFullChamberWeightResult,
                        newFullChamberWeightResult,
                        previousVolumeResult,
                       newVolumeResult,
                        moistureCurve.MoisturePoints.Count,
                        previousBucketChamberWeightResult,
                        newBucketChamberWeightResult,
                        insertCountProperty);
                    // The M2 coefficient line is appended only when the device reports a grain
                    // model other than None. It shows old and new values to two decimals.
                    if (gg.Commands.MoistureCurve.M2GrainModel != GrainModel.None)
                        Message += string.Format("\r\nH2 M2.0 Adjustment Coefficient: old: {0:0.00} new: {1:0.00}", previousM2Offset, newOffsetValue);
                }

                // Copies the measured and retrieved values onto the provider's curve, including
                // NaN for any query that failed above.
                moistureCurve.ChamberInsertsCount = chamberInsertsCount;
                moistureCurve.FullChamberWeight = currentFullChamberWeight;
                moistureCurve.FullBucketWeight = currentFullBucketWeight;
                moistureCurve.EffectiveCupVolume = currentCupWeight;
                moistureCurve.CalibrationTemperature = gg.Commands.MoistureCurve.CalibrationTemp;
                moistureCurve.M2GrainModel = gg.Commands.MoistureCurve.M2GrainModel;
                moistureCurve.M2Offset = newOffsetValue;
                Logger.InfoFormatted("Completed Chamber calibration");
                Logger.InfoFormatted(Message);
            }

            /// <summary>
            /// Final state; it offers no further transition.
            /// </summary>
            public override bool CanTransition => false;

            public override CalibrationStateTransition Transition()
            {
                return null;
            }
        }

        /// <summary>
        /// Stays current while the user runs cycles. RunSample processes one cycle and recomputes
        /// CanTransition. Transition either stays in this state, switches a Full run to
        /// MoistureCurve in place, or finishes the device calibration and moves to
        /// FinishChamberCalibration.
        /// </summary>
        public class CalibrationSampleState : ChamberCalibrationState
        {
            private readonly IH2GrainGage _grainGage;
            private readonly string _calibrationName;
            private readonly int _chamberInsertsCount;
            /// <summary>
            /// Reset at the start of each RunSample and incremented by OnSubCycleStateChanged each
            /// time a sub-cycle ends.
            /// </summary>
            private int _subCycleCount;
            private ChamberCalibrationType _calibrationType = ChamberCalibrationType.Full;
            private readonly MoistureCurve _baseCalibration;
            /// <summary>
            /// Cached result of InvalidateCanTransition, recomputed after every RunSample,
            /// including failed ones.
            /// </summary>
            private bool _canTransition;

            public CalibrationSampleState(string calibrationName,
                int chamberInsertsCount,
                IH2GrainGage grainGage,
                IApplicationServiceProvider serviceProvider,
                ChamberCalibrationType calibrationType,
                MoistureCurve baseCalibration)
                : base(serviceProvider)
            {
                _calibrationName = calibrationName;
                _chamberInsertsCount = chamberInsertsCount;
                _grainGage = grainGage;
                _calibrationType = calibrationType;
                _baseCalibration = baseCalibration;
                // Prompt is never resolved here and falls into the default branch, which throws;
                // the start state replaces Prompt before creating this state.
                switch (calibrationType)
                {
                    case ChamberCalibrationType.MoistureCurve:
                    case ChamberCalibrationType.MoistureAdjust:
                    case ChamberCalibrationType.M2Adjust:
                        Message = Resource.EnterKnownMoisture;
                        break;
                    case ChamberCalibrationType.TestWeight:
                        Message = AltaResource.CalibrationSampleState_CalibrationSampleState_Enter_the_known_test_weight_for_the_sample_;
                        break;
                    case ChamberCalibrationType.Full:
                        Message = grainGage.GrainGageType == GrainGageType.Vision
                            ? "Enter the known Moisture for the sample."
                            : Resource.EnterKnownMoistureTestWeight;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(calibrationType), calibrationType, null);
                }
                TransitionMessage = Resource.Processing;
                Samples = new List<CycleInfo>();
            }
            
            public IList<CycleInfo> Samples { get; }

            public override bool CanTransition => _canTransition;

            /// <summary>
            /// sampleCount counts distinct cycles that have a test weight, grouping by the part of
            /// DisplayCycleNumber before '.'. Sub-cycles 1.1 and 1.2 with a test weight plus 2.1
            /// without one give 1. moistureSamples holds distinct reference moistures, so 14.5,
            /// 14.5, 18 gives 2.
            /// </summary>
            private void InvalidateCanTransition()
            {
                var sampleCount = Samples.Where(n => n.TestWeight2 != null).GroupBy(n => n.DisplayCycleNumber.Split('.').FirstOrDefault()).Count();

                var moistureSamples = new List<double>();
                if (Samples.Count > 0)
                {
                    foreach (var sample in Samples)
                    {
                        if (sample.Moisture2 != null)
                        {
                            // Moisture2 is written with invariant culture in
                            // OnSubCycleStateChanged, so it is parsed back the same way.
                            double val = Convert.ToDouble(sample.Moisture2, CultureInfo.InvariantCulture);
                            if (!moistureSamples.Contains(val))
                            {
                                moistureSamples.Add(val);
                            }
                        }
                    }
                }

                var canTransitionBefore = _canTransition;
                // MoistureCurve needs two distinct moistures, and MoistureAdjust and M2Adjust need
                // one. TestWeight needs one test-weight cycle. Full on a bushel tub needs two
                // moistures; on other gages it needs one test-weight cycle within at least two
                // cycles run.
                switch (_calibrationType)
                {
                    case ChamberCalibrationType.MoistureCurve:
                        _canTransition = moistureSamples.Count >= 2;
                        break;
                    case ChamberCalibrationType.MoistureAdjust:
                        _canTransition = moistureSamples.Count >= 1;
                        break;
                    case ChamberCalibrationType.TestWeight:
                        _canTransition = sampleCount >= 1;
                        break;
                    case ChamberCalibrationType.M2Adjust:
                        _canTransition = moistureSamples.Count >= 1;
                        break;
                    case ChamberCalibrationType.Full:
                        if (((IGrainMeasurer)_grainGage).TestWeightType == TestWeightType.BushelTub)
                        {
                            _canTransition = moistureSamples.Count >= 2; // min of 2 moisture samples required
                        }
                        else
                        {
                            _canTransition = sampleCount >= 1 && CycleCount >= 2; // can only run 1 test weight sample, minimum of 2 total
                        }
                        break;
                    case ChamberCalibrationType.Prompt:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // PropertyChanged is raised only when the value actually flips, so bound buttons
                // refresh without redundant notifications.
                if (_canTransition != canTransitionBefore) { OnPropertyChanged(nameof(CanTransition)); }
            }
            /// <summary>
            /// Stored as the base state's CustomView; reading it returns null when CustomView is
            /// not an IView.
            /// </summary>
            public IView View { get => CustomView as IView; set => CustomView = value; }
            public ChamberCalibrationCycleViewModel ViewModel { get; set; }
            /// <summary>
            /// The UI sets these before RunSample; RunSample clears both after a successful cycle,
            /// so each cycle needs fresh input.
            /// </summary>
            public double? KnownMoisture { get; set; }
            public double? KnownTestWeight { get; set; }
            /// <summary>
            /// Incremented at the start of every RunSample call, including calls rejected for bad
            /// input or a device failure.
            /// </summary>
            public int CycleCount { get; private set; }

            /// <summary>
            /// Recounts the samples, applies the type's rule, and may show a moisture-range
            /// warning. It then either changes type in place, loads a reference curve when data are
            /// insufficient, or finishes the device calibration.
            /// </summary>
            public override CalibrationStateTransition Transition()
            {
                // try to have 1 moisture and atleast 1 test weight
                bool canTransition;
                Logger.InfoFormatted("Chamber calibration transition after {0} samples", Samples.Count);
                var sampleCount = Samples.Where(n => n.TestWeight2 != null).GroupBy(n => n.DisplayCycleNumber.Split('.').FirstOrDefault()).Count();

                var moistureSamples = new List<double>();
                if (Samples.Count > 0)
                {
                    foreach (var sample in Samples)
                    {
                        if (sample.Moisture2 != null)
                        {
                            double val = Convert.ToDouble(sample.Moisture2, CultureInfo.InvariantCulture);
                            if (!moistureSamples.Contains(val))
                            {
                                moistureSamples.Add(val);
                            }
                        }

                        Logger.InfoFormatted(
                        "Calibration Sample {0} Weight {1} Moisture {2} TestWeight {3} Volt {4} OscF {5} OscV {6} ProbeTemp {7}",
                        sample.DisplayCycleNumber,
                        sample.Weight,
                        sample.Moisture2,
                        sample.TestWeight2,
                        sample.DisplayPlot,
                        sample.OscF,
                        sample.OscV,
                        sample.ProbeTemperature);
                    }
                }
                else
                {
                    // With no samples the user is warned, but the type rule below is still
                    // applied.
                    ToastNotification.SendWarning(Resource.AtLeast1SampleRequiredMessage, Resource.SampleRequired);
                }
                
                // These rules are not identical to InvalidateCanTransition's. Here MoistureCurve
                // checks CycleCount >= 2, and Full on non-bushel gages accepts one test-weight
                // cycle or two distinct moistures.
                switch (_calibrationType)
                {
                    case ChamberCalibrationType.MoistureCurve:
                        canTransition = CycleCount >= 2;
                        break;
                    case ChamberCalibrationType.MoistureAdjust:
                        canTransition = moistureSamples.Count >= 1;
                        break;
                    case ChamberCalibrationType.TestWeight:
                        canTransition = sampleCount >= 1;
                        break;
                    case ChamberCalibrationType.M2Adjust:
                        canTransition = moistureSamples.Count >= 1;
                        break;
                    case ChamberCalibrationType.Full:
                        if (((IGrainMeasurer)_grainGage).TestWeightType == TestWeightType.BushelTub)
                        {
                            canTransition = moistureSamples.Count >= 2; // min of 2 moisture samples required
                        }
                        else
                        {
                            canTransition = sampleCount >= 1 || moistureSamples.Count >= 2; // min of 2 moisture samples required;
                        }
                        break;
                    case ChamberCalibrationType.Prompt:
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // With two or more distinct moistures spanning less than 3 points, a blocking
                // dialog waits for the user. For example, 14 and 16 give a range of 2. Ignore
                // keeps the decision; Return sets canTransition to false.
                if (moistureSamples.Count > 1)
                {
                    var moistureRange = moistureSamples.Max() - moistureSamples.Min();
                    if (moistureRange < 3)
                    {
                        Logger.WarnFormatted($"Moisture range was only {moistureRange} and expected to be at least 3 percent." );
                        BlockingUserNotification.SendWarning(Resource.MoistureRangeWarning, Resource.InsufficientMoistureRange,
                            new UserNotificationAction(new RelayCommand(() => {}), AltaResource.CalibrationSampleState_Transition_Ignore),
                            new UserNotificationAction(new RelayCommand(() => {canTransition = false;}), AltaResource.CalibrationSampleState_Transition_Return)
                            ).Wait();
                    }
                }

                if (canTransition)
                {
                    // A Full run with exactly one moisture value and at least one test-weight
                    // cycle is switched in place to MoistureCurve. The entries are cleared and
                    // this same state is returned, so the user can add more moisture samples to
                    // the existing list.
                    if (_calibrationType == ChamberCalibrationType.Full && moistureSamples.Count == 1 && sampleCount >= 1)
                    {
                        var calibrationType = ChamberCalibrationType.MoistureCurve;

                        KnownMoisture = null;
                        KnownTestWeight = null;

                        Message = Resource.EnterKnownMoisture;
                        _calibrationType = calibrationType;

                        ViewModel.Initialize(this, _grainGage, calibrationType);
                        ViewModel.KnownMoisture = null;
                        ViewModel.KnownTestWeight = null;
                        ViewModel.CalibrationType = calibrationType;
                        return new CalibrationStateTransition(this);
                    }

                    // Fewer than two distinct moistures, or no test-weight cycle on a non-bushel
                    // gage, means the device needs a reference curve before finishing.
                    if (moistureSamples.Count < 2 || (sampleCount == 0 && ((IGrainMeasurer)_grainGage).TestWeightType != TestWeightType.BushelTub))
                    {
                        string selectMessage;
                        // The prompt text depends on the data: zero moistures, exactly one, or two
                        // or more moistures but no test-weight cycle.
                        if (moistureSamples.Count == 0)
                        {
                            selectMessage = AltaResource.CalibrationSampleState_Transition_No_moisture_samples_were_provided__To_complete_the_calibration__an_existing_moisture_curve_will_be_used_;
                        }
                        else if (moistureSamples.Count == 1)
                        {
                            selectMessage = AltaResource.CalibrationSampleState_Transition_Only_1_moisture_sample_was_provided__To_complete_calibration__select_a_moisture_curve_to_adjust_;
                        }
                        else
                        {
                            selectMessage = AltaResource.CalibrationSampleState_Transition_No_test_weight_samples_were_provided__To_complete_calibration__select_an_existing_calibration_to_use_for_test_weight_data_;
                        }
                        
                        // A recalibration reuses its base curve without asking. Otherwise the user
                        // picks one, and cancelling that picker returns null.
                        var calibrationSelection = _baseCalibration ?? CalibrationSelectorMessage.SelectCalibration(_grainGage.MoistureCurveConfigurable, selectMessage);
                        if (calibrationSelection == null)
                        {
                            return null;
                        }
                        var loadCommand = _grainGage.Commands.MoistureCurve.LoadMoistureCurve(calibrationSelection);
                        // The curve load waits up to 20000 ms. A failure aborts the calibration
                        // with the load command's exception.
                        loadCommand.Wait(true, 20000);
                        if (!loadCommand.CompletedSuccessfully)
                        {
                            Logger.Error("Failed to store calibration curve.  Chamber calibration will be aborted");
                            return new CalibrationStateTransition(AltaResource.CalibrationSampleState_Transition_Failed_to_store_reference_calibration_curve_to_the_GrainGage__Calibration_will_be_aborted_, loadCommand.Exception);
                        }
                    }

                    var finishResult = _grainGage.Commands.Calibration.FinishChamberCalibration();

                    if (CommandHandler.WaitOnResult(finishResult, true, 5000) != CommandHandlerWaitResult.Successful || !finishResult.CompletedSuccessfully)
                    {
                        Logger.Error("Finish chamber calibration command failed");
                        return new CalibrationStateTransition(Resource.FailedToFinishCommand, finishResult.Exception ?? new TimeoutException(Resource.CommandTimedOut));
                    }

                    // The run is complete only when the device returns to Idle; a timeout yields
                    // the failure transition from Wait.
                    var calibrationCompleteTransition = Wait(_grainGage, CalibrationCommands.State.Idle, "Timeout awaiting calibration completion.");
                    if (calibrationCompleteTransition != null)
                    {
                        return calibrationCompleteTransition;
                    }

                    // Passes the same Samples list instance, which the finish state uses for CSV
                    // rows.
                    return new CalibrationStateTransition(new FinishChamberCalibration(_calibrationName, _chamberInsertsCount, _grainGage, ServiceProvider, Samples));
                }

                // The conditions are not met, or the user chose Return in the range warning, so
                // the run stays in this state.
                return new CalibrationStateTransition(this);
            }

            /// <summary>
            /// Supplies the failure text when RunSample has neither value entered. Vision gages
            /// always get the moisture prompt; Full asks for moisture or test weight.
            /// </summary>
            private string GetButtonMessage()
            {
                if (_grainGage != null && _grainGage.GrainGageType == GrainGageType.Vision)
                {
                    return Resource.EnterMoistureToCycle;
                }
                switch (_calibrationType)
                {
                    case ChamberCalibrationType.MoistureCurve:
                    case ChamberCalibrationType.MoistureAdjust:
                    case ChamberCalibrationType.M2Adjust:
                        return Resource.EnterMoistureToCycle;
                    case ChamberCalibrationType.TestWeight:
                        return AltaResource.CalibrationSampleState_GetButtonMessage_Enter_test_weight_to_cycle;
                    case ChamberCalibrationType.Full:
                        return Resource.InvalidMoistureTestWeight;
                    case ChamberCalibrationType.Prompt:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Returns true with a null transition when the cycle completed and data arrived.
            /// Otherwise it returns false with a failure transition. In both cases CanTransition is
            /// recomputed and the event handler removed.
            /// </summary>
            public bool RunSample(out CalibrationStateTransition transition)
            {
                // Counted before validation, so a rejected entry still advances the cycle number
                // used in DisplayCycleNumber.
                CycleCount++;
                _subCycleCount = 0;
                Logger.Debug( $"Starting chamber calibration cycle number {CycleCount}");
                // watch the started event
                _grainGage.Commands.H2StateInfo.IsSubCycleStartedChanged += OnSubCycleStateChanged;
                // The handler is attached before the try, so the unsubscribe in finally pairs with
                // it on every return path.
                try
                {
                    if (KnownMoisture == null && KnownTestWeight == null)
                    {
                        var message = GetButtonMessage();
                        transition = new CalibrationStateTransition(
                            message,
                            new DeviceCommandException(Resource.CalibrationFailed));
                        return false;
                    }

                    // Known moisture and test weight must each lie between 1 and 100 inclusive
                    // when present; either may be absent, but not both.
                    if ((KnownMoisture.HasValue && (KnownMoisture.Value < 1 ||  KnownMoisture.Value > 100))) {
                        transition = new CalibrationStateTransition(Resource.InvalidMoisture, new DeviceCommandException(Resource.CalibrationFailed));
                        return false;
                    }

                    if ((KnownTestWeight.HasValue && (KnownTestWeight.Value < 1 || KnownTestWeight.Value > 100)))
                    {
                        transition = new CalibrationStateTransition(Resource.InvalidTestWeight, new DeviceCommandException(Resource.CalibrationFailed));
                        return false;
                    }

                    // Values are scaled to fixed-point shorts: moisture × 100 and test weight ×
                    // 10. For example, 14.25 becomes 1425 and 75.3 becomes 753. The 100 upper
                    // bound keeps 10000 within Int16 range.
                    short? previousMoisture = KnownMoisture.Map(m => Convert.ToInt16(m * 100));
                    short? previousTestWeight = KnownTestWeight.Map(t => Convert.ToInt16(t * 10));
                    Logger.InfoFormatted("running calibration sample with moisture: {0} and testweight {1}", previousMoisture, previousTestWeight);
                    var forceResult = _grainGage.Commands.Calibration.ProcessSample(previousMoisture,
                        previousTestWeight
                        );
                    if (CommandHandler.WaitOnResult(forceResult, true, 5000) != CommandHandlerWaitResult.Successful || !forceResult.CompletedSuccessfully)
                    {
                        transition = new CalibrationStateTransition(Resource.ChamberCalibrationCycleFailed, forceResult.Exception ?? new TimeoutException(Resource.CommandTimedOut));
                        return false;
                    }

                    // The device must first reach Weighing, which shows the sample was accepted,
                    // before the longer wait for the cycle to end.
                    var sampleTransitionWaitResult = Wait(_grainGage, CalibrationCommands.State.Weighing, Resource.CalibrationCommandTimeout);
                    if (sampleTransitionWaitResult != null)
                    {
                        transition = sampleTransitionWaitResult;
                        return false;
                    }

                    // The wait scales with the sub-sample count: 10000 ms per sub-sample plus
                    // 20000 ms. With 3 sub-samples it allows 50000 ms.
                    var timeout = _grainGage.MaxSubSampleCount * 10000 + 20000;
                    var cycleWaitResult = Wait(_grainGage, CalibrationCommands.State.AwaitingEnter, Resource.TimeoutAwaitingSampleTransition, timeout);
                    if (cycleWaitResult != null)
                    {
                        transition = cycleWaitResult;
                        return false;
                    }

                    // The sub-cycle event can lag the device state change. The loop polls every 20
                    // ms and gives up after about 800 ms if no sub-cycle has been recorded.
                    if (_subCycleCount == 0 || Samples.Count == 0)
                    {
                        Logger.Warn( "Have not yet received the sub-cycle completion event to gather data");
                        var stopwatch = Stopwatch.StartNew();
                        while (_subCycleCount == 0)
                        {
                            if (stopwatch.ElapsedMilliseconds > 800)
                            {
                                transition = new CalibrationStateTransition(AltaResource.CalibrationSampleState_RunSample_Timeout_waiting_for_cycle_data, new InvalidOperationException());
                                return false;
                            }
                            Thread.Sleep(20);
                        }
                    }
                    KnownMoisture = null;
                    KnownTestWeight = null;

                    transition = null;
                    return true;
                }
                finally
                {
                    // ensures the state is correct even if a sample wasn't processed correctly.
                    InvalidateCanTransition();

                    // Unsubscribing runs after CanTransition is recomputed and on every exit, so
                    // late events cannot add samples outside a RunSample call.
                    _grainGage.Commands.H2StateInfo.IsSubCycleStartedChanged -= OnSubCycleStateChanged;
                    Logger.Debug( $"Completed chamber calibration sample after {_subCycleCount} sub-cycles");
                }
            }

            /// <summary>
            /// A false value means a sub-cycle ended: its readings are captured as a CycleInfo and
            /// added to Samples. A true value means one started and is only logged.
            /// </summary>
            private void OnSubCycleStateChanged(object sender, DevicePropertyChangedEventArgs<bool> e)
            {
                if (!e.NewValue)
                {
                    _subCycleCount++;
                    Logger.InfoFormatted("Gathering sub-cycle {0} calibration data for cycle {1}", _subCycleCount, CycleCount);
                    var plotResult = _grainGage.Commands.H2PlotData.MoistureVoltage.GetConvertedValueAsStringInDisplayUnits();
                    var weightResult = _grainGage.Commands.H2PlotData.ChamberWeight.GetConvertedValueAsStringInDisplayUnits();
                    var moistureResult = ((IGrainMeasurer)_grainGage).MoistureDataSource.GetConvertedValueAsStringInDisplayUnits();
                    var oscF = _grainGage.Commands.H2PlotData.OSCFrequency.Value.ToString(CultureInfo.InvariantCulture);
                    var oscV = _grainGage.Commands.H2PlotData.OSCVoltage.Value.ToString(CultureInfo.InvariantCulture);
                    var ProbeTemp = _grainGage.Commands.H2PlotData.ProbeTemperature.Value.ToString(CultureInfo.InvariantCulture);
                    // DisplayCycleNumber is "cycle.sub", for example "3.2". The grouping in
                    // InvalidateCanTransition and Transition splits on that '.' to count whole
                    // cycles.
                    var cycle = new CycleInfo(plotResult, $"{CycleCount}.{_subCycleCount}", weightResult,
                        string.Empty,
                        string.Empty,
                        false,
                        true,
                        false,
                        CycleCount, CycleInfo.CycleType.SubSample, 255, 1, ((IPlotCollector)_grainGage).TotalObservers)
                    {
                        M2Moisture = moistureResult,
                        OscF= oscF,
                        OscV = oscV,
                        ProbeTemperature = ProbeTemp
                    };
                    // Stored in the current culture's general date/time format and written to the
                    // CSV Timestamp column.
                    cycle.Timestamp = DateTime.Now.ToString("G");

                    // The known values entered for this cycle are copied to each of its
                    // sub-cycles, in invariant format so the later parsing round-trips.
                    cycle.Moisture2 = KnownMoisture?.ToString(CultureInfo.InvariantCulture);
                    cycle.TestWeight2 = KnownTestWeight?.ToString(CultureInfo.InvariantCulture);
                    Samples.Add(cycle);
                    // Notifies listeners of each recorded sub-cycle.
                    RaiseDataReceived(cycle);
                }
                else
                {
                    var nextSubCycle = _subCycleCount + 1;
                    Logger.Debug( $"Sub-cycle {nextSubCycle} started during chamber calibration");
                }
            }

            public event EventHandler<CycleInfo> DataReceived;

            protected virtual void RaiseDataReceived(CycleInfo e)
            {
                DataReceived?.Invoke(this, e);
            }

            /// <summary>
            /// The user cannot leave the calibration from this state through the exit option.
            /// </summary>
            public override bool CanExitCalibration => false;
        }
    }
}
