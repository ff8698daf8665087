using System.Collections.Generic;
using System.Linq;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ChamberCalibration;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.VCG;
using JS.Common.Units;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Scio;
using ELBELIA.Plugins;
using Mvvm.Overlay.Notification;
using ELBELIA.Devices.Scio.Api;

namespace ELBELIA.Devices.Plugin.H2.ChamberCalibration
{
	/// <summary>
	/// Represents the chamber calibration process for an H2 product
	/// </summary>
	public class H2ChamberCalibration : IChamberCalibrator
	{
		#region Public Properties

		/// <summary>
		/// The type of chamber calibration being performed
		/// </summary>
		public ChamberCalibrationType CalibrationType { get; set; } = ChamberCalibrationType.Full;

		#endregion Public Properties

		#region Public Constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="grainGage">Grain gage engine.</param>
		/// <param name="configuration">The configuration file to use with this chamber calibration.</param>
		public H2ChamberCalibration(IH2GrainGage grainGage, PluginConfiguration configuration)
		{
			_grainGage = grainGage;
			_configuration = configuration;
			_isRecalibration = false;
		}
		#endregion Public Constructor

		#region Public Properties
		/// <summary>
		/// The calibration to use as the reference for a Chamber Calibration
		/// </summary>
		public MoistureCurve BaseCalibration { get; private set; }
		#endregion Public Properties

		#region IDescriptor Members
		/// <summary>
		/// Gets the name of the step
		/// </summary>
		/// <returns>The name of the step</returns>
		public string Name => _grainGage.GrainGageType == GrainGageType.IHM || _grainGage.GrainGageType == GrainGageType.IHM2 ? ELBELIA.Devices.Properties.Resource.MoistureCurve : ELBELIA.Devices.Properties.Resource.ChamberCalibration;

		/// <summary>
		///  Gets the display name of the step
		/// </summary>
		/// <returns>Display name of the step</returns>
		public string DisplayName => Name;

		/// <summary>
		/// Gets the description of the step
		/// </summary>
		/// <returns>The description of the step</returns>
		public string Description => _grainGage.GrainGageType == GrainGageType.IHM || _grainGage.GrainGageType == GrainGageType.IHM2 ? null : Resource.H2ChamberCalibration_Description_Moisture___TestWeight_Calibration;
		#endregion

		public MoistureModelType MoistureModel { get; set; }
		public string ScioCrop { get; set; }
		public string[] ScioConstituents { get; set; }

		/// <summary>
		/// Gets the additional information associated with this diagnostic or calibration
		/// </summary>
		public IDictionary<string, object> Descriptors => null;

		/// <summary>
		/// Gets a value indicating whether to tare the product on completion of this diagnostic or calibration step.
		/// </summary>
		public bool TareOnCompletion => false;

		/// <summary>
		/// Gets a value indicating whether this is an advanced diagnostic step.
		/// </summary>
		public bool Advanced => false;


		/// <summary>
		/// Cancels the calibration
		/// </summary>
		public void CancelCalibration()
		{
			var calibrationCommand = _grainGage.Commands.Calibration;
			// Abort is sent only while a calibration is actually in progress: not in Scale or Idle
			// state and not already aborted.
			if ((calibrationCommand.CalibrationState != CalibrationCommands.State.Scale) &&
				(calibrationCommand.CalibrationState != CalibrationCommands.State.Idle) &&
				(calibrationCommand.CalibrationStatus != CalibrationCommands.Status.Aborted))
			{
				_grainGage.Logger.Info("Cancelling chamber calibration from state " + calibrationCommand.CalibrationState);
				IDeviceCommandResult result = calibrationCommand.AbortChamberCalibration();
				var commandResult = CommandHandler.WaitOnResult(result, true, 5000);
				if (commandResult != CommandHandlerWaitResult.CompletedSuccessfully || !result.CompletedSuccessfully)
				{
					// The abort command sometimes doesn't respond correctly. If that happens, we disable and re-enable the HM800,
					// which kicks it out of Scale mode -- and puts it back to passthrough. That has the strange side effect
					// of disabling and re-enabling the entire system. Seems harsh, but it's what the test procedure requires.

					_grainGage.Logger.Info("Successfully aborted chamber calibration");
					// The log text above claims success, but this branch runs when the abort did
					// not complete.
					_grainGage.Disable(true);
				}
			}

			// Need to reset this since we informed the user that chamber insert count was already set to start the calibration and it is not.
			_grainGage.Commands.SystemSettings.InsertCount.TrySetValue(_systemChamberInsertCountInitial, true, false);
			
			// reset our chamber plots so that the next time someone enters the page they don't have to wait for the 
			// plot to catch up. (This also affects use of Chamber.Sample because it shows the combined chamber plot,
			// which is what we're trying to fix)
			_grainGage.Commands.H2PlotData.Reset();
		}

