/*
 * Decodes a 26-byte raw-data reply into a RawDspData snapshot, stores it on the module under
 * "RawData" and finalizes the AnalogRawDataRequest command. This only happens when the module is a
 * DspModule and the packet's last byte is 7. Packets of any other length go to HandleError, while
 * one-byte packets are accepted and ignored. HandleError acts only for DSP modules: it reports the
 * error as a query error on "RawData" and then finalizes the request with that same error.
 */
using System;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class AnalogReadingsCommandHandler : ModuleCommandReplyHandler<AnalogModule>
    {
        public AnalogReadingsCommandHandler(AnalogModule module) : base(module)
        {
        }

        /// <summary>
        /// For a module that is not a DspModule the error is absorbed by returning true, and no
        /// command is finalized.
        /// </summary>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            if (!(Module is DspModule)) return true;

            // The error is transformed once so that property listeners and the finalizer both
            // receive the same exception.
            var finalizeError = commandFinalizer.TransformException(CommandKeys.AnalogRawDataRequest, error);
            Module.NotifyPropertyQueryError("RawData", finalizeError);
            commandFinalizer.Finalize(CommandKeys.AnalogRawDataRequest, finalizeError);
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // A0 32 4B 02 6E 0D 94 0C FD 0C 71 31 7C 31 53 2A FE 2A 01%5 01%7 01%9 00%11 00%13 00%15 06%23 07%25
            byte checkCommand;
            // The command byte is the only byte of a one-byte packet, or the last byte (index 25)
            // of a full 26-byte packet.
            switch (data.Length)
            {
                case 1:
                    checkCommand = data[0];
                    break;

                case 26:
                    checkCommand = data[25];
                    break;

                default:
                    // Any other length is reported as a packet error, but the reply is still
                    // claimed as handled by returning true.
                    HandleError(GetInvalidPacketLengthError(25, data, GetType().Name), commandFinalizer);
                    return true;
            }
            //// checkCommand == 2 is the response for switching in/out of operational mode and from NormalToDiagnostic
            if (checkCommand != 7 || data.Length != 26 || !(Module is DspModule)) return true;

            // Only a 26-byte packet from a DspModule whose command byte is 7 gets here, so the
            // cast cannot fail.
            var module = (DspModule) Module;
            // Bytes 0-19 hold ten little-endian 16-bit values and bytes 20-24 hold single-byte
            // values. Byte 25 is the command byte and is not stored. For example, bytes 0x34 0x12
            // at offset 0 give Lc1 = 0x1234.
            var rawData = new RawDspData();
            // 0-1
            rawData.Lc1 = EndianAwareBitConverter.ToUInt16(data, 0, Endianness.Little);
            // 2-3
            rawData.Lc2 = EndianAwareBitConverter.ToUInt16(data, 2, Endianness.Little);
            // 4-5
            rawData.Lc3 = EndianAwareBitConverter.ToUInt16(data, 4, Endianness.Little);
            // 6-7
            rawData.Lc4 = EndianAwareBitConverter.ToUInt16(data, 6, Endianness.Little);
            // 8-9
            rawData.AccX = EndianAwareBitConverter.ToUInt16(data, 8, Endianness.Little);
            // 10-11
            rawData.AccY = EndianAwareBitConverter.ToUInt16(data, 10, Endianness.Little);
            // 12-13
            rawData.AccZ = EndianAwareBitConverter.ToUInt16(data, 12, Endianness.Little);
            // 14-15
            rawData.CorX = EndianAwareBitConverter.ToUInt16(data, 14, Endianness.Little);
            // 16-17
            rawData.CorY = EndianAwareBitConverter.ToUInt16(data, 16, Endianness.Little);
            // 18-19
            rawData.CorZ = EndianAwareBitConverter.ToUInt16(data, 18, Endianness.Little);
            // 20
            rawData.Ax12D = data[20];
            // 21
            rawData.Ncpw = data[21];
            // 22
            rawData.Nctw = data[22];
            // 23
            rawData.Nupw = data[23];
            // 24
            rawData.Nutw = data[24];

            // The value is set before the request is finalized, so it is already in place when the
            // request completes.
            module.TrySetPropertyValue("RawData", rawData);
            commandFinalizer.Finalize(CommandKeys.AnalogRawDataRequest);

            return true;
        }
    }
}
