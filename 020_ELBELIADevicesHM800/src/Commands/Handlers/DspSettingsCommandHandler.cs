/*
 * Decodes DSP test weight settings replies into module properties and reports whether they
 * succeeded or failed. Each instance serves one command key, set in the constructor. That key
 * decides which property notifications an error produces and which command is finalized. Command
 * 59 is finalized at once on an empty packet. Any other reply must be at least 36 bytes; it is
 * decoded, its properties are reported as saved, and the command is finalized.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class DspSettingsCommandHandler : ModuleCommandReplyHandler<DspModule>
	{
		private const int SettingReplyLength = 36;

		private readonly int _command;

		public DspSettingsCommandHandler(int command, DspModule module) : base(module)
		{
			_command = command;
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			// The error is transformed once, and that one object is used for the notifications and
			// for Finalize. Keys 55 and 57 report query errors, key 59 reports setting errors
			// without the exception, and any other key is only finalized.
			var transformedException = commandFinalizer.TransformException(_command, error);
			if (_command == 57 || _command == 55)
			{
				NotifySettingError(transformedException);
			}
			if (_command == 59)
			{
				NotifySettingStoreError();
			}
			commandFinalizer.Finalize(_command, transformedException);
			return true;
		}

		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			// An empty but non-null packet counts as success only for key 59; for any other key it
			// fails the length check below.
			if (_command == 59 && data != null && data.Length == 0)
			{
				commandFinalizer.Finalize(_command);
				return true;
			}

			// On a null or short packet, HandleError has already finalized the command with the
			// error, so this only returns false.
			if (!ValidateDataMinimumLength(data, SettingReplyLength, commandFinalizer))
			{
				return false;
			}
 
			try
			{
				ParseSettingsReply(data);
				NotifySettingsSaved();
				commandFinalizer.Finalize(_command);
			}
			catch (Exception ex)
			{
				// A decoding or notification failure is logged and then handled like a device
				// error, so the command is still finalized, this time with the exception.
				Module.Logger.Error(ex.Message, ex);
				HandleError(ex, commandFinalizer);
			}
			return true;
		}

		private void NotifySettingError(Exception exception)
		{
			Module.NotifyPropertyQueryError("TestWeightCupVolume", exception);
			Module.NotifyPropertyQueryError("TestWeightLoadCellCoefficient", exception);
			Module.NotifyPropertyQueryError("TestWeightSlopeAndMotionCompensationEnabled", exception);
			Module.NotifyPropertyQueryError("TestWeightLoadCellTareVoltage", exception);
			//Workaround b/c there is no slope and motion tare voltage currently.  Doesn't hurt and fixes the ui.
			Module.NotifyPropertyQueryError("TestWeightQTare", exception);
		}

		private void NotifySettingStoreError()
		{
			Module.NotifyPropertySettingError("TestWeightCupVolume");
			Module.NotifyPropertySettingError("TestWeightLoadCellCoefficient");
			Module.NotifyPropertySettingError("TestWeightQ");
			Module.NotifyPropertySettingError("TestWeightLoadCellTareVoltage");
			Module.NotifyPropertySettingError("TestWeightQTare");
		}

		private void NotifySettingsSaved()
		{
			Module.NotifyPropertySettingSaved("TestWeightCupVolume");
			Module.NotifyPropertySettingSaved("TestWeightLoadCellCoefficient");
			Module.NotifyPropertySettingSaved("TestWeightQ");
			Module.NotifyPropertySettingSaved("TestWeightLoadCellTareVoltage");
			Module.NotifyPropertySettingSaved("TestWeightQTare");
		}

		/// <summary>
		/// Values are little-endian: floats at offsets 0, 4, 8, 26 and 30 and a 16-bit word at 34,
		/// so the last field ends exactly at byte 36. Bytes 12 to 25 are not read.
		/// </summary>
		private void ParseSettingsReply(byte[] data)
		{
			double cupVolume = EndianAwareBitConverter.ToSingle(data.SubArray(0, 4), 0, Endianness.Little);
			double loadCellCoefficient = EndianAwareBitConverter.ToSingle(data.SubArray(4, 4), 0, Endianness.Little);
			double slopeAndMotionCompensationEnabled = EndianAwareBitConverter.ToSingle(data.SubArray(8, 4), 0, Endianness.Little);
			double tareVoltage = EndianAwareBitConverter.ToSingle(data.SubArray(26, 4), 0, Endianness.Little);
			double qTary = EndianAwareBitConverter.ToSingle(data.SubArray(30, 4), 0, Endianness.Little);
			double tareWarning = EndianAwareBitConverter.ToUInt16(data.SubArray(34, 2), 0, Endianness.Little);

			Module.TestWeightCupVolume = cupVolume;
			Module.TestWeightLoadCellCoefficient = loadCellCoefficient;
			// The flag arrives as a float: 1.0 becomes true, while 0.0 or any negative value
			// becomes false.
			Module.TestWeightSlopeAndMotionCompensationEnabled = slopeAndMotionCompensationEnabled > 0;
			Module.TestWeightLoadCellTareVoltage = tareVoltage;
			Module.TestWeightTareWarning = tareWarning;
			Module.TestWeightQTare = qTary;
		}
	}
}
