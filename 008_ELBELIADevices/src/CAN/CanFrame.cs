using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices
{
    /// <summary>
    /// One CAN frame: an 11-bit (CANopen) or 29-bit (ISO 11783, used by the HM800 modules) id and
    /// up to 8 data bytes.
    /// </summary>
    public class CanFrame
    {
        /// <summary>Priority of the ISO 11783 frames sent by the host.</summary>
        public const int DefaultPriority = 6;

        /// <summary>PDU format of the HM800 command and reply frames (proprietary A).</summary>
        public const byte HM800PduFormat = 0xEF;

        public CanFrame(uint id, bool isExtended, byte[] data)
        {
            Id = isExtended ? id & 0x1FFFFFFF : id & 0x7FF;
            IsExtended = isExtended;
            Data = (data ?? new byte[0]).Take(8).ToArray();
            Timestamp = DateTime.Now;
        }

        public uint Id { get; }

        /// <summary>True for a 29-bit id (ISO 11783 / HM800), false for an 11-bit id (CANopen).</summary>
        public bool IsExtended { get; }

        public bool IsCanOpen => !IsExtended;

        public byte[] Data { get; }

        public DateTime Timestamp { get; }

        /// <summary>ISO 11783 PDU format (bits 16-23 of an extended id).</summary>
        public byte PduFormat => (byte)((Id >> 16) & 0xFF);

        /// <summary>ISO 11783 PDU specific: the destination address of a PDU1 frame.</summary>
        public byte PduSpecific => (byte)((Id >> 8) & 0xFF);

        /// <summary>ISO 11783 source address.</summary>
        public byte SourceAddress => (byte)(Id & 0xFF);

        /// <summary>True for an HM800 command or reply frame.</summary>
        public bool IsHM800Frame => IsExtended && PduFormat == HM800PduFormat;

        /// <summary>
        /// The id (4 bytes, most significant first) and data as hex, e.g. "1E-00-00-0C-60-...".
        /// </summary>
        public string StringPacket
        {
            get
            {
                var id = new[] { (byte)(Id >> 24), (byte)(Id >> 16), (byte)(Id >> 8), (byte)Id };
                return BitConverter.ToString(id.Concat(Data).ToArray());
            }
        }

        /// <summary>
        /// The frames that carry the message. A CANopen packet is one frame. An HM800 message
        /// (command id, sequence number, data) of up to 8 bytes is one frame; a longer one goes
        /// by the ISO 11783 transport protocol: a broadcast announce frame, then data frames of
        /// a packet number and 7 bytes each.
        /// </summary>
        public static IEnumerable<CanFrame> CreateDataFrames(CanData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            if (data.IsCanOpen)
            {
                yield return new CanFrame((uint)data.CobId, false, data.GetCanOpenFrameData());
                yield break;
            }

            var payload = new[] { data.CommandId, data.SequenceNumber }.Concat(data.Data ?? new byte[0]).ToArray();
            if (payload.Length <= 8)
            {
                yield return IsoCanFrame.Create(HM800PduFormat, data.Receiver, data.Sender, payload, DefaultPriority);
                yield break;
            }

            var packets = (payload.Length + 6) / 7;
            yield return IsoCanFrame.Create(IsoCanFrame.TransportConnectionPduFormat, data.Receiver, data.Sender,
                new byte[] { IsoCanFrame.BroadcastAnnounce, (byte)payload.Length, (byte)(payload.Length >> 8), (byte)packets, 0xFF, 0x00, HM800PduFormat, 0x00 },
                DefaultPriority);

            for (var packet = 1; packet <= packets; packet++)
            {
                var bytes = new byte[8];
                bytes[0] = (byte)packet;
                for (var i = 0; i < 7; i++)
                {
                    var index = (packet - 1) * 7 + i;
                    bytes[i + 1] = index < payload.Length ? payload[index] : (byte)0xFF;
                }

                yield return IsoCanFrame.Create(IsoCanFrame.TransportDataPduFormat, data.Receiver, data.Sender, bytes, DefaultPriority);
            }
        }

        /// <summary>
        /// The message this frame carries whole (IsoCanMessageAssembler puts longer HM800
        /// messages together).
        /// </summary>
        public CanData ToCanData()
        {
            if (IsCanOpen)
            {
                var canOpen = CanData.FromCanOpenFrame((int)Id, Data);
                canOpen.Timestamp = Timestamp;
                return canOpen;
            }

            var commandId = Data.Length > 0 ? Data[0] : (byte)0;
            var sequenceNumber = Data.Length > 1 ? Data[1] : (byte)0;
            return new CanData(commandId, sequenceNumber, SourceAddress, PduSpecific, Data.Skip(2).ToArray())
            {
                Timestamp = Timestamp
            };
        }

        public override string ToString()
        {
            return IsExtended
                ? $"{Id:X8} [{BitConverter.ToString(Data)}]"
                : $"{Id:X3} [{BitConverter.ToString(Data)}]";
        }
    }

    /// <summary>
    /// ISO 11783 (29-bit id) frames: priority, PDU format, PDU specific (destination) and source.
    /// </summary>
    public static class IsoCanFrame
    {
        /// <summary>PDU format of the transport protocol's connection management frames.</summary>
        public const byte TransportConnectionPduFormat = 0xEC;

        /// <summary>PDU format of the transport protocol's data frames.</summary>
        public const byte TransportDataPduFormat = 0xEB;

        /// <summary>Connection management control byte: broadcast announce.</summary>
        public const byte BroadcastAnnounce = 32;

        /// <summary>Connection management control byte: request to send.</summary>
        public const byte RequestToSend = 16;

        /// <summary>
        /// A frame of the parameter group (its PDU format, or a full PGN) to the node, sent by the
        /// host.
        /// </summary>
        public static CanFrame Create(int pgn, byte node, byte[] data)
        {
            return Create(pgn, node, CanData.HM800HostAddress, data, CanFrame.DefaultPriority);
        }

        public static CanFrame Create(int pgn, byte destination, byte source, byte[] data, int priority)
        {
            var pduFormat = pgn > 0xFF ? (pgn >> 8) & 0xFF : pgn;
            var id = ((uint)(priority & 0x7) << 26) | ((uint)pduFormat << 16) | ((uint)destination << 8) | source;
            return new CanFrame(id, true, data);
        }
    }

    /// <summary>
    /// Puts HM800 messages back together from their ISO 11783 frames: single frames at once,
    /// transport protocol messages when their last data frame has come.
    /// </summary>
    public class IsoCanMessageAssembler
    {
        private readonly Dictionary<(byte Source, byte Destination), Session> _sessions = new Dictionary<(byte, byte), Session>();

        /// <summary>
        /// Takes an HM800 or transport frame (false for any other frame); data is the message
        /// once it is complete, else null.
        /// </summary>
        public bool TryAdd(CanFrame frame, out CanData data)
        {
            data = null;
            if (frame == null || !frame.IsExtended)
                return false;

            var key = (frame.SourceAddress, frame.PduSpecific);
            switch (frame.PduFormat)
            {
                case CanFrame.HM800PduFormat:
                    data = frame.ToCanData();
                    return true;

                case IsoCanFrame.TransportConnectionPduFormat:
                    if (frame.Data.Length >= 8 &&
                        (frame.Data[0] == IsoCanFrame.BroadcastAnnounce || frame.Data[0] == IsoCanFrame.RequestToSend))
                    {
                        var size = frame.Data[1] | (frame.Data[2] << 8);
                        _sessions[key] = new Session(size, frame.Data[3], frame.Data[6]);
                    }

                    return true;

                case IsoCanFrame.TransportDataPduFormat:
                    if (!_sessions.TryGetValue(key, out var session) || frame.Data.Length < 1)
                        return true;

                    var offset = (frame.Data[0] - 1) * 7;
                    for (var i = 1; i < frame.Data.Length && offset + i - 1 < session.Buffer.Length; i++)
                    {
                        if (offset >= 0)
                            session.Buffer[offset + i - 1] = frame.Data[i];
                    }

                    if (++session.Received < session.Packets)
                        return true;

                    _sessions.Remove(key);
                    if (session.PduFormat == CanFrame.HM800PduFormat && session.Buffer.Length >= 2)
                    {
                        data = new CanData(session.Buffer[0], session.Buffer[1], frame.SourceAddress, frame.PduSpecific,
                            session.Buffer.Skip(2).ToArray()) { Timestamp = frame.Timestamp };
                    }

                    return true;

                default:
                    return false;
            }
        }

        private class Session
        {
            public Session(int size, int packets, byte pduFormat)
            {
                Buffer = new byte[size];
                Packets = packets;
                PduFormat = pduFormat;
            }

            public byte[] Buffer { get; }

            public int Packets { get; }

            public byte PduFormat { get; }

            public int Received { get; set; }
        }
    }

    public class CanFrameEventArgs : EventArgs
    {
        public CanFrameEventArgs(CanFrame frame)
        {
            Frame = frame;
        }

        public CanFrame Frame { get; }
    }
}
