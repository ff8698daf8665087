namespace ELBELIA.Devices
{
    /// <summary>
    /// The kind of a CAN packet. CANopen packets carry the function code of their COB-ID
    /// (COB-ID = function code &lt;&lt; 7 | node id); HM800 packets (29-bit ISO 11783 ids) have their own
    /// values. Several names stand for the same kind.
    /// </summary>
    public enum PacketType
    {
        /// <summary>NMT command (COB-ID 0x000).</summary>
        NmtCommand = 0,
        H2 = 0,
        VCG = 0,

        /// <summary>Error status / emergency (COB-ID 0x080 + node).</summary>
        Error = 1,
        ErrorStatusPdo = Error,

        Tpdo1 = 3,
        TPDO1 = Tpdo1,
        PDO1 = Tpdo1,
        Status = Tpdo1,

        Rpdo1 = 4,
        TPDO7 = Rpdo1,

        Tpdo2 = 5,
        TransmitPdo2 = Tpdo2,

        Rpdo2 = 6,

        Tpdo3 = 7,
        TPDO3 = Tpdo3,
        Response = Tpdo3,

        Rpdo3 = 8,

        Tpdo4 = 9,
        TPDO4 = Tpdo4,
        RPDO2PointValue = Tpdo4,

        Rpdo4 = 10,

        /// <summary>SDO request (0x600 + node) or response (0x580 + node); CommandSpecifier tells which.</summary>
        Sdo = 11,
        SDO = Sdo,
        SdoResponse = Sdo,
        SdoWrite = Sdo,

        /// <summary>Heartbeat / boot-up (COB-ID 0x700 + node).</summary>
        Nmt = 14,
        NMTError = Nmt,
        NodeMonitoring = Nmt,
        NetworkManagementResponse = Nmt,

        /// <summary>Segmented and block SDO transfers (not used by the devices' SDOs).</summary>
        SegmentRead = 0x20,
        BlockRead = 0x21,

        /// <summary>An HM800 (ISO 11783) packet.</summary>
        HM800 = 0x100,

        /// <summary>An HM800 reply to the enumerate command (9).</summary>
        HM800EnumerateReply = 0x101
    }

    /// <summary>
    /// SDO command specifiers, requests and responses. Several names stand for the same specifier.
    /// </summary>
    public enum CanOpenSdoCommandSpecifiers
    {
        Unknown = 0,

        /// <summary>Expedited write request.</summary>
        DownloadRequest = 1,
        WriteOneByte = DownloadRequest,

        /// <summary>Read request.</summary>
        UploadRequest = 2,
        ReadOneByte = UploadRequest,

        /// <summary>Write acknowledged.</summary>
        DownloadAcknowledgement = 3,
        WriteOk = DownloadAcknowledgement,
        WriteSuccess = DownloadAcknowledgement,
        ClientCommandDownloadSegmentResponse = DownloadAcknowledgement,

        /// <summary>Read response carrying the value.</summary>
        UploadAcknowledgement = 4,
        ReadResponse = UploadAcknowledgement,
        ReadOneByteResponse = UploadAcknowledgement,

        /// <summary>Transfer aborted; the data holds the abort code.</summary>
        TransferAbort = 5,
        Error = TransferAbort,
        ErrorResponse = TransferAbort
    }

    public static class CanOpen
    {
        /// <summary>
        /// True for packets that are answered (SDO and HM800 commands).
        /// </summary>
        public static bool PacketTypeHasReply(PacketType packetType)
        {
            switch (packetType)
            {
                case PacketType.Sdo:
                case PacketType.SegmentRead:
                case PacketType.BlockRead:
                case PacketType.HM800:
                case PacketType.HM800EnumerateReply:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True for packets that nodes send without being asked (PDOs, heartbeats, errors).
        /// </summary>
        public static bool IsPacketTypeUnsolicited(PacketType packetType)
        {
            switch (packetType)
            {
                case PacketType.Error:
                case PacketType.Tpdo1:
                case PacketType.Tpdo2:
                case PacketType.Tpdo3:
                case PacketType.Tpdo4:
                case PacketType.Nmt:
                    return true;
                default:
                    return false;
            }
        }
    }
}
