/*
 * Base for reply handlers bound to one device module of type T; it supplies the length checks and
 * exception builders that concrete handlers share. A subclass implements Parse and HandleError.
 * The ValidateData helpers call HandleError themselves on failure and return false, so Parse can
 * simply return. Each exception builder logs a warning and returns the exception without throwing
 * it, leaving the subclass to decide how the failure is reported and finalized.
 */
using System;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public abstract class ModuleCommandReplyHandler<T> : IModuleCommandReplyHandler where T : DeviceModule
	{
		protected ModuleCommandReplyHandler(T module)
		{
			Module = module;
		}
		/// <summary>
		/// Set once by the constructor; subclasses can read it but cannot replace it.
		/// </summary>
		protected internal T Module { get; private set; }

		protected InvalidPacketException GetEmptyPacketError(string method)
		{
			var error = new InvalidPacketException(string.Format(Resources.ModuleCommandReplyHandler_GetEmptyPacketError_The_data_packet_sent_to_the__0__s__1__method_was_empty_, Module.ModuleName, method));
			Module.Logger.Warn(error.Message, error);
			return error;
		}

		/// <summary>
		/// receivedData must not be null, because its length and hex dump go into the message; the
		/// shown validators check for null before calling this.
		/// </summary>
		protected InvalidPacketException GetInvalidPacketLengthError(int expectedLength, byte[] receivedData, string method)
		{
			var exceptionMessage = string.Format(Resources.ModuleCommandReplyHandler_GetInvalidPacketLengthError_The_data_packet_sent_to_the__0__s__1__method_was_invalid__, Module.ModuleName, method) +
								   string.Format(Resources.ModuleCommandReplyHandler_GetInvalidPacketLengthError_The_method_expected__0__bytes_but_received__1__bytes_, expectedLength, receivedData.Length) + "\r\t" +
								   Resources.ModuleCommandReplyHandler_GetInvalidPacketLengthError_Packet__ +
								   BitConverter.ToString(receivedData);
			var error = new InvalidPacketException(exceptionMessage);
			Module.Logger.Warn(error.Message, error);
			return error;
		}

		protected internal InvalidPacketException GetPacketError(string message, byte[] receivedData, string method)
		{
			var exceptionMessage = string.Format(Resources.ModuleCommandReplyHandler_GetPacketError_The_data_packet_sent_to_the__0__s__1__method_was_invalid__, Module.ModuleName, method) +
								   message + "\n\t" +
								   Resources.ModuleCommandReplyHandler_GetPacketError_Packet__ +
								   BitConverter.ToString(receivedData);
			var error = new InvalidPacketException(exceptionMessage);
			Module.Logger.Warn(error.Message, error);
			return error;
		}

		/// <summary>
		/// Static form for callers without a handler instance. It logs only when the module is a
		/// DeviceModule; otherwise it just returns the exception.
		/// </summary>
		protected internal static InvalidPacketException GetPacketError(IDeviceModule module, string message, byte[] receivedData, string method)
		{
			var exceptionMessage = string.Format(Resources.ModuleCommandReplyHandler_GetPacketError_The_data_packet_sent_to_the__0__s__1__method_was_invalid__, module.ModuleName, method) +
								   message + "\n\t" +
								   Resources.ModuleCommandReplyHandler_GetPacketError_Packet__ +
								   BitConverter.ToString(receivedData);
			var error = new InvalidPacketException(exceptionMessage);
			var deviceModule = module as DeviceModule;
			if (deviceModule != null)
			{
				deviceModule.Logger.Warn(error.Message, error);
			}
			return error;
		}

		public abstract bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer);

		protected bool ValidateDataExactLength(byte[] data, int expectedLength, IModuleCommandFinalizer commandFinalizer)
		{
			// The ?? stops at the first failure, so the length check only runs on a non-null
			// array.
			var exp = ValidatePacketNotNull(data) ??
					  ValidatePacketLength(data, expectedLength);

			if (exp != null)
			{
				HandleError(exp, commandFinalizer);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Works like ValidateDataExactLength, but accepts any packet at least expectedLength long
		/// and leaves the extra bytes to the subclass.
		/// </summary>
		protected bool ValidateDataMinimumLength(byte[] data, int expectedLength, IModuleCommandFinalizer commandFinalizer)
		{
			var exp = ValidatePacketNotNull(data) ??
					  ValidatePacketLength(data, expectedLength, true);

			if (exp != null)
			{
				HandleError(exp, commandFinalizer);
				return false;
			}
			return true;
		}

		public abstract bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer);

		/// <summary>
		/// Returns null when the length is acceptable. With minimum set, data shorter than
		/// expectedLength fails; otherwise any other length fails, for example 34 bytes when 33 are
		/// expected. data must not be null.
		/// </summary>
		protected Exception ValidatePacketLength(byte[] data, int expectedLength, bool minimum = false)

		{
			if (minimum)
			{
				if (data.Length < expectedLength)
				{
					var exp = GetInvalidPacketLengthError(expectedLength, data, GetType().Name);
					Module.Logger.Error(exp.Message);
					return exp;
				}
			}
			else
			{
				if (data.Length != expectedLength)
				{
					var exp = GetInvalidPacketLengthError(expectedLength, data, GetType().Name);
					Module.Logger.Error(exp.Message);
					return exp;
				}
			}
			return null;
		}

		/// <summary>
		/// Logs the message as an error after GetEmptyPacketError has already logged it as a
		/// warning, so an empty packet appears twice in the log.
		/// </summary>
		protected Exception ValidatePacketNotNull(byte[] data)
		{
			if (data == null)
			{
				var exp = GetEmptyPacketError(GetType().Name);
				Module.Logger.Error(exp.Message);
				return exp;
			}
			return null;
		}
	}
}
