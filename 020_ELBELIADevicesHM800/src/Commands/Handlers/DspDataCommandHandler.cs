/*
 * Base for DSP handlers whose reply is a fixed 40-byte block of ten little-endian single-precision
 * values describing a test weight reading. A subclass first calls ValidateData, which returns an
 * exception instead of throwing, so the subclass can send it down its own error path. On success
 * the subclass calls ParseDataReply; on failure, NotifyDataQueryError reports the exception
 * against each of the test weight properties. Decoded values reach the module either as diagnostic
 * property values or through its typed setters, and both paths end by logging diagnostic data.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public abstract class DspDataCommandHandler : ModuleCommandReplyHandler<DspModule>
	{
		/// <summary>
		/// Ten 4-byte floats at offsets 0 through 36, so a reply must be exactly 40 bytes; a
		/// shorter or longer packet is rejected.
		/// </summary>
		protected const int DataReplyLength = 40;

		protected DspDataCommandHandler(DspModule module) : base(module)
		{
		}

		/// <summary>
		/// Returns null when the packet is usable, otherwise the exception for the caller to
		/// handle; nothing is thrown. Null is checked first so the length test never touches a
		/// missing array. GetEmptyPacketError and GetInvalidPacketLengthError already log a
		/// warning, and the error line here logs the same message again.
		/// </summary>
		protected Exception ValidateData(byte[] data)
		{
			if (data == null)
			{
				var exp = GetEmptyPacketError(GetType().Name);
				Module.Logger.Error(exp.Message);
				return exp;
			}

			if (data.Length != DataReplyLength)
			{
				var exp = GetInvalidPacketLengthError(DataReplyLength, data, GetType().Name);
				Module.Logger.Error(exp.Message);
				return exp;
			}

			return null;
		}

		/// <summary>
		/// Reports one shared exception against each property name that ParseDataReply would fill,
		/// so each of them receives the failure rather than keeping a stale value.
		/// </summary>
		protected void NotifyDataQueryError(Exception exception)
		{
			Module.NotifyPropertyQueryError("TestWeightLoadCellVoltage", exception);
			Module.NotifyPropertyQueryError("TestWeightWeight", exception);
			Module.NotifyPropertyQueryError("TestWeightUncompensatedWeight", exception);
			Module.NotifyPropertyQueryError("DSPTestWeight", exception);
			Module.NotifyPropertyQueryError("TestWeightlopeAndMotionVoltage", exception);
			Module.NotifyPropertyQueryError("TestWeightQ", exception);
			Module.NotifyPropertyQueryError("TestWeightBoardTemperature", exception);
			Module.NotifyPropertyQueryError("TestWeightAccelerometerTemperature", exception);
			Module.NotifyPropertyQueryError("TestWeightystemVoltage", exception);
			Module.NotifyPropertyQueryError("TestWeightFiveVoltSupplyVoltage", exception);
		}

		/// <summary>
		/// Expects data already checked by ValidateData, so all ten 4-byte fields exist. Offset 4
		/// holds the uncompensated weight and offset 8 the compensated weight, which is the reverse
		/// of the order in which the properties are set below. Each float is widened to double.
		/// </summary>
		protected void ParseDataReply(byte[] data, bool isDiagnostic)
		{
			Module.Logger.Debug("Parsing dsp test weight data reply.");
			double diagnosticDspTestWeightLoadCellVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(0, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightUncompensatedWeight = EndianAwareBitConverter.ToSingle(data.SubArray(4, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightWeight = EndianAwareBitConverter.ToSingle(data.SubArray(8, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightDspTestWeight = EndianAwareBitConverter.ToSingle(data.SubArray(12, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightlopeAndMotionVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(16, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightQ = EndianAwareBitConverter.ToSingle(data.SubArray(20, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightBoardTemperature = EndianAwareBitConverter.ToSingle(data.SubArray(24, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightAccelerometerTemperature = EndianAwareBitConverter.ToSingle(data.SubArray(28, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightystemVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(32, 4), 0, Endianness.Little);
			double diagnosticDspTestWeightFiveVoltSupplyVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(36, 4), 0, Endianness.Little);

			// Diagnostic replies go through TrySetPropertyValue with the flag set, not through the
			// typed setters, and they leave HasTareWarning as it was.
			if (isDiagnostic)
			{
				Module.Logger.Debug("Setting dsp test weight values as diagnostic.");
				Module.TrySetPropertyValue("TestWeightLoadCellVoltage", diagnosticDspTestWeightLoadCellVoltage, true);
				Module.TrySetPropertyValue("TestWeightWeight", diagnosticDspTestWeightWeight, true);
				Module.TrySetPropertyValue("TestWeightUncompensatedWeight", diagnosticDspTestWeightUncompensatedWeight, true);
				Module.TrySetPropertyValue("TestWeightlopeAndMotionVoltage", diagnosticDspTestWeightlopeAndMotionVoltage, true);
				Module.TrySetPropertyValue("TestWeightQ", diagnosticDspTestWeightQ, true);
				Module.TrySetPropertyValue("TestWeightBoardTemperature", diagnosticDspTestWeightBoardTemperature, true);
				Module.TrySetPropertyValue("TestWeightAccelerometerTemperature", diagnosticDspTestWeightAccelerometerTemperature, true);
				Module.TrySetPropertyValue("TestWeightystemVoltage", diagnosticDspTestWeightystemVoltage, true);
				Module.TrySetPropertyValue("TestWeightFiveVoltSupplyVoltage", diagnosticDspTestWeightFiveVoltSupplyVoltage, true);
				Module.TrySetPropertyValue("DSPTestWeight", diagnosticDspTestWeightDspTestWeight, true);
				//Un-solicited by definition.  So we force logd iagnostics.
				Module.LogDiagnosticData();
				return;
			}
			Module.Logger.Debug("Setting dsp test weight values.");
			Module.TestWeightLoadCellVoltage = diagnosticDspTestWeightLoadCellVoltage;
			Module.TestWeightWeight = diagnosticDspTestWeightWeight;
			Module.TestWeightUncompensatedWeight = diagnosticDspTestWeightUncompensatedWeight;
			Module.TestWeightSlopeAndMotionVoltage = diagnosticDspTestWeightlopeAndMotionVoltage;
			Module.TestWeightQ = diagnosticDspTestWeightQ;
			Module.TestWeightBoardTemperature = diagnosticDspTestWeightBoardTemperature;
			Module.TestWeightAccelerometerTemperature = diagnosticDspTestWeightAccelerometerTemperature;
			Module.TestWeightSystemVoltage = diagnosticDspTestWeightystemVoltage;
			Module.TestWeightFiveVoltSupplyVoltage = diagnosticDspTestWeightFiveVoltSupplyVoltage;
			Module.TestWeight = diagnosticDspTestWeightDspTestWeight;
			// Only the non-diagnostic path clears the tare warning when a reading arrives.
			Module.HasTareWarning = false;
			Module.LogDiagnosticData();
		}
	}
}