		/// <summary>
		/// The records received from HM800.
		/// </summary>
		public IList<CycleInfo> MoistureSamples { get; set; }

		/// <summary>
		/// Completes the calibration process.
		/// </summary>
		public void CompleteCalibration()
		{
			_grainGage.Logger.InfoFormatted("Completed chamber calibration: {0}", _grainGage.MoistureCurveProvider.MoistureCurve);

			// A recalibration does not write the curve to disk here, and it hides the weight
			// calibration confirmation in the editor.
			if (!_isRecalibration)
			{
				_grainGage.Logger.Debug("Updating curve on disk.");

				// we won't know the resulting diagnostic data until rapid cycle is complete, and will update the curve there.
				// this will make the grain gage commit the new curve to disk as we get new information about it from the calibration.
				_grainGage.MoistureCurveConfigurable.UpdateCurve(_grainGage.MoistureCurveProvider.MoistureCurve);
			}

			// show the lightbox so that the user can edit the curve
			var samples = new List<MoistureCurveSample>(MoistureSamples.Select(CreateSampleFromCycleInfo));
			MoistureCurveEditViewModel.ShowLightbox(_grainGage.MoistureCurveConfigurable,
				_grainGage,
				_grainGage.MoistureCurveProvider.MoistureCurve,
				false,
				!_isRecalibration,
				samples);
		}

		private void SetSampleMoisture(MoistureCurveSample sample, CycleInfo cycle)
		{
			// 'Moisture2' is the reference moisture for this sample
			if (!string.IsNullOrEmpty(cycle.Moisture2))
			{
				double referenceMoisture;
				// Unparseable text leaves referenceMoisture at 0, which is still set as the
				// reference.
				double.TryParse(cycle.Moisture2, out referenceMoisture);
				sample.SetMoistureRef(referenceMoisture);
			}
		}

		private void SetLocalizedWeight(MoistureCurveSample sample, CycleInfo cycle)
		{
			// 'Weight' contains the actual observed weight; 'Weight2' is used only when it is not set.
			sample.ChamberWeight = cycle.Weight ?? cycle.Weight2;
		}

		private void SetLocalizedTestWeight(MoistureCurveSample sample, CycleInfo cycle)
		{
			double referenceTestWeight;
			// TestWeight wins over TestWeight2; if neither parses, no reference test weight is
			// set.
			if ((!string.IsNullOrEmpty(cycle.TestWeight) && double.TryParse(cycle.TestWeight, out referenceTestWeight)) || 
				((!string.IsNullOrEmpty(cycle.TestWeight2) && double.TryParse(cycle.TestWeight2, out referenceTestWeight))))
			{
				// the sample stores its own data in display units, so we make sure to convert our raw record data into what is being displayed.
				var displayTestWeight = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(_grainGage.TestWeightDataSource.DevicePropertyUnits, referenceTestWeight);
				sample.SetTestWeightRef(displayTestWeight);
			}
		}

		private void SetLocalizedCompensatedChamberVolume(MoistureCurveSample sample)
		{
			// the sample stores its own data in display units, so we make sure to convert our raw record data into what is being displayed.
			var displayCompensatedVolume = DevicePropertyFormatter.GetConvertedValueInDisplayUnits(new DevicePropertyUnits(Unit.CubicCentimeters, Unit.CubicCentimeters, Unit.CubicInches), _grainGage.MoistureCurveProvider.MoistureCurve.EffectiveCupVolume);
			sample.SetCompensatedChamberVolume(displayCompensatedVolume);
		}

