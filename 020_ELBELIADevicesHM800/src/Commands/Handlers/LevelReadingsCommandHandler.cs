/*
 * Decodes analog module level readings for two command keys, a plain reading request and a level
 * detect threshold; the constructor rejects any other key. A reply holds big-endian 16-bit
 * readings for left and right, plus an optional second right channel. For the threshold key, the
 * readings also raise a tripped event unless they mark an abort or a cancel. Every reply that
 * passes the length check and parses without error finalizes the command.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class LevelReadingsCommandHandler : ModuleCommandReplyHandler<AnalogModule>
	{
		private readonly int _commandKey;

		public LevelReadingsCommandHandler(AnalogModule module, int commandKey) : base(module)
		{
			_commandKey = commandKey;
			if (_commandKey != (int)AnalogCommandKey.RetrieveLevelReadings && _commandKey != (int)AnalogCommandKey.SetLevelDetectThreshold)
			{
				throw new InvalidOperationException(string.Format(Resources.LevelReadingsCommandHandler_LevelReadingsCommandHandler_Unsupported_Level_Readings_command_key__0___Only__1__and__2__are_valid_, commandKey, (int)AnalogCommandKey.RetrieveLevelReadings, (int)AnalogCommandKey.SetLevelDetectThreshold));
			}
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			var cmd = _commandKey;
			var transformedException = commandFinalizer.TransformException(cmd, error);
			Module.NotifyPropertyQueryError("LeftLevelReading", transformedException);
			Module.NotifyPropertyQueryError("RightLevelReading", transformedException);
			if (Module.HasProperty("Right2LevelReading"))
				Module.NotifyPropertyQueryError("Right2LevelReading", transformedException);

			commandFinalizer.Finalize(cmd, transformedException);
			return true;
		}

		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			if (!ValidateDataMinimumLength(data, 4, commandFinalizer))
			{
				return false;
			}

			var cmd = _commandKey;
			try
			{
				int left = -1;
				int right = -1;
				int right2 = 0;

				// Example: bytes 01 F4 00 64 give left 500 and right 100. With only four or five
				// bytes, right2 stays 0.
				left = EndianAwareBitConverter.ToUInt16(data.SubArray(0, 2), 0, Endianness.Big);
				right = EndianAwareBitConverter.ToUInt16(data.SubArray(2, 2), 0, Endianness.Big);
				if (data.Length >= 6)
					right2 = EndianAwareBitConverter.ToUInt16(data.SubArray(4, 2), 0, Endianness.Big);
				if (_commandKey == (int)AnalogCommandKey.SetLevelDetectThreshold)
				{
					// A zero in either channel is logged as an abort, and 65535 as a cancel.
					// Neither case updates the readings or raises the event, but both still reach
					// the finalize call below.
					if (left == 0 || right == 0)
					{
						Module.Logger.InfoFormatted("Level detect aborted with bytes {0}", BitConverter.ToString(data));
					}
					else if (left == 65535 || right == 65535)
					{
						Module.Logger.InfoFormatted("Level detect cancelled with bytes {0}", BitConverter.ToString(data));
					}
					else
					{
						Module.LeftLevelReading = left;
						Module.RightLevelReading = right;
						Module.Right2LevelReading = right2;

						// Each threshold handed to the event is a threshold value plus a tare
						// value, both read from the module at this moment.
						var args = new LevelDetectEventArgs(left, right, right2, Module.LeftLevelThreshold + Module.LeftLevelTare, Module.RightLevelThreshold + Module.RightLevelTare, Module.RightLevelThreshold + Module.Right2LevelTare);
						Module.RaiseLevelDetectTripped(args);
					}
				}
				else
				{
					//Level Readings wasn't requested by level control.
					Module.LeftLevelReading = left;
					Module.RightLevelReading = right;
					Module.Right2LevelReading = right2;
				}

				commandFinalizer.Finalize(cmd);
			}
			catch (Exception ex)
			{
				// The command is finalized with the error first, and then the exception still
				// propagates to the caller.
				HandleError(ex, commandFinalizer);
				throw;
			}

			return true;
		}
	}
}
