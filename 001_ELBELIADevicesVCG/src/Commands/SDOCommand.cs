/*
 * Base for commands that read and write CANopen SDO objects on the node given by
 * SdoReceiverNodeId, across one or more SDO indexes. Outgoing reads and writes resolve the index
 * and encode typed values as up to four little-endian bytes. They then record PendingSdoSubIndex
 * and pass a request from CanData.CreateSdoRequest to Send. Incoming frames go through
 * ProcessReply, which drops traffic that is not an SDO frame for this node and index, completes
 * pending writes on write success, and turns abort replies into logged messages and a failed
 * command. Every other reply goes to the derived ProcessSdoReply. PendingSdoSubIndex links
 * outgoing and incoming sides and is cleared whenever CompleteCommand runs.
 */
using ELBELIA.Devices.Commands;
using System;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public abstract class SDOCommand : VCGCommand
	{
		#region Fields
		/// <summary>
		/// When true, a write success that arrives with no pending command triggers a read of the
		/// same sub-index, so the local value follows a write this command did not issue.
		/// </summary>
		public bool SyncWithGrainGageAfterThirdPartyUpdate;
		#endregion

		#region Constructors

		protected SDOCommand(short[] sdoIndex, int commandKey, IVCGCommunication grainGageDevice)
			: base(commandKey, grainGageDevice)
		{
			SDOIndexes = sdoIndex;
		}

		#endregion

		#region Properties


		/// <summary>
		/// This node id both addresses outgoing requests and filters replies by sender or receiver;
		/// override it to reach a node other than ReceiverNodeId.
		/// </summary>
		protected virtual byte SdoReceiverNodeId => ReceiverNodeId;


		/// <summary>
		/// Indexes this command owns: replies for other indexes are ignored, and Read and Write
		/// throw for any index not listed here.
		/// </summary>
		protected internal short[] SDOIndexes { get; }




		protected internal override CanData SendData => LastSent;

		protected override CanCommandType Type => CanCommandType.SDO;
		#endregion

		#region Protected Functional Methods

		public override bool IsHandler => true;

		/// <summary>
		/// The filters run in a fixed order; a frame that is not CANopen, not SDO, or does not
		/// involve this node ends processing without setting args.Handled.
		/// </summary>
		protected internal override void ProcessReply(CanDataReceivedEventArgs args)
		{
			var data = args.Data;

			if (!data.IsCanOpen)
			{
				return;
			}

			// if it is an SDO  message
			if (data.PacketType != PacketType.SDO)
			{
				return;
			}

			// if the node addressed is not the address of the GrainGage, ignore it.
			if (data.Sender != SdoReceiverNodeId &&
				data.Receiver != SdoReceiverNodeId)
			{
				return;
			}


			// This runs before the index filter, so while a command is pending, an abort for index
			// 0x1000 still reaches error handling even if that index is not in SDOIndexes.
			if (data.CommandSpecifier == CanOpenSdoCommandSpecifiers.Error && IsPending)
			{
				if (data.Index == 0x1000)
				{
					HandleSdoErrorAsync(args.Data);
					return;
				}
			}


			// this packet is irrelevant
			if (!SDOIndexes.Contains(data.Index))
			{
				return;
			}


			// A reply with no pending command is only logged; processing continues, so write
			// successes can still trigger a resync and the derived class still sees reads.
			if (!IsPending)
			{
				Logger.Debug(
					$"{Name} received SDO response {data.Index:X2}:{data.SubIndex:X} {data.CommandSpecifier}  but was not pending. Received: {data}");
			}

			if (data.CommandSpecifier == CanOpenSdoCommandSpecifiers.WriteSuccess)
			{
				// Write acknowledgements are settled here and never reach ProcessSdoReply.
				CompleteSdoWriteCommand(args);
				return;
			}

			// handle aborted
			else if (data.CommandSpecifier == CanOpenSdoCommandSpecifiers.Error)
			{
				// prevent the next handler from doing anything with this one.
				args.Handled = true;
				// The error handling is started and ProcessReply returns at once, before the
				// command has been failed.
				HandleSdoErrorAsync(data);
				return;
			}


			// The derived class handles read responses and any other specifiers, and it may
			// complete the command itself.
			ProcessSdoReply(args);


			// If the derived class completed the command, IsPending is now false and nothing
			// remains to do.
			if (!IsPending)
			{
				return;
			}


			// if the response from the derived class did not complete the command
			if (!PendingSdoSubIndex.HasValue || (PendingSdoSubIndex == args.Data.SubIndex &&
				LastSent?.Index == args.Data.Index))
			{
				// Auto-completes when no sub-index was recorded, or when the reply matches both
				// the recorded sub-index and LastSent's index. Example: after a read of 0x2001:03,
				// a reply 0x2001:03 completes it, while 0x2001:04 falls to the else branch and the
				// command stays pending.
				Logger.Warn($"SDO {data.Index:X2} was processed but not completed by derived class {Name}. Auto completing pending command.");
				CompleteCommand();
			}

			// if the incoming sub index does not match, 
			else
			{
				// A mismatched reply is logged only when the derived class marked it handled.
				if (args.Handled)
				{
					Logger.Debug(
						$"{Name} handled {args.Data.Index:X2}:{args.Data.SubIndex:X2} but did not complete pending command {LastSent?.Index:X2}:{PendingSdoSubIndex:X2}.");
				}
			}
		}

		/// <summary>
		/// Completes write command, raising the CommandCompleted event 
		/// </summary>
		/// <param name="args"></param>
		protected virtual void CompleteSdoWriteCommand(CanDataReceivedEventArgs args)
		{
			if (IsPending)
			{
				// A null PendingSdoSubIndex counts as a match; a mismatch leaves the command
				// pending and the frame unhandled.
				if (PendingSdoSubIndex == null || PendingSdoSubIndex == args.Data.SubIndex)
				{
					args.Handled = true;
					CompleteCommand();
				}
				else
				{
					Logger.Warn(string.Format(
						"{0} was not completed because the incoming command reply ({1:X2}) did not match the outgoing sub index {2:X2}",
						Name, args.Data.SubIndex, PendingSdoSubIndex));
				}
			}
			
			else
			{
				Logger.Debug($"{Name} did not have pending command when write success received");

				if (SyncWithGrainGageAfterThirdPartyUpdate)
				{
					Logger.Debug($"{Name} may have been updated by third pary, syncing Melbevo with GrainGage");

					// Read is called without an SDO index, so it uses the command's only index and
					// throws InvalidOperationException when several are registered.
					Read(args.Data.SubIndex);
				}
			}
		}


		protected override Task CompleteCommand(Exception ex, bool synchronous = false)
		{
			// The recorded sub-index is cleared before the base completes, so a later reply is not
			// matched against the finished request.
			PendingSdoSubIndex = null;

			return base.CompleteCommand(ex, synchronous);
		}

		/// <summary>
		/// Overridable entry point for aborts; by default it runs the logging overload below.
		/// </summary>
		protected virtual Task HandleSdoErrorAsync(CanData data)
		{
			return HandleSdoError(data);
		}

		protected virtual async Task HandleSdoError(CanData data)
		{
			Logger.WarnFormatted(
				$"Command handler {Name}({SdoReceiverNodeId:X2}) for command {PendingCommandName} detected an SDO error {data.CommandSpecifier}");


			// Passes no related properties, so only the pending command is failed; a caller that
			// knows its properties can call the longer overload with them.
			await HandleSdoError(data, CommandKey, Logger);
		}

		/// <summary>
		/// Returns true when a pending command was failed and false when the abort was only logged.
		/// Messages go to the logger argument, while the pending-command warning uses the instance
		/// Logger.
		/// </summary>
		protected async Task<bool> HandleSdoError(CanData data, int commandKey, IDeviceLogger logger,
			params DeviceProperty[] relatedProperties)
		{
			const Endianness littleEndian = Endianness.LittleEndian;

			// The abort code is the first four data bytes read little-endian: bytes 11 22 33 44
			// give 0x44332211.
			var errorClass = EndianAwareBitConverter.ToInt32(data.Data, 0, littleEndian);

			logger.ErrorFormatted("Received an SDO error condition message: {0:X8}", errorClass);


			string errorMessageFmt = string.Format(Resources.SDOCommand_HandleSdoError_An_error_occurred_for_command_index__0_X2___1_X_,
				data.Index, data.SubIndex);

			string message;


			// Known codes, including the VCG.SdoBadParameter and VCG.SdoBadSubIndex constants, map
			// to localized resource text; any other code is formatted into the unknown-code
			// message.
			switch (errorClass)
			{
				case 0x05040000:
				{
					message = Resources.SDOCommand_HandleSdoError_SDO_protocol_timed_out;
					break;
				}

				case VCG.SdoBadParameter:
				{
					message = Resources.SDOCommand_HandleSdoError_General_parmameter_incompatibility;
					break;
				}

				case 0x05040001:
				{
					message = Resources.SDOCommand_HandleSdoError_Client__server_command_specifier_not_valid_or_unknown_;
					break;
				}

				case 0x05040005:
				{
					message = Resources.SDOCommand_HandleSdoError_Out_of_memory_;
					break;
				}

				case 0x06010000:
				{
					message = Resources.SDOCommand_HandleSdoError_Unsupported_access_to_an_object_;
					break;
				}

				case 0x06010001:
				{
					message = Resources.SDOCommand_HandleSdoError_Attempt_to_read_a_write_only_object_;
					break;
				}

				case 0x06010002:
				{
					message = Resources.SDOCommand_HandleSdoError_Attempt_to_write_a_read_only_object_;
					break;
				}

				case 0x06020000:
				{
					message = Resources.SDOCommand_HandleSdoError_Object_does_not_exist_in_the_object_dictionary_;
					break;
				}

				case 0x06040047:
				{
					message = Resources.SDOCommand_HandleSdoError_General_internal_incompatibility_in_the_device_;
					break;
				}

				case 0x06060000:
				{
					message = Resources.SDOCommand_HandleSdoError_Access_failed_due_to_a_hardware_error_;
					break;
				}

				case 0x06070010:
				{
					message = Resources.SDOCommand_HandleSdoError_Data_type_does_not_match__length_of_service_parameter_does_not_match;
					break;
				}

				case 0x06070012:
				{
					message = Resources.SDOCommand_HandleSdoError_Data_type_does_not_match__length_of_service_parameter_too_high;
					break;
				}

				case 0x06070013:
				{
					message = Resources.SDOCommand_HandleSdoError_Data_type_does_not_match__length_of_service_parameter_too_low;
					break;
				}

				case VCG.SdoBadSubIndex:
				{
					message = Resources.SDOCommand_HandleSdoError_Sub_index_does_not_exist_;
					break;
				}

				case 0x06090030:
				{
					message = Resources.SDOCommand_HandleSdoError_Invalid_value_for_parameter__download_only__;
					break;
				}

				default:
				{
					message = string.Format(Resources.SDOCommand_HandleSdoError_Unknown_SDO_error_code__0_X2_, errorClass);
					break;
				}
			}

			// The final text is the index:sub-index header line followed by the specific message.
			errorMessageFmt += Environment.NewLine + message;


			logger.Error(errorMessageFmt);


			// With no pending command, the abort is only logged and nothing is failed.
			if (IsPending)
			{
				Logger.Warn($"Failing the pending SDO command '{PendingCommandName} {SdoReceiverNodeId:X2}");

				var exception = new DeviceCommandException(errorMessageFmt);

				// The params array is empty when no properties are passed, and the null check
				// covers a caller passing null. Each property gets a query error and a setting
				// error before the command fails.
				if (relatedProperties != null)
				{
					foreach (var property in relatedProperties)
					{
						property.RaiseQueryError(exception);
						property.RaiseSettingError();
					}
				}


				await FailCommand(exception);

				return true;
			}

			return false;
		}


		protected abstract void ProcessSdoReply(CanDataReceivedEventArgs args);


		protected async Task<IDeviceCommandResult> ReadAsync(byte subIndex)
		{
			// Starts the read and hands its result to WaitAsync with true and 5000; the generic
			// layer's ReadAsync calls this after its enum check.
			return await WaitAsync(Read(subIndex), true, 5000);
		}

		/// <summary>
		/// Index resolution: with no index given and exactly one registered, that one is used; a
		/// given index must be in SDOIndexes; with no index given and several registered, it
		/// throws. Example: with SDOIndexes {0x2001, 0x2002}, no index throws, 0x2002 reads, and
		/// 0x3000 throws.
		/// </summary>
		protected DeviceCommandResult Read(byte subIndex, short? sdoIndex = null)
		{
			if (sdoIndex == null && SDOIndexes.Length == 1)
			{
				sdoIndex = SDOIndexes.First();
			}

			if (sdoIndex != null && !SDOIndexes.Contains(sdoIndex.Value))
			{
				throw new InvalidOperationException($"Sdo index {sdoIndex:X2} was not registered with the command");
			}

			if (sdoIndex != null)
			{
				return ExecuteSdoRead(sdoIndex.Value, subIndex);
			}

			throw new InvalidOperationException("SDO index must be specified");
		}




		protected async Task<IDeviceCommandResult> WriteAsync(byte subIndex, byte[] data)
		{
			// Same wait as ReadAsync, for a raw byte payload.
			return await WaitAsync(Write(subIndex, data), true, 5000);
		}

		/// <summary>
		/// Same index resolution as Read, with the timeout passed on to ExecuteSdoWrite.
		/// </summary>
		protected internal DeviceCommandResult Write(byte subIndex, byte[] data, int? timeout = null, short? sdoIndex = null)
		{
			if (sdoIndex == null && SDOIndexes.Length == 1)
			{
				sdoIndex = SDOIndexes.First();
			}

			if (sdoIndex != null && !SDOIndexes.Contains(sdoIndex.Value))
			{
				throw new InvalidOperationException($"Sdo index {sdoIndex:X2} was not registered with the command");
			}

			if (sdoIndex != null)
			{
				return ExecuteSdoWrite(sdoIndex.Value, subIndex, data, timeout);
			}

			throw new InvalidOperationException("SDO index must be specified");
		}

		protected DeviceCommandResult Write<TSetting>(DeviceSetting<TSetting> setting, byte subIndex, short? sdoIndex = null) where TSetting : struct
		{
			return Write(setting.Value, subIndex, sdoIndex);
		}


		/// <summary>
		/// Encodes the value as little-endian bytes chosen by its type, then sends it through the
		/// raw Write. A double is narrowed to a four-byte single, so 0.1 loses precision. Int,
		/// short, long, byte and enum values go out as a four-byte Int32, and a long outside Int32
		/// range throws OverflowException. Other types, such as uint, ushort or decimal, throw
		/// NotSupportedException.
		/// </summary>
		protected DeviceCommandResult Write<TSetting>(TSetting value, byte subIndexByte, short? sdoIndex = null, int? timeout = null) where TSetting : struct
		{
			byte[] bytes;


			var type = typeof(TSetting);


			if (type == typeof(float) || type == typeof(double))
			{
				bytes = EndianAwareBitConverter.GetBytes(Convert.ToSingle(value), Endianness.LittleEndian);
			}
			else if (type == typeof(int) || type == typeof(short) || type == typeof(long) || type == typeof(byte))
			{
				bytes = EndianAwareBitConverter.GetBytes(Convert.ToInt32(value), Endianness.LittleEndian);
			}
			else if (type == typeof(bool))
			{
				bytes = EndianAwareBitConverter.GetBytes(Convert.ToBoolean(value), Endianness.LittleEndian);
			}
			else if (type.IsEnum)
			{
				Logger.Debug(string.Format("Assuming 32 bit integer conversion for {0} with value {1}", type, value));
				bytes = EndianAwareBitConverter.GetBytes(Convert.ToInt32(value), Endianness.LittleEndian);
			}
			else
			{
				throw new NotSupportedException(string.Format("Unsupported data type {0}", type));
			}

			// Caps the payload at four bytes; a longer encoding throws InvalidOperationException.
			if (bytes.Length > 4)
			{
				throw new InvalidOperationException();
			}


			return Write(subIndexByte, bytes, timeout, sdoIndex);
		}



		/// <summary>
		/// Builds a read request (false) for this node and records the sub-index that reply
		/// matching compares against. It then sets the pending name, replacing any name a caller
		/// set before, and sends.
		/// </summary>
		protected virtual DeviceCommandResult ExecuteSdoRead(short sdoIndex, byte subIndex, byte[] data = null,
			int? timeout = null)
		{
			var sdo = CanData.CreateSdoRequest(false, sdoIndex, subIndex, data, SdoReceiverNodeId);

			PendingSdoSubIndex = subIndex;

			PendingCommandName = string.Format("SDO Read {0:X2}:{1:X2}", sdoIndex, subIndex);

			return Send(false, Type, sdo, timeout);
		}


		/// <summary>
		/// Same as the read path, with the write flag set and the data carried in the request.
		/// </summary>
		protected virtual DeviceCommandResult ExecuteSdoWrite(short sdoIndex, byte subIndex, byte[] data,
			int? timeout = null)
		{
			var sdo = CanData.CreateSdoRequest(true, sdoIndex, subIndex, data, SdoReceiverNodeId);

			PendingSdoSubIndex = subIndex;

			PendingCommandName = string.Format("SDO Write {0:X2}:{1:X2}", sdoIndex, subIndex);

			return Send(false, Type, sdo, timeout);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Set by each request and cleared in CompleteCommand; null means replies are not matched
		/// by sub-index.
		/// </summary>
		protected byte? PendingSdoSubIndex { get; set; }
		#endregion
	}
}
