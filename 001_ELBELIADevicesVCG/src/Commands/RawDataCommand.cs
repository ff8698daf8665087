using ELBELIA.Devices.HM800.Commands.Handlers;
using JS.Common;
using System;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Command that reads the raw analog sensor data from the DSP.
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.VCG.Commands.H2VCGCommand" />
    public class RawDataCommand : H2VCGCommand<VCGDevice>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RawDataCommand" /> class.
        /// </summary>
        /// <param name="h2">The h2.</param>
        public RawDataCommand(VCGDevice h2) : base(H2VCGCommandKeys.RawData, h2)
        {
            // Node 48 is used both as the receiver and as the address in the request frame.
            ReceiverNodeId = VCG.DspNodeId;
            
            Timeout = 3000;
        }
        #endregion

        private const byte GetAnalogReading = 0x7e;

        protected internal override CanData SendData
        {
            // The payload ends in 7, and a reply is only accepted when its last byte is 7 as well.
            get { return new CanData(GetAnalogReading, VCG.DspNodeId, new byte[] { 0, 0, 7}); }
        }

        /// This is an command that gets a reply.
        protected override CanCommandType Type => CanCommandType.SendOnce;

        public override bool IsHandler => true;

        protected internal override void ProcessReply( CanDataReceivedEventArgs args )
        {
            if (args.Handled) return;

            // Is this the read response?
            if ((args.Data.CommandId & 0x7f) != GetAnalogReading)
                return;

            // Check that the last data byte states that there's 7 data bytes
            if (args.Data.Data.Length < 26 || args.Data.Data[25] != 0x07)
                return;

            var data = args.Data.Data;

            var rawData = new RawDspData();
            // Bytes 0 to 19 hold ten little-endian UInt16 values: four Lc, then Acc X/Y/Z and Cor
            // X/Y/Z. Bytes 20 to 24 are single-byte values.
            rawData.Lc1 = EndianAwareBitConverter.ToUInt16(data, 0, Endianness.LittleEndian);
            rawData.Lc2 = EndianAwareBitConverter.ToUInt16(data, 2, Endianness.LittleEndian);
            rawData.Lc3 = EndianAwareBitConverter.ToUInt16(data, 4, Endianness.LittleEndian);
            rawData.Lc4 = EndianAwareBitConverter.ToUInt16(data, 6, Endianness.LittleEndian);

            rawData.AccX = EndianAwareBitConverter.ToUInt16(data, 8, Endianness.LittleEndian);
            rawData.AccY = EndianAwareBitConverter.ToUInt16(data, 10, Endianness.LittleEndian);
            rawData.AccZ = EndianAwareBitConverter.ToUInt16(data, 12, Endianness.LittleEndian);

            rawData.CorX = EndianAwareBitConverter.ToUInt16(data, 14, Endianness.LittleEndian);
            rawData.CorY = EndianAwareBitConverter.ToUInt16(data, 16, Endianness.LittleEndian);
            rawData.CorZ = EndianAwareBitConverter.ToUInt16(data, 18, Endianness.LittleEndian);

            rawData.Ax12D = data[20];

            // Note these might be the ncpw or the nctw in newer machines.
            rawData.Ncpw = data[21];
            rawData.Nctw = data[22];
            rawData.Nupw = data[23];
            rawData.Nutw = data[24];


            // RawData is replaced with a new object on each accepted reply, never changed in
            // place.
            RawData = rawData;
            CompleteCommand();
        }

        public RawDspData RawData { get; private set; }
    }
}