		private MoistureCurveSample CreateSampleFromCycleInfo(CycleInfo cycle, int sampleIndex)
		{
			var sample = new MoistureCurveSample()
			{
				ConstituentData = cycle.Constituents
			};

			sample.SetSampleNumber(sampleIndex + 1);

			// Moisture2 is our reference moisture
			SetSampleMoisture(sample, cycle);

			// moisture voltage
			double moistureVoltage;
			if (!string.IsNullOrEmpty(cycle.MoistureVoltage))
			{
				double.TryParse(cycle.MoistureVoltage, out moistureVoltage);
				sample.SetVoltage(moistureVoltage);
			}

			// temperature
			double temperature;
			if (!string.IsNullOrEmpty(cycle.ProbeTemperature))
			{
				double.TryParse(cycle.ProbeTemperature, out temperature);
				sample.SetTemperature(temperature);
			}

			SetLocalizedWeight(sample, cycle);

			SetLocalizedTestWeight(sample, cycle);

			SetLocalizedCompensatedChamberVolume(sample);

			// The offset is applied only when a grain model is selected, matching the summary
			// message.
			if (_grainGage.MoistureCurveProvider.MoistureCurve.M2GrainModel != GrainModel.Unselected)
			{
				sample.SetOffset(_grainGage.MoistureCurveProvider.MoistureCurve.M2Offset);
			}

			// a reference moisture among the reference constituents takes precedence
			if (cycle.ReferenceConstituents != null && 
				cycle.ReferenceConstituents.TryGetValue("Moisture", out var moistureConstituentData))
			{
				double referenceMoistureData;
				if (double.TryParse(moistureConstituentData, out referenceMoistureData))
				{
					sample.SetMoistureRef(referenceMoistureData);
				}
			}

			return sample;
		}

		/// <summary>
		/// Starts a calibration process for performing a new calibration
		/// </summary>
		/// <returns>The first state of the calibration process</returns>
		public CalibrationState StartCalibration()
		{
			//start with current _grainGage chamber count so user can always cancel and restore this value later on
			_systemChamberInsertCountInitial = _grainGage.Commands.SystemSettings.InsertCount.Value;

			BaseCalibration = null;
			CalibrationType = ChamberCalibrationType.Full;
			_isRecalibration = false;

			// A fresh calibration always starts Full with no base curve; StartRecalibration sets
			// Prompt with a base curve instead.
			return StartCalibrationInternal();
		}

		private CalibrationState StartCalibrationInternal()
		{
			_grainGage.Logger.Info($"Beginning chamber calibration of type {CalibrationType}");

			//Retrieve scio api client from gg
			var scioModule = (_grainGage as IDevice).DeviceModules.OfType<ScioModule>().FirstOrDefault();
			var apiclient = scioModule?.ApiClient as IScioApiClient;

			var calibration = new ChamberCalibrationStartState(_grainGage, _configuration, this, CalibrationType, BaseCalibration, BaseCalibration?.M2GrainModel ?? GrainModel.Unselected, apiclient);
			calibration.Load();
			return calibration;
		}

		public bool CanRecalibrate => true;

		public CalibrationState StartRecalibration(MoistureCurve baseCalibration)
		{
			//start with current _grainGage chamber count so user can always cancel and restore this value later on
			_systemChamberInsertCountInitial = _grainGage.Commands.SystemSettings.InsertCount.Value;

			BaseCalibration = baseCalibration;
			CalibrationType = ChamberCalibrationType.Prompt;
			_isRecalibration = true;
			return StartCalibrationInternal();
		}

		#region Private Fields

		private readonly IH2GrainGage _grainGage;
		private readonly PluginConfiguration _configuration;
		private bool _isRecalibration;
		private int _systemChamberInsertCountInitial;

		#endregion Private Fields
	}
}
