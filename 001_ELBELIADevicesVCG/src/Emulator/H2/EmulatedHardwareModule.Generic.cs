/*
 * Emulates the kernel side of a VCG hardware module. It exposes identity, version and diagnostic
 * values as SDO entries by index and subindex, periodically sends a heartbeat (period 500) and a
 * CAN status frame (period 1000) through the parent emulator, and answers two legacy commands.
 * NodeState is both the heartbeat payload and the trigger for an immediate heartbeat whenever it
 * changes, and Stop returns it to BootUp. Writing one of two magic numbers to the Reset entry
 * performs a hard or soft reset.
 */
using System;
using ELBELIA.Devices.VCG.P31;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    /// <summary>
    /// An emulated VCG hardware device module.
    /// </summary>
    public class EmulatedHardwareModule<TEmulator> : EmulatorModule<TEmulator> where TEmulator : Emulator
    {
        /// <summary>
        /// These keys identify the registered cyclic events, so TriggerCyclicEvent can fire the
        /// heartbeat on demand.
        /// </summary>
        private enum CyclicKernelEvent
        {
            Heartbeat = 0,
            CanStatus = 1,
        }

        /// <summary>
        /// Values written to the Reset SDO select a hard reset (4910) or a soft reset (4951).
        /// </summary>
        private const int HardResetMagicNumber = 4910;
        private const int SoftResetMagicNumber = 4951;
        private NodeState _nodeState;

        public EmulatedHardwareModule(string name, byte address, TEmulator parent, IDeviceLogger logger)
            : base(name, address, parent, logger)
        {
            // The reported version is 7.<minor>.0xFF, where the minor matches the minor of
            // H2GrainGage's required firmware version.
            MajorVersion = 7;
            MinorVersion = (byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor;
            PatchVersion = 0xFF;

            // The condition is a lambda, so SuppressHeartbeatBroadcast is read each time it is
            // evaluated, and later changes by subclasses take effect.
            RegisterCyclicEvent(CyclicKernelEvent.Heartbeat, BroadcastHeartbeat, 500, () => !SuppressHeartbeatBroadcast);
            RegisterCyclicEvent(CyclicKernelEvent.CanStatus, BroadcastCanStatus, 1000);

            // Both serial number parts start as four spaces each.
            SerialNumberPart1 = new char[] {' ', ' ', ' ', ' '};
            SerialNumberPart2 = new char[] {' ', ' ', ' ', ' '};

            // This goes through the property rather than the field, so a heartbeat is triggered if
            // BootUp differs from the field's default.
            NodeState = NodeState.BootUp;
        }

        [Sdo(0x3000, 2)]
        public byte BomRevision { get; set; }

        [Sdo(0x3002, 0)]
        public byte BootloaderMajorVersion { get; set; }

        [Sdo(0x3002, 1)]
        public byte BootloaderMinorVersion { get; set; }

        [Sdo(0x3001, 4)]
        public byte BuildDate { get; set; }

        [Sdo(0x3001, 5)]
        public byte BuildTime { get; set; }

        [Sdo(0x3001, 3)]
        public byte BuildType { get; set; }

        [Sdo(0x3004, 2)]
        public byte CrashProgramCounter { get; set; }

        [Sdo(0x3004, 1)]
        public byte CrashTask { get; set; }

        [Sdo(0x3004, 0)]
        public byte DiagnosticFlags { get; set; }

        [Sdo(0x3004, 3)]
        public bool DiagnosticStreamingEnabled { get; set; }

        [Sdo(0x3001, 0, PersistToFile = false)]
        public byte MajorVersion { get; set; }

        [Sdo(0x3001, 1, PersistToFile = false)]
        public byte MinorVersion { get; set; }

        /// <summary>
        /// NodeId is a read-only mirror of Address.
        /// </summary>
        [Sdo(0x3000, 4)]
        public byte NodeId => Address;

        public NodeState NodeState
        {
            get => _nodeState;
            set
            {
                // Assigning the current state returns early and sends no extra heartbeat; a real
                // change fires one at once, in addition to the periodic ones.
                if (_nodeState == value) return;
                _nodeState = value;
                TriggerCyclicEvent(CyclicKernelEvent.Heartbeat);
            }
        }

        [Sdo(0x3001, 2, PersistToFile = false)]
        public byte PatchVersion { get; set; }

        [Sdo(0x3000, 3)]
        public byte PcbRevision { get; set; }

        [Sdo(0x3000, 5)]
        public int Reset
        {
            set
            {
                // Any value other than the two magic numbers is ignored. The property has no
                // getter, so it can only be written.
                switch (value)
                {
                    case HardResetMagicNumber:
                        base.Reset(true);
                        break;
                    case SoftResetMagicNumber:
                        base.Reset(false);
                        break;
                }
            }
        }

        [Sdo(0x3000, 0)]
        public char[] SerialNumberPart1 { get; set; }

        [Sdo(0x3000, 1)]
        public char[] SerialNumberPart2 { get; set; }

        protected bool SuppressHeartbeatBroadcast { get; set; }

        protected override void HandleLegacyPacket(CanData data)
        {
            // Commands 9 and 11 get identical six-byte replies, and all other commands are
            // ignored. The reply sets bit 0x80 on the command ID (9 becomes 0x89, 11 becomes
            // 0x8B), keeps the sequence number, and is sent from this module's address to the
            // original sender.
            switch (data.CommandId)
            {
                // Module Information Get (requests information from the module)
                case 9:
                    // Bytes 1 and 2 carry the same 7 and minor values that the constructor assigns
                    // to MajorVersion and MinorVersion.
                    var infoData = new byte[]
                    {
                        0,
                        7,
                        (byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor,
                        0,
                        0x00,
                        0x01,
                    };
                    var infoResponsePacket = new CanData(
                        (byte)(data.CommandId | 0x80),
                        data.SequenceNumber,
                        Address,
                        data.Sender,
                        infoData);
                    Parent.Send(infoResponsePacket);
                    break;
                // The soft boot response is built the same way as the information response and is
                // passed to Parent.Send.
                case 11:
                    var softBootData = new byte[]
                    {
                        0,
                        7,
                        (byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor,
                        0,
                        0x00,
                        0x01,
                    };
                    var softBootResponsePacket = new CanData(
                        (byte)(data.CommandId | 0x80),
                        data.SequenceNumber,
                        Address,
                        data.Sender,
                        softBootData);
                    Parent.Send(softBootResponsePacket);
                    break;
            }
        }

        protected override void Stop()
        {
            // The node state is reset after the base stop; if it was not already BootUp, the
            // setter triggers a heartbeat event.
            base.Stop();

            // Reset the node state
            NodeState = NodeState.BootUp;
        }

        private void BroadcastCanStatus()
        {
            // Sends a fixed six-byte TPDO4 payload tagged with this module's address.
            Parent.Send(CanData.CreateTpdo4Data(new byte[] {0x81, 0, 0, 0, 0, 0}, Address));
        }

        /// <summary>
        /// Broadcasts a heartbeat
        /// </summary>
        private void BroadcastHeartbeat()
        {
            // The NMT payload is a single byte, the NodeState value cast to byte, so the heartbeat
            // always reflects the current state.
            Parent.Send(CanData.CreateNmtData(new[] { (byte)NodeState }, Address));
        }
    }
}
