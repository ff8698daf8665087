/*
 * Models one bus message as either an HM800 command or reply, built by the public constructors, or
 * a CANopen packet, built by the private constructor through the static factories. HM800 sequence
 * numbers come from one static counter shared by all instances. For CANopen, GetCanOpenFrameData
 * encodes a packet into the 8 data bytes of a frame, and FromCanOpenFrame decodes a COB-ID and its
 * bytes back, with FromSdoFrame decoding the SDO command byte. GetSlaveCanAddress and
 * GetUniversalCommandId give a module address and id for either kind. CANopen packets read the
 * static HostNodeId when they are built, so it has to be set before any are created.
 */
using System;
using System.Linq;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// One message on the CAN bus: an HM800 command or reply (command id, sequence number, sender,
    /// receiver, data; ISO 11783 ids) or a CANopen packet (SDO, PDO, NMT, error; 11-bit ids).
    /// </summary>
    public class CanData
    {
        /// <summary>The HM800 host address (sender of commands, receiver of replies).</summary>
        public const byte HM800HostAddress = 0;

        /// <summary>
        /// Shared by every instance and changed only through Interlocked.Increment, so concurrent
        /// callers each get a different raw value.
        /// </summary>
        private static int _sequenceNumber;

        /// <summary>
        /// An HM800 command to the receiver, with the next sequence number.
        /// </summary>
        public CanData(byte commandId, byte receiver, byte[] data)
            : this(commandId, NextSequenceNumber(), HM800HostAddress, receiver, data)
        {
        }

        /// <summary>
        /// An HM800 command or reply.
        /// </summary>
        public CanData(byte commandId, byte sequenceNumber, byte sender, byte receiver, params byte[] data)
        {
            CommandId = commandId;
            SequenceNumber = sequenceNumber;
            Sender = sender;
            Receiver = receiver;
            // A null array becomes empty, so Length, ToString and the frame builders can read Data
            // without a null check.
            Data = data ?? new byte[0];
            // Only a command id whose low seven bits are 9 and whose top bit is set counts as an
            // enumerate reply: 0x89 gives HM800EnumerateReply, while 0x09 and 0x8A give HM800.
            PacketType = (commandId & 0x7F) == 9 && (commandId & 0x80) != 0 ? PacketType.HM800EnumerateReply : PacketType.HM800;
            Timestamp = DateTime.Now;
        }

        private CanData(PacketType packetType, byte nodeId, bool transmittedByNode, byte[] data)
        {
            IsCanOpen = true;
            PacketType = packetType;
            NodeId = nodeId;
            // HostNodeId is copied here when the packet is built, so changing it later does not
            // change Sender or Receiver of existing packets.
            Sender = transmittedByNode ? nodeId : HostNodeId;
            Receiver = transmittedByNode ? HostNodeId : nodeId;
            Data = data ?? new byte[0];
            // CANopen packets get 255, a value NextSequenceNumber does not produce.
            SequenceNumber = byte.MaxValue;
            Timestamp = DateTime.Now;
            // For non-SDO packets Index is the first data byte, e.g. TPDO data {0x05, ...} gives
            // Index 5; SDO callers set Index in their object initializer instead.
            if (packetType != PacketType.Sdo && Data.Length > 0)
                Index = Data[0];
        }

        /// <summary>
        /// The node id of the host on a CANopen bus (sender of requests and RPDOs).
        /// </summary>
        public static byte HostNodeId { get; set; }

        public byte CommandId { get; set; }

        public byte SequenceNumber { get; set; }

        public byte Sender { get; set; }

        public byte Receiver { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// The bytes of the message: its kind (command id or packet type) and its data.
        /// </summary>
        public int Length => (Data?.Length ?? 0) + 1;

        public bool IsCanOpen { get; }

        public PacketType PacketType { get; }

        /// <summary>
        /// The SDO object index; for a PDO its first data byte (the PDO message index).
        /// </summary>
        public short Index { get; private set; }

        public byte SubIndex { get; private set; }

        public CanOpenSdoCommandSpecifiers CommandSpecifier { get; private set; }

        /// <summary>
        /// True for an SDO sent to a node (a request); false for its response.
        /// </summary>
        public bool IsSdoRequest { get; private set; }

        /// <summary>
        /// The node id in a CANopen COB-ID.
        /// </summary>
        public byte NodeId { get; private set; }

        /// <summary>
        /// Set to the build time here; CanFrame.ToCanData and the frame assembler overwrite it with
        /// the frame's receive time.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// The CANopen COB-ID: function code &lt;&lt; 7 | node id.
        /// </summary>
        public int CobId
        {
            get
            {
                switch (PacketType)
                {
                    case PacketType.NmtCommand:
                        // NMT commands always use COB-ID 0, whatever NodeId holds.
                        return 0;
                    case PacketType.Sdo:
                        // Node 5 gives 0x605 for a request and 0x585 for a response.
                        return (IsSdoRequest ? 0x600 : 0x580) + NodeId;
                    default:
                        // The enum value is the function code, e.g. Tpdo1 (3) from node 0x10 gives
                        // 3 << 7 + 0x10 = 0x190.
                        return ((int)PacketType << 7) + NodeId;
                }
            }
        }

        /// <summary>
        /// The module the message concerns: the receiver of a command, the sender of a reply.
        /// </summary>
        public byte GetSlaveCanAddress()
        {
            if (IsCanOpen)
                return NodeId;

            // A command from the host (Sender 0) to module 0x21 gives 0x21; the module's reply
            // with Sender 0x21 gives 0x21 too.
            return Sender == HM800HostAddress ? Receiver : Sender;
        }

        /// <summary>
        /// The HM800 command id, or for CANopen the object (SDO) or message (PDO) index.
        /// </summary>
        public short GetUniversalCommandId()
        {
            return IsCanOpen ? Index : CommandId;
        }

        public static byte NextSequenceNumber()
        {
            // 255 marks unsolicited replies, and 0 is reserved for connection checks.
            var next = Interlocked.Increment(ref _sequenceNumber);
            // Raw values run 1, 2, 3, ...; next 1 gives 2, next 253 gives 254 and next 254 gives
            // 1, so results cycle through 1 to 254.
            return (byte)(next % 254 + 1);
        }

        #region CANopen factories

        public static CanData CreateSdoRequest(bool write, short index, byte subIndex, byte[] data, byte receiver)
        {
            // A read request carries no data; a write request keeps the caller's array, with null
            // becoming empty in the constructor. Sender is HostNodeId because the host transmits.
            return new CanData(PacketType.Sdo, receiver, false, write ? data : new byte[0])
            {
                Index = index,
                SubIndex = subIndex,
                IsSdoRequest = true,
                CommandSpecifier = write ? CanOpenSdoCommandSpecifiers.DownloadRequest : CanOpenSdoCommandSpecifiers.UploadRequest
            };
        }

        /// <summary>
        /// Same request with the receiver before the optional data.
        /// </summary>
        public static CanData CreateSdoRequest(bool write, short index, byte subIndex, byte receiver, byte[] data = null)
        {
            return CreateSdoRequest(write, index, subIndex, data, receiver);
        }

        public static CanData CreateSdoResponse(CanOpenSdoCommandSpecifiers commandSpecifier, short index, byte subIndex,
            byte sender, byte receiver, byte[] data = null)
        {
            // Passing true makes the node the sender, so IsSdoRequest stays false and CobId is
            // 0x580 + sender.
            var response = new CanData(PacketType.Sdo, sender, true, data)
            {
                Index = index,
                SubIndex = subIndex,
                CommandSpecifier = commandSpecifier
            };
            // The constructor set Receiver to HostNodeId; this replaces it with the receiver
            // given.
            response.Receiver = receiver;
            return response;
        }

        /// <summary>
        /// A heartbeat (node state) of the node.
        /// </summary>
        public static CanData CreateNmtData(byte[] data, byte nodeId)
        {
            // Nmt (14) from node 3 gives COB-ID 0x703.
            return new CanData(PacketType.Nmt, nodeId, true, data);
        }

        /// <summary>
        /// Error and TPDO packets are transmitted by the node; the address defaults to 0.
        /// </summary>
        public static CanData CreateErrorData(byte[] data = null, byte address = 0) => new CanData(PacketType.Error, address, true, data);

        public static CanData CreateTpdo1Data(byte[] data = null, byte address = 0) => new CanData(PacketType.Tpdo1, address, true, data);

        public static CanData CreateTpdo2Data(byte[] data = null, byte address = 0) => new CanData(PacketType.Tpdo2, address, true, data);

        public static CanData CreateTpdo3Data(byte[] data = null, byte address = 0) => new CanData(PacketType.Tpdo3, address, true, data);

        public static CanData CreateTpdo4Data(byte[] data = null, byte address = 0) => new CanData(PacketType.Tpdo4, address, true, data);

        /// <summary>
        /// RPDOs go from the host to the node at the address.
        /// </summary>
        public static CanData CreateRpdo1Data(byte[] data, byte address) => new CanData(PacketType.Rpdo1, address, false, data);

        public static CanData CreateRpdo2Data(byte[] data, byte address) => new CanData(PacketType.Rpdo2, address, false, data);

        public static CanData CreateRpdo3Data(byte[] data, byte address) => new CanData(PacketType.Rpdo3, address, false, data);

        public static CanData CreateRpdo4Data(byte[] data, byte address) => new CanData(PacketType.Rpdo4, address, false, data);

        #endregion

        #region CANopen frames

        /// <summary>
        /// The 8 data bytes of the CANopen frame for this packet.
        /// </summary>
        internal byte[] GetCanOpenFrameData()
        {
            // At most the first 8 data bytes, with no padding when Data is shorter.
            if (PacketType == PacketType.NmtCommand)
                return (Data ?? new byte[0]).Take(8).ToArray();

            if (PacketType != PacketType.Sdo)
                return (Data ?? new byte[0]).Take(8).ToArray();

            // Expedited SDOs hold at most 4 data bytes; longer data is cut off.
            var payload = (Data ?? new byte[0]).Take(4).ToArray();
            byte commandByte;
            switch (CommandSpecifier)
            {
                case CanOpenSdoCommandSpecifiers.DownloadRequest:
                    // 0x23 marks an expedited, size-indicated write, and bits 2-3 count the unused
                    // bytes: 2 bytes give 0x23 | (2 << 2) = 0x2B, 4 bytes give 0x23, and an empty
                    // payload is encoded like 1 byte, 0x2F.
                    commandByte = (byte)(0x23 | ((4 - Math.Max(1, payload.Length)) << 2));
                    break;
                case CanOpenSdoCommandSpecifiers.UploadRequest:
                    // A read request carries only index and subindex.
                    commandByte = 0x40;
                    payload = new byte[0];
                    break;
                case CanOpenSdoCommandSpecifiers.DownloadAcknowledgement:
                    commandByte = 0x60;
                    payload = new byte[0];
                    break;
                case CanOpenSdoCommandSpecifiers.UploadAcknowledgement:
                    // Same size encoding as a write: a 1-byte value gives 0x4F.
                    commandByte = (byte)(0x43 | ((4 - Math.Max(1, payload.Length)) << 2));
                    break;
                default:
                    // TransferAbort and Unknown use 0x80 and keep the payload in bytes 4-7 as the
                    // abort code.
                    commandByte = 0x80;
                    break;
            }

            var frame = new byte[8];
            frame[0] = commandByte;
            // The index goes low byte first: 0x1018 gives bytes 0x18, 0x10.
            frame[1] = (byte)(Index & 0xFF);
            frame[2] = (byte)((Index >> 8) & 0xFF);
            frame[3] = SubIndex;
            // Bytes past the payload stay 0.
            Array.Copy(payload, 0, frame, 4, payload.Length);
            return frame;
        }

        /// <summary>
        /// Reads a CANopen frame (11-bit COB-ID and its data bytes).
        /// </summary>
        internal static CanData FromCanOpenFrame(int cobId, byte[] frameData)
        {
            frameData = frameData ?? new byte[0];
            // Bits 7-10 hold the function code and bits 0-6 the node: 0x58A gives 11 and node
            // 0x0A, 0x60A gives 12.
            var functionCode = (cobId >> 7) & 0x0F;
            var nodeId = (byte)(cobId & 0x7F);

            switch (functionCode)
            {
                case 0:
                    // The node id comes from frame byte 1, the node the command addresses, and the
                    // host is the sender.
                    return new CanData(PacketType.NmtCommand, frameData.Length > 1 ? frameData[1] : (byte)0, false, frameData);
                case 11:
                case 12:
                    // Function code 12 (0x600 + node) is a request to the node; 11 (0x580 + node)
                    // is the node's response.
                    return FromSdoFrame(functionCode == 12, nodeId, frameData);
                case 1:
                case 3:
                case 5:
                case 7:
                case 9:
                case 14:
                    // Error, TPDO and heartbeat codes are sent by the node.
                    return new CanData((PacketType)functionCode, nodeId, true, frameData);
                case 4:
                case 6:
                case 8:
                case 10:
                    // RPDO codes are sent by the host to the node.
                    return new CanData((PacketType)functionCode, nodeId, false, frameData);
                default:
                    // Any other code is kept as its cast value and treated as sent by the node.
                    return new CanData((PacketType)functionCode, nodeId, true, frameData);
            }
        }

        private static CanData FromSdoFrame(bool request, byte nodeId, byte[] frameData)
        {
            // Frames shorter than 8 bytes are read as if padded with zeros.
            var frame = new byte[8];
            Array.Copy(frameData, frame, Math.Min(8, frameData.Length));
            var commandByte = frame[0];
            // The top three bits of the command byte give the specifier: 0x4B gives 2.
            var specifier = commandByte >> 5;

            // Expedited transfers with the size bit give 4 - n data bytes; other transfers carry
            // all four.
            var size = (commandByte & 0x03) == 0x03 ? 4 - ((commandByte >> 2) & 0x03) : 4;
            CanOpenSdoCommandSpecifiers commandSpecifier;
            var dataLength = 0;

            if (request)
            {
                switch (specifier)
                {
                    case 1:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.DownloadRequest;
                        // With 0x23 and the size bits 0, all 4 bytes are taken; 0x2F gives 1.
                        dataLength = size;
                        break;
                    case 2:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.UploadRequest;
                        break;
                    case 4:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.TransferAbort;
                        dataLength = 4;
                        break;
                    default:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.Unknown;
                        dataLength = 4;
                        break;
                }
            }
            else
            {
                switch (specifier)
                {
                    // Both specifier 1 and 3 from a node are read as a write acknowledgement,
                    // which carries no data.
                    case 1:
                    case 3:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.DownloadAcknowledgement;
                        break;
                    case 2:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.UploadAcknowledgement;
                        // 0x4B has its low bits set and size field 2, so 4 - 2 = 2 data bytes are
                        // taken.
                        dataLength = size;
                        break;
                    case 4:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.TransferAbort;
                        dataLength = 4;
                        break;
                    default:
                        commandSpecifier = CanOpenSdoCommandSpecifiers.Unknown;
                        dataLength = 4;
                        break;
                }
            }

            // dataLength is at most 4, so copying from byte 4 stays inside the 8-byte buffer.
            var data = new byte[dataLength];
            Array.Copy(frame, 4, data, 0, dataLength);
            // The node sent responses and the host sent requests, which sets Sender and Receiver
            // to match.
            return new CanData(PacketType.Sdo, nodeId, !request, data)
            {
                Index = (short)(frame[1] | (frame[2] << 8)),
                SubIndex = frame[3],
                CommandSpecifier = commandSpecifier,
                IsSdoRequest = request
            };
        }

        #endregion

        public override string ToString()
        {
            // Data shows as hyphenated hex, e.g. "01-A0".
            var data = Data != null ? BitConverter.ToString(Data) : string.Empty;
            if (!IsCanOpen)
                return $"{CommandId:X2}/{SequenceNumber:X2} {Sender:X2}->{Receiver:X2} [{data}]";

            if (PacketType == PacketType.Sdo)
                return $"SDO {CommandSpecifier} {Index:X4}:{SubIndex:X2} {Sender:X2}->{Receiver:X2} [{data}]";

            // Other CANopen packets show the packet type and the 3-digit COB-ID.
            return $"{PacketType} {CobId:X3} [{data}]";
        }
    }
}
