/*
 * First step of a chamber calibration workflow. It gathers either a calibration-type choice or the
 * settings for a new calibration: name, chamber insert count, moisture model, grain model and SCiO
 * crop. On Transition it starts the calibration on the meter and hands control to
 * ChamberCalibrationSampleState. The constructor builds the offered type list and the initial
 * settings, and creates the views later on the UI thread. Load creates the SCiO crop setting, sets
 * the model type for SCiO and syncs the dependent settings. PreviewSettingChanged keeps those
 * settings in step whenever the model type changes. Transition reads all of this shared state and
 * passes the view, view model and calibrator on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using ELBELIA.Alta;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.Views;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ViewModels;
using ELBELIA.Devices.Plugin.H2.Views;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.Scio.Api;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Plugins;
using JetBrains.Annotations;
using AltaResource = ELBELIA.Alta.Properties.Resource;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Devices.Plugin.H2.ChamberCalibration
{
	public class ChamberCalibrationStartState : ChamberCalibrationState
	{
		private readonly MoistureCurve _baseCalibration;
		private readonly H2ChamberCalibration _calibrator;
		private readonly PluginConfiguration _configuration;
		private readonly IH2GrainGage _grainGage;
		private readonly IScioApiClient _scioClient;
		/// <summary>
		/// Prompt means the user picks a type from CalibrationTypes. Transition replaces it with
		/// the selected type and may later force it to TestWeight for SCiO.
		/// </summary>
		private ChamberCalibrationType _calibrationType;
		/// <summary>
		/// Kept as a field so InvalidateMoistureModelType can change its maximum when the model
		/// type changes.
		/// </summary>
		private NumericPropertyValueValidator _chamberInsertsPropertyValidator;
		/// <summary>
		/// Passed to BeginChamberCalibration. Transition overwrites it with the user's
		/// GrainModelProperty value when the model is M2 and the type is not M2Adjust.
		/// </summary>
		private GrainModel _m2GrainModel;
		/// <summary>
		/// Starts as EM2 and is updated only by InvalidateMoistureModelType.
		/// </summary>
		private MoistureModelType _modelType;
		/// <summary>
		/// Background fetch of the SCiO model list. Transition waits on it for at most one second.
		/// </summary>
		private Task _refreshScioModelsTask;
		/// <summary>
		/// Stays null until a fetch succeeds, so every reader uses null-conditional access.
		/// </summary>
		private GetModelsResponse _scioModels;
		/// <summary>
		/// Assigned inside the UI-thread callback in the constructor, not synchronously.
		/// </summary>
		private IView _view;
		private ChamberCalibrationCycleViewModel _viewModel;
		/// <summary>
		/// True only when the calibration type was chosen from the Prompt list. It is forwarded to
		/// BeginChamberCalibration.
		/// </summary>
		private bool _isExisting;

		/// <summary>
		/// Bound by the mode selector view. In Prompt mode CanTransition stays false until this is
		/// set, and Transition dereferences it.
		/// </summary>
		public ChamberCalibrationTypeDescriptor SelectedItem { get; set; }

		public List<ChamberCalibrationTypeDescriptor> CalibrationTypes { get; }

		public ChamberCalibrationStartState([NotNull] IH2GrainGage grainGage,
		                                    [NotNull] PluginConfiguration configuration,
		                                    [NotNull] H2ChamberCalibration calibrator,
		                                    ChamberCalibrationType calibrationType,
		                                    MoistureCurve baseCalibration,
		                                    GrainModel m2GrainModel,
		                                    IScioApiClient scioClient)
			: base(configuration.ApplicationServiceProvider)
		{
			this._baseCalibration = baseCalibration;
			this._calibrationType = calibrationType;
			this._configuration = configuration;
			this._calibrator = calibrator;
			this._grainGage = grainGage;
			this._m2GrainModel = m2GrainModel;
			this._modelType = MoistureModelType.EM2;
			this._scioClient = scioClient;
			this._isExisting = false;

			// Must run first, because ChamberInsertsCountProperty and the other settings used
			// below are created there.
			CreateSettings();

			TransitionMessage = Resource.Taring;

			DataProperties.Add(this._grainGage.Commands.SystemSettings.InsertCount);
			// Without a base calibration the insert count starts at zero.
			this.ChamberInsertsCountProperty.SetValue(baseCalibration?.ChamberInsertsCount ?? 0);

			CalibrationTypes = new List<ChamberCalibrationTypeDescriptor>();

			// Moisture Adjust and Moisture Curve are offered only when the base calibration has no
			// SCiO crop, which includes having no base calibration at all.
			if (String.IsNullOrWhiteSpace(this._baseCalibration?.ScioCrop))
			{
				CalibrationTypes.Add(
					new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.MoistureAdjust,
					                                     AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Moisture_Adjust,
					                                     AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Using_minimum_of_1_sample__adjust_an_existing_moisture_curve_));
				CalibrationTypes.Add(
					new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.MoistureCurve,
					                                     AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Moisture_Curve,
					                                     AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Generate_a_new_moisture_curve_));
			}
			// Test Weight, SCiO offset and M2 adjust are never offered on H2Trac, M800 or HM809
			// gauges.
			if (this._grainGage.GrainGageType != GrainGageType.H2Trac && this._grainGage.GrainGageType != GrainGageType.M800 && this._grainGage.GrainGageType != GrainGageType.HM809)
			{
				CalibrationTypes.Add(
					new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.TestWeight,
					                                     AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Test_Weight,
					                                     AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Generate_or_update_test_weight_chamber_calibrations_));

				// test weight and SCiO drift can only be performed off just SCiO, not
				// another moisture base.
				if (!String.IsNullOrWhiteSpace(this._baseCalibration?.ScioCrop))
				{
					CalibrationTypes.Add(
						new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.ScioAdjust,
						                                     AltaResource.SCiO_Offset_Calibration,
						                                     AltaResource.Calibrate_the_per_constituent_offsets_for_SCiO_NIR_data_));
				}
				else if (this._baseCalibration?.M2GrainModel != GrainModel.None)
				{
					// Offered when the base has no SCiO crop and its M2 grain model is anything
					// other than None.
					CalibrationTypes.Add(
						new ChamberCalibrationTypeDescriptor(ChamberCalibrationType.M2Adjust,
						                                     Resource.ChamberCalibrationStartState_ChamberCalibrationStartState_H2_Moisture_2_0_Model_Adjust,
						                                     Resource.ChamberCalibrationStartState_ChamberCalibrationStartState_Adjust_the_calibrated_model_coefficient_for_a_H2_Moisture_2_0_model_curve_));
				}
			}

			// When a concrete type is given, settings are shown directly. In Prompt mode only the
			// type choice is shown, and the settings list is left unchanged here.
			if (calibrationType != ChamberCalibrationType.Prompt)
			{
				Message = Resource.EnterCalibrationName;
				SettingProperties.Add(this.CalibrationNameProperty);
				// M800 and HM809 gauges get no insert count setting. The value still starts from
				// the base calibration's count or zero.
				if (this._grainGage.GrainGageType != GrainGageType.M800 && this._grainGage.GrainGageType != GrainGageType.HM809)
				{
					SettingProperties.Add(this.ChamberInsertsCountProperty);
				}
				if (this._grainGage.GrainGageType != GrainGageType.M800 && this._grainGage.GrainGageType != GrainGageType.H2Trac && this._grainGage.GrainGageType != GrainGageType.HM809)
				{
					// With SCiO active the model type is not user-editable and is fixed to the
					// current _modelType, which is EM2 here. Load later switches it to SCiO.
					if (!this.IsScioActive)
					{
						SettingProperties.Add(this.MoistureModelTypeProperty);
					}
					else
					{
						this.MoistureModelTypeProperty.SetValue(this._modelType);
					}
				}
			}
			else
			{
				Message = AltaResource.ChamberCalibrationStartState_ChamberCalibrationStartState_Please_select_a_calibration_type;
			}

			// The views are created asynchronously on the UI thread, so _view and _viewModel stay
			// null until this callback runs. Transition relies on them being set by then.
			Application.Current.BeginInvokeOnUI(() =>
			{
				IViewFactory viewFactory = ServiceProvider.GetService<IViewFactory>();
				IViewModelLocator viewModelLocator = ServiceProvider.GetService<IViewModelLocator>();

				IView calibrationView = viewFactory.GetView<ChamberCalibrationCycleView>();

				// Receives the constructor's calibration type. In Prompt mode Transition updates
				// it with the selected type.
				ChamberCalibrationCycleViewModel viewModel = viewModelLocator.GetFromKernel<ChamberCalibrationCycleViewModel>(MelbevoViewContext.Setup);
				viewModel.CalibrationType = calibrationType;

				IView modeSelectorView = viewFactory.GetView<ChamberCalibrationModeSelector>();
				// The mode selector binds to this state for CalibrationTypes and SelectedItem.
				modeSelectorView.DataContext = this;

				calibrationView.DataContext = viewModel;
				this._viewModel = viewModel;
				this._view = calibrationView;

				if (this._calibrationType == ChamberCalibrationType.Prompt)
				{
					CustomView = modeSelectorView;
				}
			});
			// The custom view can be toggled only when a concrete calibration type was given.
			CanToggleView = !(this._calibrationType == ChamberCalibrationType.Prompt);
		}

		/// <summary>
		/// SCiO counts as active only when all of these hold: the gauge is an H3, SCiO
		/// communication is not disabled, a SCiO module exists, the reported moisture sensor is
		/// SCiO and a SCiO client was supplied. If any one fails, the result is false.
		/// </summary>
		public bool IsScioActive
		{
			get
			{
				if (this._grainGage is IH3GrainGage h3 &&
				    !h3.IsScioCommunicationDisabled &&
				    h3.ScioModule != null &&
				    h3.Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO &&
				    this._scioClient != null)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Creates the SCiO crop setting and starts filling its pick list, then reconciles the
		/// dependent settings with the current model type. Transition reads ScioCropProperty in its
		/// SCiO paths, and only this method creates it.
		/// </summary>
		public void Load()
		{
			if (this.IsScioActive)
			{
				// Starts empty. BeginRefreshScioModels adds crop names as they arrive.
				StringPickList pickList = new StringPickList(Array.Empty<string>());

				// hook up the SCiO crop.
				this.ScioCropProperty = new DeviceProperty("ScioCropProperty", "SCiO Crop",
				                                           validator: new StringPropertyValueValidator(s => !String.IsNullOrWhiteSpace(s)),
				                                           formatter: pickList);
				this.BeginRefreshScioModels(pickList);
				this.MoistureModelTypeProperty.SetValue(MoistureModelType.SCiO);
			}
			// Runs whether or not SCiO is active, so the grain model setting, crop setting and
			// insert maximum match the current model type.
			this.InvalidateMoistureModelType((MoistureModelType) this.MoistureModelTypeProperty.Value);
		}

		/// <summary>
		/// Returns without starting a task when no client exists. The fetch runs on the thread pool
		/// and the pick list is changed only on the UI thread. A failed fetch is logged, and
		/// _scioModels then keeps its previous value, which is null if no fetch has succeeded.
		/// </summary>
		private void BeginRefreshScioModels(StringPickList pickList)
		{
			if (this._scioClient == null)
				return;
			this._refreshScioModelsTask =
				Task.Run(async () =>
				{
					try
					{
						this._scioModels = await this._scioClient.GetModels();
						Application.Current.InvokeOnUI(() =>
						{
							foreach (string crop in this._scioModels.Crops.Select(c => c.CropName))
							{
								// Skips duplicates so repeated refreshes don't list a crop twice.
								if (!pickList.PickListValues.Contains(crop))
									pickList.PickListValues.Add(crop);
							}
					   });
					}
					catch (Exception ex)
					{
						this.Logger.Error("Failed to retrieve SCiO models.", ex);
					}
				});
			this._refreshScioModelsTask.ConfigureAwait(false);
		}

		public IDeviceSetting CalibrationNameProperty { get; private set; }

		public IDeviceSetting ChamberInsertsCountProperty { get; private set; }

		public IDeviceSetting GrainModelProperty { get; private set; }

		public IDeviceSetting MoistureModelTypeProperty { get; private set; }

		public IDeviceSetting ScioCropProperty { get; private set; }

		/// <summary>
		/// The name must be 1 to 18 characters, pass the file-name validator and be unused among
		/// the stored curves. The insert count starts limited to 0 through 3.
		/// </summary>
		private void CreateSettings()
		{
			// Create the Name setting
			this.CalibrationNameProperty = new DeviceProperty("name",
				                                                  Resource.ChamberCalibrationStartState_CreateCalibrationNameProperty_Name,
				                                                  validator: new FileNamePropertyValueValidator(this.ValidateCalibrationName)
				                                                             {
					                                                             MinLength = 1,
					                                                             MaxLength = 18
				                                                             },
				                                                  formatter: new DefaultValueFormatter(),
				                                                  units: DevicePropertyUnits.None);

			this._chamberInsertsPropertyValidator = new NumericPropertyValueValidator(0, 3);
			this.ChamberInsertsCountProperty = new DeviceProperty("chamberInserts",
				                                                      Resource.ChamberCalibrationStartState_CreateChamberInsertsProperty_Chamber_Inserts,
				                                                      Resource.ChamberCalibrationStartState_CreateChamberInsertsProperty_Number_of_Chamber_Inserts,
				                                                      validator: this._chamberInsertsPropertyValidator,
				                                                      formatter: new DefaultValueFormatter(),
				                                                      units: DevicePropertyUnits.None);

			// Put in the settings list only by InvalidateMoistureModelType, and only while the
			// model type is M2.
			this.GrainModelProperty = new DeviceProperty("GrainModelProperty",
				                                             Resource.ChamberCalibrationStartState_CreateGrainModelProperty_Grain_Model, validator: new EnumValidator<GrainModel>(new[] { GrainModel.None }),
				                                             formatter: new GrainModelPickList());

			// The pick list shows only the model types that ShouldDisplayMoistureModelType
			// accepts, labelled by MoistureModelTypeToString.
			this.MoistureModelTypeProperty = new DeviceProperty("MoistureModelTypeProperty",
				                                                    "Moisture Model Type",
				                                                    validator: new EnumValidator<MoistureModelType>(),
				                                                    formatter: new EnumPickListValueFormatter<MoistureModelType>(MoistureModelTypeToString,
				                                                                                                                 this.ShouldDisplayMoistureModelType));
		}

		/// <summary>
		/// With SCiO active only SCiO is shown. Otherwise EM2 and M2 are shown, except that M2 is
		/// hidden on HM809. An unknown value throws.
		/// </summary>
		private bool ShouldDisplayMoistureModelType(MoistureModelType value)
		{
			switch (value)
			{
				case MoistureModelType.EM2:
					return !this.IsScioActive;
				case MoistureModelType.M2:
					return !this.IsScioActive && this._grainGage.GrainGageType != GrainGageType.HM809;
				case MoistureModelType.SCiO:
					return this.IsScioActive;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// Adds or removes a setting only when its presence differs from what the model needs, so
		/// nothing is added twice. For example, going from EM2 to M2 makes grainModelPresent false
		/// and modelRequiresGrainModel true, so the grain model setting is added. Going back
		/// removes it.
		/// </summary>
		private void InvalidateMoistureModelType(MoistureModelType modelType)
		{
			this._modelType = modelType;
			bool grainModelPresent = SettingProperties.Contains(GrainModelProperty);
			bool scioCropPresent = SettingProperties.Contains(ScioCropProperty);
			bool modelRequiresGrainModel = modelType == MoistureModelType.M2;
			// In Prompt mode the crop setting is never shown. Transition takes the crop from the
			// base curve for the SCiO paths instead.
			bool modelRequiresSioCrop = modelType == MoistureModelType.SCiO && this._calibrationType != ChamberCalibrationType.Prompt;
			if (grainModelPresent != modelRequiresGrainModel)
			{
				if (modelRequiresGrainModel)
					SettingProperties.Add(GrainModelProperty);
				else
					SettingProperties.Remove(GrainModelProperty);
			}

			if (scioCropPresent != modelRequiresSioCrop)
			{
				if (modelRequiresSioCrop)
					SettingProperties.Add(ScioCropProperty);
				else
					SettingProperties.Remove(ScioCropProperty);
			}

			// SCiO allows at most one chamber insert, every other model allows three.
			this._chamberInsertsPropertyValidator.MaximumValue = modelType == MoistureModelType.SCiO ? 1 : 3;
		}

		/// <summary>
		/// Display labels for the model type pick list. An unknown value throws.
		/// </summary>
		private string MoistureModelTypeToString(MoistureModelType val)
		{
			switch (val)
			{
				case MoistureModelType.EM2:
					return "EM2";
				case MoistureModelType.M2:
					return "M2.0";
				case MoistureModelType.SCiO:
					return "SCiO";
				default:
					throw new ArgumentOutOfRangeException(nameof(val), val, null);
			}
		}
		/// <summary>
		/// Rejects a name matching any .xml or .m2m file in the Curves folder under the
		/// configuration root, ignoring case. For example, "Wheat" is rejected when "WHEAT.xml"
		/// exists.
		/// </summary>
		private Tuple<bool, string> ValidateCalibrationName(string arg)
		{
			string curveBaseDir = Path.Combine(this._configuration.ConfigurationRoot, "Curves");
			foreach (string file in Directory.GetFiles(curveBaseDir, "*.xml").Concat(Directory.GetFiles(curveBaseDir, "*.m2m")))
			{
				if (arg.ToLowerInvariant() == Path.GetFileNameWithoutExtension(file)?.ToLowerInvariant())
				{
					return new Tuple<bool, string>(false, Resource.ACalibrationWithThisNameAlreadyExists);
				}
			}

			return new Tuple<bool, string>(true, "");
		}

		/// <summary>
		/// Handles model type changes before the base class, so the dependent settings and insert
		/// limit update as the user picks.
		/// </summary>
		public override void PreviewSettingChanged(IDeviceSetting setting, object value)
		{
			if (setting.Name == this.MoistureModelTypeProperty.Name)
			{
				this.InvalidateMoistureModelType((MoistureModelType) value);
			}

			base.PreviewSettingChanged(setting, value);
		}

		/// <summary>
		/// Always true for a concrete type. In Prompt mode it needs a selected descriptor.
		/// </summary>
		public override bool CanTransition => this._calibrationType != ChamberCalibrationType.Prompt || this.SelectedItem != null;



		public override CalibrationStateTransition Transition()
		{
			// Read before the Prompt and SCiO adjustments below, so it reflects the model type as
			// set on entry.
			MoistureModelType modelType = (MoistureModelType) this.MoistureModelTypeProperty.Value;

			this._calibrator.MoistureModel = modelType;
			// The emulator suffix is written back into the setting. In Prompt mode the name
			// actually used is the base calibration's name, which needs a non-null base.
			if (this._grainGage.EnableEmulator)
				this.CalibrationNameProperty.SetValue(this.CalibrationNameProperty.Value + "_emu");
			string calibrationName = this._calibrationType == ChamberCalibrationType.Prompt
				                         ? this._baseCalibration.Name
				                         : (string) this.CalibrationNameProperty.Value;
			this._grainGage.Logger.Info($"Beginning chamber calibration: {calibrationName}. Model type: {modelType}.");

			// The insert count goes to the meter's system settings before the calibration is
			// begun.
			this._grainGage.Commands.SystemSettings.InsertCount.TrySetValue((int) this.ChamberInsertsCountProperty.Value);

			if (this._calibrationType == ChamberCalibrationType.Prompt)
			{
				// Marks the calibration as existing and resolves Prompt into the chosen type. The
				// view model is updated so it shows the real type.
				this._isExisting = true;
				this._calibrationType = this.SelectedItem.CalibrationType;
				this._viewModel.CalibrationType = this._calibrationType;
			}

			this._calibrator.CalibrationType = this._calibrationType;

			// stash off the Grain Model, so we know what was entered by the user.
			// note:  This works because the code to drive the setting is invoked only if
			// the setting is enabled.
			if (this._calibrationType != ChamberCalibrationType.M2Adjust &&
			    this._modelType == MoistureModelType.M2)
			{
				// Read only in the M2 case, because only then was the grain model setting in the
				// list for the user to fill.
				this._m2GrainModel = (GrainModel) this.GrainModelProperty.Value;
			}
			// for Scio Adjust, we forcibly use the curve's crop state.
			if (this._calibrationType == ChamberCalibrationType.ScioAdjust ||
			    (modelType == MoistureModelType.SCiO && this._calibrationType == ChamberCalibrationType.TestWeight))
			{
				// Uses ScioCropProperty, which exists only if Load ran with SCiO active.
				this.ScioCropProperty.SetValue(this._baseCalibration.ScioCrop);
				modelType = MoistureModelType.SCiO;
			}

			// SCiO requires us to get per-constituent information.  
			if (modelType == MoistureModelType.SCiO)
			{
				if (this._refreshScioModelsTask?.IsCompleted == false)
				{
					// Waits at most 1000 ms. If the list still hasn't arrived, _scioModels may be
					// null and the constituents become empty.
					this._refreshScioModelsTask.Wait(1000);
				}

				// scio calibrations are always adjusts.
				if (this._calibrationType != ChamberCalibrationType.ScioAdjust)
				{
					// _calibrator.CalibrationType was assigned earlier, so this override is seen
					// only by BeginChamberCalibration, the sample state and the view model.
					this._calibrationType = ChamberCalibrationType.TestWeight;
				}

				this._calibrator.ScioCrop = (string) this.ScioCropProperty.Value;
				// Takes the model names of the matching crop, capitalizes the first letter and
				// drops any name containing "moisture" in any case. For example, "protein" and
				// "Moisture" become ["Protein"]. If the crop or model list is missing, the result
				// is empty.
				this._calibrator.ScioConstituents = this._scioModels?.Crops?.FirstOrDefault(c => c.CropName == this._calibrator.ScioCrop)?.Models?.Select(
					                                    s => char.ToUpperInvariant(s[0]) + s.Substring(1)).Where(s => !s.ToLowerInvariant().Contains("moisture"))
				                                    ?.ToArray()
				                                    ?? Array.Empty<string>();
			}

			// don't inherit the custom view.
			CustomView = null;


			// The first flag is true unless the type is M2Adjust or the model is SCiO. The second
			// is true for M2Adjust or the M2 model. For example, an EM2 Moisture Curve gives true
			// and false.
			IDeviceCommandResult wr = this._grainGage.Commands.Calibration.BeginChamberCalibration(this._calibrationType != ChamberCalibrationType.M2Adjust && modelType != MoistureModelType.SCiO,
			                                                                                       this._calibrationType == ChamberCalibrationType.M2Adjust || modelType == MoistureModelType.M2, this._m2GrainModel, (int) this.ChamberInsertsCountProperty.Value,
			                                                                                       this._isExisting);
			// Both a non-successful wait and an unsuccessful command fail here. When no exception
			// was recorded, a timeout exception is reported.
			if (CommandHandler.WaitOnResult(wr) != CommandHandlerWaitResult.SuccessIfCompletedOrCompletedWithException || !wr.CompletedSuccessfully)
			{
				return new CalibrationStateTransition(Resource.FailedToBeginChamberCalibration, wr.Exception ?? new TimeoutException(Resource.CommandTimedOut));
			}

			// now wait for the state to have been transitioned...
			CalibrationStateTransition wait = H2CalibrationState.Wait(this._grainGage, CalibrationCommands.State.TareValues, Resource.TimeoutAwaitingSampleTransition);
			if (wait != null)
			{
				return wait;
			}

			// at this point, reset the tare values in memory in the meter object.
			try
			{
				// retrieve the tare arrays to update the ones in memory...
				this._grainGage.Commands.H2ControlCommands.RetrieveTareValuesAsync().Wait();
			}
			catch (Exception ex)
			{
				this.Logger.Error(ex.Message, ex);
			}

			// store the curve's name on the meter.
			if (!this._grainGage.Commands.MoistureCurve.StoreCurveName(calibrationName))
			{
				// Reuses the earlier command's exception slot, so usually a timeout exception is
				// reported.
				return new CalibrationStateTransition(Resource.FailedToStoreCalibrationName, wr.Exception ?? new TimeoutException(Resource.CommandTimedOut));
			}

			this.Logger.Debug("Entering chamber calibration sampling state.");

			// The sampling state receives the same view, view model and calibrator, so the
			// settings stashed on the calibrator carry forward.
			ChamberCalibrationSampleState nextState = new ChamberCalibrationSampleState(calibrationName, (int) this.ChamberInsertsCountProperty.Value, this._grainGage, this.ServiceProvider, this._calibrationType, this._baseCalibration, this._calibrator)
			                                          {
				                                          View = this._view,
				                                          ViewModel = this._viewModel
			                                          };
			// The view model is pointed at the new state, with an empty array when there are no
			// SCiO constituents.
			this._viewModel.Initialize(nextState, this._grainGage, this._calibrationType, this._calibrator.ScioConstituents ?? Array.Empty<string>());
			return new CalibrationStateTransition(nextState);
		}

		/// <summary>
		/// An immutable entry in CalibrationTypes that pairs a calibration type with its display
		/// name and description for the mode selector.
		/// </summary>
		public class ChamberCalibrationTypeDescriptor
		{
			public ChamberCalibrationTypeDescriptor(ChamberCalibrationType calibrationType, string name, string description)
			{
				this.CalibrationType = calibrationType;
				this.Description = description;
				this.Name = name;
			}

			public ChamberCalibrationType CalibrationType { get; }

			public string Name { get; }

			public string Description { get; }
		}
	}
}
