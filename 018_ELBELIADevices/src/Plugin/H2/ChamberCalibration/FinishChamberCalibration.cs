/*
 * Finishes an H2 chamber calibration entirely inside its constructor. It snapshots the cached
 * chamber volume, full chamber weight, full bucket weight and M2 offset, re-queries each from the
 * gage with a 5000 wait, and then writes the new values into the active moisture curve. A failed
 * query raises an error toast and stores NaN for that value instead of stopping. Message, holding
 * the old and new values, is built before the curve changes, and a per-sample log is written when
 * the gage has a calibration logger. As the final state it cannot transition.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Plugin.H2.ChamberCalibration;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Scio;
using JS.Common.Units;
using Mvvm.Overlay.Notification;
using System.Globalization;
using System.Linq;

namespace ELBELIA.Devices.Plugin.H2.ChamberCalibration
{
	/// <summary>
	/// Finishes the chamber calibration of a H2 sample
	/// </summary>
	public class FinishChamberCalibration : ChamberCalibrationState
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public FinishChamberCalibration(string calibrationName, int chamberInsertsCount, IH2GrainGage gg, Alta.IApplicationServiceProvider serviceProvider, IList<CycleInfo> samples, H2ChamberCalibration calibrator, Dictionary<string, double> constituentOffsets) : base(serviceProvider)
		{
			// Must be set before CreateDisplayMessage runs, because that method reads the
			// calibrator's moisture model and calibration type.
			_calibrator = calibrator;
			_gg = gg;

			Logger.Debug("Finishing chamber calibration.");

			var compensatedChamberVolume = _gg.Commands.TestWeightSensor.CompensatedChamberVolume;
			var fullChamberWeight = _gg.Commands.WeightSensor.FullChamberWeight;
			var fullBucketWeight = _gg.Commands.WeightSensor.FullBucketWeight;

			// The new values are read back from these same settings after each query, so the old
			// ones must be captured first.
			var previousCupVolume = compensatedChamberVolume.Value;
			var previousFullChamberWeight = fullChamberWeight.Value;
			var previousFullBucketWeight = fullBucketWeight.Value;
			// Taken before RetrieveMoistureCurve, which is what refreshes the M2 offset read
			// below.
			var previousM2Offset = gg.Commands.MoistureCurve.M2Offset;

			double newCupVolume;
			IDeviceCommandResult result = compensatedChamberVolume.QueryPropertyValue();
			// Any wait outcome other than CompletedSuccessfully raises the toast and stores NaN.
			// The exception message may be null, which leaves that part of the text empty.
			CommandHandlerWaitResult commandResult = CommandHandler.WaitOnResult(result, false, 5000);
			if (commandResult != CommandHandlerWaitResult.CompletedSuccessfully)
			{
				ToastNotification.SendError(string.Format(Resource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_test_weight_cup_volume___0_, result.Exception?.Message), Resource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
				newCupVolume = double.NaN;
			}
			else
			{
				newCupVolume = compensatedChamberVolume.Value;
			}

			double newFullChamberWeight;
			result = fullChamberWeight.QueryPropertyValue();
			commandResult = CommandHandler.WaitOnResult(result, false, 5000);
			// The minimum weight threshold is queried only after the full chamber weight query
			// succeeds. Its outcome overwrites commandResult, so a failure of either query stores
			// NaN for the chamber weight.
			if (commandResult == CommandHandlerWaitResult.CompletedSuccessfully)
			{
				result = _gg.Commands.WeightSensor.MinimumWeightThreshold.QueryPropertyValue();
				commandResult = CommandHandler.WaitOnResult(result, false, 5000);
			}
			if (commandResult != CommandHandlerWaitResult.CompletedSuccessfully)
			{
				ToastNotification.SendError(string.Format(Resource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_chamber_weight___0_, result.Exception?.Message), Resource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
				newFullChamberWeight = double.NaN;
			}
			else
			{
				newFullChamberWeight = fullChamberWeight.Value;
			}

			double newFullBucketWeight;
			result = fullBucketWeight.QueryPropertyValue();
			commandResult = CommandHandler.WaitOnResult(result, false, 5000);
			if (commandResult != CommandHandlerWaitResult.CompletedSuccessfully)
			{
				ToastNotification.SendError(string.Format(Resource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_full_bucket_weight___0_, result.Exception?.Message), Resource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
				newFullBucketWeight = double.NaN;
			}
			else
			{
				newFullBucketWeight = fullBucketWeight.Value;
			}

			Logger.Debug("Retrieving calibrated moisture curve");
			// A failure here only raises a toast. The offset below is still read and may just
			// equal the previous one.
			result = gg.Commands.MoistureCurve.RetrieveMoistureCurve(null);
			commandResult = CommandHandler.WaitOnResult(result, false, 5000);
			if (commandResult != CommandHandlerWaitResult.CompletedSuccessfully)
			{
				ToastNotification.SendError(string.Format(Resource.FinishChamberCalibration_FinishChamberCalibration_Failed_to_retrieve_moisture_curve___0_, result.Exception?.Message), Resource.FinishChamberCalibration_FinishChamberCalibration_Command_Failed);
			}

			var newM2Offset = gg.Commands.MoistureCurve.M2Offset;

			// Passes the setting's current Value rather than newCupVolume, so a failed volume
			// query logs the cached value instead of NaN.
			if (gg.CalibrationLogger != null)
			{
				LogCalibrationInfo(samples, compensatedChamberVolume.Value, newM2Offset);
			}

			// This is the live curve. Message is built before it is changed, so
			// mc.ConstituentOffsets still holds the old offsets at that point.
			var mc = _gg.MoistureCurveProvider.MoistureCurve;
			// this message is used in the chamber calibration status message on the home page
			Message = CreateDisplayMessage(calibrationName, chamberInsertsCount, compensatedChamberVolume, previousCupVolume, newCupVolume, fullChamberWeight, previousFullChamberWeight, newFullChamberWeight, fullBucketWeight, previousFullBucketWeight, newFullBucketWeight, previousM2Offset, newM2Offset, mc.ConstituentOffsets, constituentOffsets);

			// update our curve with the new properties
			mc.ChamberInsertsCount = chamberInsertsCount;
			// A failed query writes NaN into the curve here.
			mc.FullChamberWeight = newFullChamberWeight;
			mc.FullBucketWeight = newFullBucketWeight;
			mc.EffectiveCupVolume = newCupVolume;
			mc.CalibrationTemperature = gg.Commands.MoistureCurve.CalibrationTemp;
			mc.M2GrainModel = gg.Commands.MoistureCurve.M2GrainModel;
			mc.M2Offset = newM2Offset;
			// The crop is cleared only for non-SCiO sensors. A SCiO gage keeps its existing crop.
			if (gg.Commands.SystemInfo.MoistureSensorType != MoistureSensorType.SCiO)
			{
				mc.ScioCrop = null;
			}
			// The offsets are replaced as a whole. Clearing first keeps Dictionary.Add from
			// throwing on keys that are already present.
			mc.ConstituentOffsets.Clear();
			foreach (var kvp in constituentOffsets)
			{
				mc.ConstituentOffsets.Add(kvp.Key, kvp.Value);
			}

			Logger.InfoFormatted("Completed chamber calibration.");
			Logger.InfoFormatted(Message);
		}

		/// <summary>
		/// Each old and new value is converted to display units with its setting's units, and a
		/// short unit label is added. The template depends on the calibrator's moisture model: SCiO
		/// uses the inline text, IHM and IHM2 gages report only the name, point count and inserts,
		/// and all other gages report every value pair.
		/// </summary>
		private string CreateDisplayMessage(string calibrationName, int chamberInsertsCount,
			DeviceSetting<double> compensatedChamberVolume, double previousCupVolume, double newCupVolume,
			DeviceSetting<double> fullChamberWeight, double previousFullChamberWeight, double newFullChamberWeight,
			DeviceSetting<double> fullBucketWeight, double previousFullBucketWeight, double newFullBucketWeight,
			float previousM2Offset, float newM2Offset, Dictionary<string, double> oldOffsets, Dictionary<string, double> newOffsets)
		{
			string prevCubedCmVolumeForDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(compensatedChamberVolume, previousCupVolume) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(compensatedChamberVolume.DevicePropertyUnits);
			string newCubedCmVolumeForDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(compensatedChamberVolume, newCupVolume) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(compensatedChamberVolume.DevicePropertyUnits);

			string prevChamberFullWeightForDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(fullChamberWeight, previousFullChamberWeight) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(fullChamberWeight.DevicePropertyUnits);
			string newChamberFullWeightForDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(fullChamberWeight, newFullChamberWeight) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(fullChamberWeight.DevicePropertyUnits);

			string oldBucketWeightForDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(fullBucketWeight, previousFullBucketWeight) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(fullBucketWeight.DevicePropertyUnits);
			string newBucketWeightForDisplay = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(fullBucketWeight, newFullBucketWeight) + " " + DevicePropertyFormatter.ConvertToDisplayUnitsShort(fullBucketWeight.DevicePropertyUnits);

			string inserts = chamberInsertsCount.ToString();

			string message;
			// Keyed on the calibrator's moisture model, whereas the crop reset in the constructor
			// is keyed on the gage's sensor type.
			if(_calibrator.MoistureModel != MoistureModelType.SCiO)
			{
				var curve = _gg.MoistureCurveProvider.MoistureCurve;
				if (_gg.GrainGageType == GrainGageType.IHM || _gg.GrainGageType == GrainGageType.IHM2)
				{
					message = string.Format(ELBELIA.Devices.Properties.Resource.MoistureCalibrationCompleted,
						calibrationName,
						curve.MoisturePoints.Count,
						inserts);
				}
				else
				{
					message = string.Format(ELBELIA.Devices.Properties.Resource.ChamberCalibrationCompleted,
						calibrationName,
						prevChamberFullWeightForDisplay,
						newChamberFullWeightForDisplay,
						prevCubedCmVolumeForDisplay,
						newCubedCmVolumeForDisplay,
						curve.MoisturePoints.Count,
						oldBucketWeightForDisplay,
						newBucketWeightForDisplay,
						inserts);
					// The M2 offset line is appended only when a grain model is selected on the
					// gage.
					if (_gg.Commands.MoistureCurve.M2GrainModel != GrainModel.Unselected)
					{
						message += string.Format(ELBELIA.Devices.Properties.Resource.FinishChamberCalibration_FinishChamberCalibration_, previousM2Offset, newM2Offset);
					}
				}
			}
			else
			{
				// The placeholders appear out of order in the text ({5} crop, {6} and {7} bucket,
				// {8} inserts), so the arguments follow index order, not reading order.
				message = string.Format("Chamber Calibration Completed\r\n    \r\nName: {0}\r\n\r\nFull Chamber Weight: old: {1} new: {2}\r\n\r\nFull Bucket Weight: old: {6} new: {7}\r\n\r\nCompensated Chamber Volume: old: {3} new: {4}\r\n\r\nSCiO Crop: {5}\r\n\r\nChamber Inserts Count: {8}",
					calibrationName,
					prevChamberFullWeightForDisplay,
					newChamberFullWeightForDisplay,
					prevCubedCmVolumeForDisplay,
					newCubedCmVolumeForDisplay,
					_gg.Commands.MoistureCurve.ScioCropProperty.Value,
					oldBucketWeightForDisplay,
					newBucketWeightForDisplay,
					inserts);
			}

			// For each key in either dictionary, sorted, one line is added with its first letter
			// upper-cased, and a side that lacks the key counts as 0. For example, old
			// {moisture:0.5} and new {moisture:0.7, protein:0.2} give "Moisture Offset: old: 0.5
			// new 0.7" and "Protein Offset: old: 0 new 0.2".
			if (_calibrator.CalibrationType == ChamberCalibrationType.ScioAdjust)
			{
				foreach (var key in newOffsets.Keys.Union(oldOffsets.Keys).OrderBy(s => s))
				{
					string constituent = char.ToUpperInvariant(key[0]) + key.Substring(1);
					double oldOffset = oldOffsets.ContainsKey(key) ? oldOffsets[key] : 0.0;
					double newOffset = newOffsets.ContainsKey(key) ? newOffsets[key] : 0.0;

					message += string.Format("\r\n\r\n{0} Offset: old: {1:0.##} new {2:0.##}", constituent, oldOffset, newOffset);
				}
			}

			return message;
		}

		/// <summary>
		/// Final state: callers must check CanTransition, because Transition always throws.
		/// </summary>
		public override bool CanTransition => false;

		public override CalibrationStateTransition Transition() => throw new InvalidOperationException();

		#region Private Helper Methods
		/// <summary>
		/// Registers the header columns, writes the header once, then logs one row per sample and a
		/// final summary row. Sample rows leave ChamberVolume and Offset unset, and the summary
		/// fills only the name, grain type, volume and offset.
		/// </summary>
		private void LogCalibrationInfo(IList<CycleInfo> samples, double compensatedChamberVolume, float newM2Offset)
		{
			var logFields = new[]
			{
				"CurveName",
				"GrainType",
				"Timestamp",
				"Sample",
				"RefMoisture (%)",
				"RefTestWeight (kg/hL)",
				"OscF (MHz)",
				"OscV (mV)",
				"ProbeTemp (C)",
				"ChamberWeight (kg)",
				"TestWeight (kg/hL)",
				"M2Moisture (%)",
				"MoistVolts (V)",
				"ChamberVolume (cm^3)",
				"Offset (%)"
			};

			foreach (var headerField in logFields)
			{
				_gg.CalibrationLogger.AddDiagnosticNameToHeader(headerField);
			}

			_gg.CalibrationLogger.WriteHeader();

			// sample.Weight is parsed with double.Parse in the current culture, which throws if it
			// is null or not numeric.
			foreach (var sample in samples)
			{
				// the observed chamber weight is used to compute the effective test weight.
				var mass = DevicePropertyFormatter.ConvertBackToDeviceUnits(double.Parse(sample.Weight), _gg.Commands.H2PlotData.ChamberWeight.DevicePropertyUnits);
				// For example, 300 g in 400 cm³ gives 0.75 g/cm³, and times 100 that is 75 kg/hL.
				var testWeight = (mass / compensatedChamberVolume * 100.0); // cubic centimeters to hectoliters and kilograms to grams cancel each other out

				var data = new Dictionary<string, string>
				{
					["CurveName"] = _gg.Commands.MoistureCurve.CurveName,
					["GrainType"] = _gg.Commands.MoistureCurve.M2GrainModel.ToString(),
					["Timestamp"] = sample.Timestamp,
					["Sample"] = sample.DisplayCycleNumber,
					["RefMoisture (%)"] = sample.Moisture2,
					["RefTestWeight (kg/hL)"] = string.Format("{0:F}", sample.TestWeight2),
					["OscF (MHz)"] = sample.OscF,
					["OscV (mV)"] = sample.OscV,
					["ProbeTemp (C)"] = sample.ProbeTemperature,
					["ChamberWeight (kg)"] = string.Format("{0:F}", mass / 1000.0),
					["M2Moisture (%)"] = sample.M2Moisture,
					["MoistVolts (V)"] = sample.DisplayPlot,
					["TestWeight (kg/hL)"] = string.Format("{0:F}", testWeight)
				};

				_gg.CalibrationLogger.LogData(data);
			}

			// The volume is written in invariant culture, while the offset uses "F" with the
			// current culture (two decimals by default).
			var summary = new Dictionary<string, string>
			{
				["CurveName"] = _gg.Commands.MoistureCurve.CurveName,
				["GrainType"] = _gg.Commands.MoistureCurve.M2GrainModel.ToString(),
				["ChamberVolume (cm^3)"] = compensatedChamberVolume.ToString(CultureInfo.InvariantCulture),
				["Offset (%)"] = newM2Offset.ToString("F")
			};

			_gg.CalibrationLogger.LogData(summary);
		}
		#endregion Private Helper Methods

		#region Private Fields
		/// <summary>
		/// The gage whose settings are queried and whose active curve and logger are updated.
		/// </summary>
		private readonly IH2GrainGage _gg;
		/// <summary>
		/// The calibrator that owns this state, used only for its moisture model and calibration
		/// type.
		/// </summary>
		private readonly H2ChamberCalibration _calibrator;
		#endregion Private Fields
	}
}
