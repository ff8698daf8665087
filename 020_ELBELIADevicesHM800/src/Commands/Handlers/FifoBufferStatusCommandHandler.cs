/*
 * Reads the CAN converter's FIFO buffer status: Size, Max and Current values for the transmit and
 * receive buffers of the CAN, USB and RS232 links. Parse requires exactly 33 bytes, copies each
 * field into its module property and then finalizes GetFifoStatus. HandleError instead reports the
 * transformed exception against all eighteen properties and finalizes the same key with it.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
	public class FifoBufferStatusCommandHandler : ModuleCommandReplyHandler<CANConverterModule>
	{
		public FifoBufferStatusCommandHandler(CANConverterModule module)
			: base(module)
		{
		}

		public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
		{
			// The exception is transformed once, so every property notification and the final
			// Finalize call carry the same object.
			var transformedException = commandFinalizer.TransformException((int)CANConverterCommandKey.GetFifoStatus, error);

			Module.NotifyPropertyQueryError("CANTransmitBufferSize", transformedException);
			Module.NotifyPropertyQueryError("CANTransmitBufferMax", transformedException);
			Module.NotifyPropertyQueryError("CANTransmitBufferCurrent", transformedException);

			Module.NotifyPropertyQueryError("CANRecieveBufferSize", transformedException);
			Module.NotifyPropertyQueryError("CANRecieveBufferMax", transformedException);
			Module.NotifyPropertyQueryError("CANRecieveBufferCurrent", transformedException);

			Module.NotifyPropertyQueryError("USBTransmitBufferSize", transformedException);
			Module.NotifyPropertyQueryError("USBTransmitBufferMax", transformedException);
			Module.NotifyPropertyQueryError("USBTransmitBufferCurrent", transformedException);

			Module.NotifyPropertyQueryError("USBRecieveBufferSize", transformedException);
			Module.NotifyPropertyQueryError("USBRecieveBufferMax", transformedException);
			Module.NotifyPropertyQueryError("USBRecieveBufferCurrent", transformedException);

			Module.NotifyPropertyQueryError("RS232TransmitBufferSize", transformedException);
			Module.NotifyPropertyQueryError("RS232TransmitBufferMax", transformedException);
			Module.NotifyPropertyQueryError("RS232TransmitBufferCurrent", transformedException);

			Module.NotifyPropertyQueryError("RS232RecieveBufferSize", transformedException);
			Module.NotifyPropertyQueryError("RS232RecieveBufferMax", transformedException);
			Module.NotifyPropertyQueryError("RS232RecieveBufferCurrent", transformedException);

			commandFinalizer.Finalize((int)CANConverterCommandKey.GetFifoStatus, transformedException);
			return true;
		}


		public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
		{
			// A null or wrongly sized packet has already been passed to HandleError, which
			// finalizes the command with the failure, so this only returns false.
			if (!ValidateDataExactLength(data, 33, commandFinalizer))
			{
				return false;
			}

			// The six CAN fields are single bytes at offsets 0 to 5, so their values range only
			// from 0 to 255.
			Module.CANTransmitBufferSize = data[0];
			Module.CANTransmitBufferMax = data[1];
			Module.CANTransmitBufferCurrent = data[2];
		
			Module.CANRecieveBufferSize = data[3];
			Module.CANRecieveBufferMax = data[4];
			Module.CANRecieveBufferCurrent = data[5];

			// From here on, each field is a 16-bit big-endian word placed two bytes apart, from
			// offset 6 to offset 29. For example, bytes 01 00 at offsets 6 and 7 give a USB
			// transmit size of 256. Bytes 30 to 32 are not read.
			Module.USBTransmitBufferSize = EndianAwareBitConverter.ToUInt16(data, 6, Endianness.Big);
			Module.USBTransmitBufferMax = EndianAwareBitConverter.ToUInt16(data, 8, Endianness.Big);
			Module.USBTransmitBufferCurrent = EndianAwareBitConverter.ToUInt16(data, 10, Endianness.Big);
		
			Module.USBRecieveBufferSize = EndianAwareBitConverter.ToUInt16(data, 12, Endianness.Big);
			Module.USBRecieveBufferMax = EndianAwareBitConverter.ToUInt16(data, 14, Endianness.Big);
			Module.USBRecieveBufferCurrent = EndianAwareBitConverter.ToUInt16(data, 16, Endianness.Big);

			Module.RS232TransmitBufferSize = EndianAwareBitConverter.ToUInt16(data, 18, Endianness.Big);
			Module.RS232TransmitBufferMax = EndianAwareBitConverter.ToUInt16(data, 20, Endianness.Big);
			Module.RS232TransmitBufferCurrent = EndianAwareBitConverter.ToUInt16(data, 22, Endianness.Big);

			Module.RS232RecieveBufferSize = EndianAwareBitConverter.ToUInt16(data, 24, Endianness.Big);
			Module.RS232RecieveBufferMax = EndianAwareBitConverter.ToUInt16(data, 26, Endianness.Big);
			Module.RS232RecieveBufferCurrent = EndianAwareBitConverter.ToUInt16(data, 28, Endianness.Big);

			// The command is finalized only after all eighteen properties have been set.
			commandFinalizer.Finalize((int)CANConverterCommandKey.GetFifoStatus);
			return true;
		}
	}
}
