using System;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// How a command is sent and answered. Several names stand for the same kind.
    /// </summary>
    public enum CanCommandType
    {
        /// <summary>A command answered by a reply; refused while the same command is pending.</summary>
        Command,
        Default = Command,
        Normal = Command,

        /// <summary>A reply or a message that nothing answers.</summary>
        Reply,
        NoReply,
        Standard,
        Extended,
        Control,
        Reset,
        AcknowledgeOnly,
        Acknowledge,
        Auto,
        EmergencyMessage,
        ExpectReply,
        Get,
        Handler,
        Immediate,
        OTHER,
        Pdo,
        Receive,
        Request,
        Rpdo1,
        Rtr,
        Sdo,
        SDO = Sdo,
        SendOnce,
        Tpdo,
        Unknown,
        Write,
        WriteOverwrite
    }

    /// <summary>
    /// Results of sending an HM800 command.
    /// </summary>
    public enum HM800CommandCode
    {
        CommandAccepted = 0,
        CommandNotSent = 1,
        ResponseAlreadyPending = 2,
        AcknowledgeTimedOut = 3
    }

    /// <summary>
    /// Reads the control byte that tells apart commands sharing one command id.
    /// </summary>
    public interface IControlTranslator
    {
        byte GetControlFromCommand(byte[] data);

        byte GetControlFromReply(byte[] data);
    }

    public static class ControlTranslator
    {
        public static IControlTranslator Create(Func<byte[], byte> fromCommand, Func<byte[], byte> fromReply)
        {
            return new DelegateControlTranslator(fromCommand, fromReply);
        }
    }

    /// <summary>
    /// Reads the control byte with the functions given.
    /// </summary>
    public class DelegateControlTranslator : IControlTranslator
    {
        private readonly Func<byte[], byte> _fromCommand;
        private readonly Func<byte[], byte> _fromReply;

        public DelegateControlTranslator(Func<byte[], byte> fromCommand, Func<byte[], byte> fromReply)
        {
            _fromCommand = fromCommand ?? throw new ArgumentNullException(nameof(fromCommand));
            _fromReply = fromReply ?? throw new ArgumentNullException(nameof(fromReply));
        }

        public byte GetControlFromCommand(byte[] data) => data == null || data.Length == 0 ? (byte)0 : _fromCommand(data);

        public byte GetControlFromReply(byte[] data) => data == null || data.Length == 0 ? (byte)0 : _fromReply(data);
    }

    /// <summary>
    /// Identifies a command waiting for its reply: module address, command id and control byte.
    /// </summary>
    public struct CanCommandKey : IEquatable<CanCommandKey>
    {
        public CanCommandKey(byte canAddress, short commandId, byte control = 0)
        {
            CanAddress = canAddress;
            CommandId = commandId;
            Control = control;
        }

        public byte CanAddress { get; }

        public short CommandId { get; }

        public byte Control { get; }

        public bool Equals(CanCommandKey other)
        {
            return CanAddress == other.CanAddress && CommandId == other.CommandId && Control == other.Control;
        }

        public override bool Equals(object obj)
        {
            return obj is CanCommandKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            return (CanAddress << 24) ^ (CommandId << 8) ^ Control;
        }

        public static bool operator ==(CanCommandKey left, CanCommandKey right) => left.Equals(right);

        public static bool operator !=(CanCommandKey left, CanCommandKey right) => !left.Equals(right);

        public override string ToString()
        {
            return $"{CanAddress:X2}:{CommandId:X2}:{Control:X2}";
        }
    }

    /// <summary>
    /// Times a command out when its reply does not come in time. Cancel stops it for good: a
    /// Start after Cancel does nothing, since a reply can arrive before the sender starts the
    /// watchdog (emulated replies arrive inside Write).
    /// </summary>
    public class CanCommandWatchdog : IDisposable
    {
        private readonly object _gate = new object();
        private Timer _timer;

        public CanCommandWatchdog(CanCommandKey key, int timeout)
        {
            Key = key;
            Timeout = timeout;
        }

        public event EventHandler TimedOut;

        public CanCommandKey Key { get; }

        /// <summary>The timeout in ms; a negative value never times out.</summary>
        public int Timeout { get; }

        public bool IsCancelled { get; private set; }

        public bool IsTimedOut { get; private set; }

        public bool IsWaiting { get; private set; }

        public void Start()
        {
            lock (_gate)
            {
                if (IsCancelled || IsTimedOut || IsWaiting)
                    return;

                IsWaiting = true;
                if (Timeout >= 0)
                    _timer = new Timer(WhenTimerElapses, null, Timeout, System.Threading.Timeout.Infinite);
            }
        }

        public void Cancel()
        {
            lock (_gate)
            {
                IsCancelled = true;
                IsWaiting = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void WhenTimerElapses(object state)
        {
            lock (_gate)
            {
                if (IsCancelled || !IsWaiting)
                    return;

                IsWaiting = false;
                IsTimedOut = true;
                _timer?.Dispose();
                _timer = null;
            }

            TimedOut?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Cancel();
        }

        public override string ToString()
        {
            return $"Watchdog {Key} ({Timeout} ms)";
        }
    }
}
