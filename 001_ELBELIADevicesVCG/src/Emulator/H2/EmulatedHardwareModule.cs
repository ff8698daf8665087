/*
 * Emulates the module-level side of an H2 grain gage node on the CAN bus. It exposes identity,
 * firmware, bootloader and diagnostic values as SDO-mapped properties, and answers two legacy
 * commands. Through the parent emulator it periodically sends a heartbeat and a CAN status frame.
 * The constructor registers both cyclic events, with the heartbeat gated by
 * SuppressHeartbeatBroadcast, and puts the node in BootUp. Changing NodeState triggers the
 * heartbeat event, and Stop returns the node to BootUp. Writing one of two magic values to the
 * Reset entry forwards a hard or soft reset to the base module.
 */
using static ELBELIA.Devices.VCG.VCG;
namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public class EmulatedHardwareModule : EmulatorModule<H2GrainGageEmulator>
    {
        private enum CyclicKernelEvent
        {
            Heartbeat,
            CanStatus
        }

        private NodeState _nodeState;
        private const int HardResetMagicNumber = 0x132E;
        private const int SoftResetMagicNumber = 0x1357;

        public EmulatedHardwareModule(string name, byte address, H2GrainGageEmulator parent, IDeviceLogger logger) : base(name, address, parent, logger)
        {
            // Major version 7 and the minor version taken from the H2 firmware requirement are the
            // same values the legacy version reply sends in its second and third bytes.
            MajorVersion = 7;
            MinorVersion = (byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor;
            PatchVersion = 0xFF;

            // The heartbeat has period 500 and runs only while the predicate reports that
            // broadcasts are not suppressed. The CAN status event has period 1000 and no condition
            // (null).
            RegisterCyclicEvent(CyclicKernelEvent.Heartbeat, BroadcastHeartbeat, 500, () => !SuppressHeartbeatBroadcast);
            RegisterCyclicEvent(CyclicKernelEvent.CanStatus, BroadcastCanStatus, 1000, null);

            // Each serial-number half is four space characters until it is written through its SDO
            // entry.
            SerialNumberPart1 = new[] { ' ', ' ', ' ', ' ' };
            SerialNumberPart2 = new[] { ' ', ' ', ' ', ' ' };

            NodeState = NodeState.BootUp;
        }

        protected override void HandleLegacyPacket(CanData data)
        {
            switch (data.CommandId)
            {
            // Both legacy commands, 0x09 and 0x0B, get the same fixed six-byte reply.
            case 0x09:
            {
                byte[] parameters = {
                    0,
                    7,
                    (byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor,
                    0,
                    0,
                    1
                };

                // The reply reuses the request's command id with the top bit set, so 0x09 becomes
                // 0x89 and 0x0B becomes 0x8B. It echoes the sequence number and is addressed back
                // to the sender; any other command id gets no reply.
                CanData response = new CanData(
                    (byte)(data.CommandId | 0x80),
                    data.SequenceNumber,
                    Address,
                    data.Sender,
                    parameters);

                Parent.Send(response);
                break;
            }
            case 0x0B:
            {
                byte[] parameters = {
                    0,
                    7,
                    (byte)H2GrainGage.FirmwareVersionRequirement.RequiredVersion.Version.Minor,
                    0,
                    0,
                    1
                };

                CanData response = new CanData(
                    (byte)(data.CommandId | 0x80),
                    data.SequenceNumber,
                    Address,
                    data.Sender,
                    parameters);

                Parent.Send(response);
                break;
            }
            }
        }

        protected bool SuppressHeartbeatBroadcast { get; set; }

        #region Overrides of EmulatorModule

        protected override void Start()
        {
            base.Start();
        }

        protected override void Stop()
        {
            base.Stop();
            // Returning to BootUp on stop means a later start reports boot-up again, and the
            // change itself goes through the NodeState setter.
            NodeState = NodeState.BootUp;
        }

        #endregion

        #region Memory Mapped Properties

        public NodeState NodeState
        {
            get => _nodeState;
            set
            {
                // Assigning the current state does nothing; only a real change calls
                // TriggerCyclicEvent for the heartbeat event.
                if (_nodeState == value) return;
                _nodeState = value;
                TriggerCyclicEvent(CyclicKernelEvent.Heartbeat, false);
            }
        }

        #endregion

        #region SDO Properties

        [Sdo(Sdo.ModuleInfoIndex, 0x00)]
        public char[] SerialNumberPart1 { get; set; }

        [Sdo(Sdo.ModuleInfoIndex, 0x01)]
        public char[] SerialNumberPart2 { get; set; }

        [Sdo(Sdo.ModuleInfoIndex, 0x02)]
        public byte PcbRevision { get; set; }

        [Sdo(Sdo.ModuleInfoIndex, 0x03)]
        public byte BomRevision { get; set; }

        [Sdo(Sdo.ModuleInfoIndex, 0x04)]
        public byte NodeId => Address;

        /// <summary>
        /// This entry is write-only: 0x132E requests a hard reset and 0x1357 a soft reset from the
        /// base module, and any other written value is ignored.
        /// </summary>
        [Sdo(Sdo.ModuleInfoIndex, 0x05)]
        public int Reset
        {
            set
            {
                if (value == HardResetMagicNumber)
                {
                    base.Reset(true);
                }
                else if (value == SoftResetMagicNumber)
                {
                    base.Reset(false);
                }
            }
        }

        #region Software Version

        /// <summary>
        /// These three version bytes are marked not to persist to file, unlike the other SDO
        /// entries here.
        /// </summary>
        [Sdo(Sdo.FirmwareInfoIndex, 0x00, PersistToFile=false)]
        public byte MajorVersion { get; set; }

        [Sdo(Sdo.FirmwareInfoIndex, 0x01, PersistToFile=false)]
        public byte MinorVersion { get; set; }

        [Sdo(Sdo.FirmwareInfoIndex, 0x02, PersistToFile=false)]
        public byte PatchVersion { get; set; }

        [Sdo(Sdo.FirmwareInfoIndex, 0x03)]
        public byte BuildType { get; set; }

        [Sdo(Sdo.FirmwareInfoIndex, 0x04)]
        public byte BuildDate { get; set; }

        [Sdo(Sdo.FirmwareInfoIndex, 0x05)]
        public byte BuildTime { get; set; }

        #endregion

        #region Bootloader Version

        [Sdo(Sdo.BootloaderInfoIndex, 0x00)]
        public byte BootloaderMajorVersion { get; set; }

        [Sdo(Sdo.BootloaderInfoIndex, 0x01)]
        public byte BootloaderMinorVersion { get; set; }

        #endregion

        #region Diagnostics

        [Sdo(Sdo.DiagnosticInfoIndex, 0x00)]
        public byte DiagnosticFlags { get; set; }

        [Sdo(Sdo.DiagnosticInfoIndex, 0x01)]
        public byte CrashTask { get; set; }

        [Sdo(Sdo.DiagnosticInfoIndex, 0x02)]
        public byte CrashProgramCounter { get; set; }

        [Sdo(Sdo.DiagnosticInfoIndex, 0x03)]
        public bool DiagnosticStreamingEnabled { get; set; }

        #endregion

        #endregion

        private void BroadcastHeartbeat()
        {
            // The heartbeat is an NMT frame whose single data byte is the numeric value of
            // NodeState.
            Parent.Send(CanData.CreateNmtData(new[] { (byte)NodeState }, Address));
        }

        private void BroadcastCanStatus()
        {
            // The CAN status is a TPDO4 frame whose six-byte payload is fixed and does not depend
            // on the module's state.
            Parent.Send(CanData.CreateTpdo4Data(new byte[] {
                0b10000001,
                0,
                0,
                0,
                0,
                0
            }, Address));
        }
    }
}
