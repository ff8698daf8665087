/*
 * Open walks the candidate ports. For each, TryOpen creates the port through the factory, sends
 * the setup commands, starts a background reader thread and pings. The first port answering within
 * DetectionTimeout becomes the connection; others are closed again. The reader thread then turns
 * bytes into lines, lines into frames, and frames into CanData, raising events on that thread.
 * Ping answers pass from the reader to the waiting caller through a ManualResetEvent guarded by
 * the _awaitingPing flag. Source addresses of frames seen are collected for
 * CommunicatingAddresses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A CAN port over a USB serial converter speaking the serial line CAN protocol: frames travel
    /// as text lines ("t" + 3 hex id digits or "T" + 8, the length, the data in hex, then CR; a BEL
    /// answers a refused command). Opening finds the converter on the named port, or on each
    /// port present when none is named, by sending the detector's ping packets.
    /// </summary>
    public class SerialCanPort : ICanPort
    {
        public const int DefaultBaudRate = 115200;
        /// <summary>
        /// Milliseconds each candidate port has to answer the first ping during Open.
        /// </summary>
        public const int DefaultDetectionTimeout = 1000;
        /// <summary>
        /// Milliseconds CheckConnection waits for an answer; no broadcast ping is sent then.
        /// </summary>
        public const int DefaultCheckConnectionTimeout = 500;

        /// <summary>The converter's bit rate command: 250 kbit/s (ISO 11783).</summary>
        public const string DefaultBitRateCommand = "S5";

        /// <summary>
        /// Names that, like null, empty or blank, make Open search every port; matched after
        /// trimming and ignoring case.
        /// </summary>
        private static readonly string[] AutoPortNames = { "ATO:", "AUTO", "AUTO:" };

        /// <summary>
        /// _gate serialises Open and Dispose; _writeGate keeps each encoded frame's text whole when
        /// several threads write; _addressGate guards _heardAddresses between the reader thread and
        /// CommunicatingAddresses.
        /// </summary>
        private readonly object _gate = new object();
        private readonly object _writeGate = new object();
        private readonly object _addressGate = new object();
        private readonly ICanPortDetector _detector;
        private readonly ISerialPortFactory _portFactory;
        /// <summary>
        /// Every source address heard except the host addresses; ClosePort does not clear it, so
        /// addresses from earlier connections remain.
        /// </summary>
        private readonly HashSet<byte> _heardAddresses = new HashSet<byte>();
        /// <summary>
        /// Filter for CommunicatingAddresses; an empty list reports every heard address.
        /// </summary>
        private readonly List<byte> _requestedAddresses;
        /// <summary>
        /// Set by the reader thread when an accepted answer arrives; Ping resets it before sending.
        /// </summary>
        private readonly ManualResetEvent _pingReceived = new ManualResetEvent(false);
        /// <summary>
        /// Joins ISO 11783 frames into messages; used only from ProcessLine on the reader thread.
        /// </summary>
        private readonly IsoCanMessageAssembler _assembler = new IsoCanMessageAssembler();
        private ISerialPort2 _port;
        private Thread _readThread;
        /// <summary>
        /// Both flags cross threads, hence volatile. _stopReading ends the reader at its next loop.
        /// _awaitingPing is true only while Ping waits, so frames outside a ping never signal
        /// _pingReceived.
        /// </summary>
        private volatile bool _stopReading;
        private volatile bool _awaitingPing;

        public SerialCanPort(string portName, IEnumerable<byte> moduleAddresses, ISerialPortFactory factory,
            ICanPortDetector detector, IDeviceLogger logger)
        {
            PortName = portName;
            // The addresses are copied, so later changes to the caller's sequence do not alter the
            // filter.
            _requestedAddresses = moduleAddresses?.ToList() ?? new List<byte>();
            _portFactory = factory ?? new DefaultSerialPortFactory();
            _detector = detector ?? new DefaultCanPortDetector();
            Logger = logger;
        }

        public SerialCanPort(string portName, IEnumerable<byte> moduleAddresses, ICanPortDetector detector, IDeviceLogger logger)
            : this(portName, moduleAddresses, null, detector, logger)
        {
        }

        public SerialCanPort(IDeviceLogger logger, ICanPortDetector detector, ISerialPortFactory portFactory = null)
            : this(null, null, portFactory, detector, logger)
        {
        }

        public SerialCanPort(IDeviceLogger logger)
            : this(null, null, null, null, logger)
        {
        }

        /// <summary>Logs every frame in and out at debug level.</summary>
        public static bool CANLoggingEnabled { get; set; }

        /// <summary>
        /// Set when a port could not be closed (its reader did not stop): the process must then be
        /// ended by force on exit.
        /// </summary>
        public static bool RequiresProcessKill { get; private set; }

        public event EventHandler<CanDataReceivedEventArgs> CanDataReceived;

        public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived;

        /// <summary>Raised for ISO 11783 frames that are not HM800 messages.</summary>
        public event EventHandler<CanFrameEventArgs> UnprocessedDataReceived;

        /// <summary>The port to open; empty or "ATO:" to search every port.</summary>
        public string PortName { get; set; }

        /// <summary>The port the converter was found on.</summary>
        public string ConnectedPortName { get; private set; }

        /// <summary>
        /// Read by TryOpen for each candidate, so a change applies from the next Open.
        /// </summary>
        public int BaudRate { get; set; } = DefaultBaudRate;

        public int DetectionTimeout { get; set; } = DefaultDetectionTimeout;

        /// <summary>How long the modules' answers to the broadcast ping are collected after the converter answered (ms).</summary>
        public int ModuleDetectionTime { get; set; } = 250;

        /// <summary>
        /// Set only after a converter answered; the reader clears it on a read failure, which also
        /// silences later read errors.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// True while TryOpen pings a candidate and collects module answers, for each candidate in
        /// turn.
        /// </summary>
        public bool IsDetectingModules { get; private set; }

        /// <summary>
        /// Returns a sorted copy. Example: heard {0x25, 0x12, 0x30} with requested {0x12, 0x30}
        /// gives [0x12, 0x30]; with nothing requested it gives [0x12, 0x25, 0x30].
        /// </summary>
        public IEnumerable<byte> CommunicatingAddresses
        {
            get
            {
                lock (_addressGate)
                {
                    return _heardAddresses
                        .Where(a => _requestedAddresses.Count == 0 || _requestedAddresses.Contains(a))
                        .OrderBy(a => a)
                        .ToList();
                }
            }
        }

        protected IDeviceLogger Logger { get; }

        /// <summary>
        /// Holds _gate for the whole search, which can take DetectionTimeout per port plus
        /// ModuleDetectionTime, so Dispose waits until it ends. Opening an open port does nothing.
        /// </summary>
        public virtual void Open()
        {
            lock (_gate)
            {
                if (IsOpen)
                    return;

                // FTDI ports come first, then every other listed port; Union drops names listed
                // twice when they match exactly.
                var candidates = IsAutoPortName(PortName)
                    ? SerialPort.FindFTDIPorts(Logger).Union(SerialPort.AvailablePortNames).ToList()
                    : new List<string> { PortName };

                Exception lastError = null;
                // Ports are tried in order and the first answering one wins; a port that throws is
                // closed and the search goes on.
                foreach (var candidate in candidates)
                {
                    try
                    {
                        if (TryOpen(candidate))
                        {
                            ConnectedPortName = candidate;
                            IsOpen = true;
                            Logger?.InfoFormatted("CAN converter found on {0}", candidate);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        lastError = ex;
                        Logger?.DebugFormatted("Failed to open CAN converter on {0}: {1}", candidate, ex.Message);
                        // Also stops the reader thread started for this candidate.
                        ClosePort();
                    }
                }

                // Reached when no candidate answered; the inner exception is the last one thrown,
                // or null if every candidate was silent.
                throw new IOException(candidates.Count == 0
                    ? "No serial port is available for the CAN converter."
                    : $"No CAN converter answered on {string.Join(", ", candidates)}.", lastError);
            }
        }

        /// <summary>
        /// Leaves _port and _readThread set only on success. A silent port is closed here; a
        /// throwing one is closed by Open.
        /// </summary>
        private bool TryOpen(string portName)
        {
            _port = _portFactory.Create(portName, BaudRate, Logger);
            // The short read timeout wakes the reader every 100 ms so it can see _stopReading.
            _port.ReadTimeout = 100;
            _port.WriteTimeout = 1000;
            // Subscribed before Open so line errors during detection reach the handler, where
            // RaiseReadError drops them until IsOpen is set.
            _port.ErrorReceived += WhenSerialErrorIsReceived;
            _port.Open();

            // Close any channel left open, set the bit rate and open the channel.
            _port.Write("\rC\r" + DefaultBitRateCommand + "\rO\r");

            // Cleared because ClosePort of an earlier candidate left it set.
            _stopReading = false;
            _readThread = new Thread(ReadLoop) { IsBackground = true, Name = "Serial CAN " + portName };
            _readThread.Start();

            IsDetectingModules = true;
            try
            {
                if (Ping(DetectionTimeout, true))
                {
                    // Waiting after the converter answered lets modules' replies to the broadcast
                    // ping reach _heardAddresses before Open returns.
                    Thread.Sleep(ModuleDetectionTime);
                    return true;
                }
            }
            finally
            {
                IsDetectingModules = false;
            }

            ClosePort();
            return false;
        }

        /// <summary>
        /// Sends the ping packets and waits for an answer the detector accepts.
        /// </summary>
        private bool Ping(int timeout, bool broadcast)
        {
            // Reset first so a signal left from an earlier ping cannot count as this answer.
            _pingReceived.Reset();
            // Set before the packets go out, since the reader may see an answer before WriteFrame
            // returns.
            _awaitingPing = true;
            try
            {
                WriteFrame(_detector.CanConverterPingPacket);
                if (broadcast)
                    WriteFrame(_detector.BroadcastPingPacket);

                // False when timeout ms pass without an accepted frame; write exceptions reach the
                // caller, with _awaitingPing still cleared.
                return _pingReceived.WaitOne(timeout);
            }
            finally
            {
                _awaitingPing = false;
            }
        }

        /// <summary>
        /// Pings only the converter. With DefaultCanPortDetector, any frame read during the wait,
        /// such as a node's heartbeat, also counts.
        /// </summary>
        public bool CheckConnection()
        {
            // A closed or lost port gives false without writing.
            if (!IsOpen || _port == null || !_port.IsOpen)
                return false;

            try
            {
                return Ping(DefaultCheckConnectionTimeout, false);
            }
            catch (Exception ex)
            {
                Logger?.Debug("CAN connection check failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the message's frames in order and stops at the first failure, returning its code;
        /// frames already sent stay sent.
        /// </summary>
        public int Write(CanData data)
        {
            foreach (var frame in CanFrame.CreateDataFrames(data))
            {
                var result = Write(frame);
                if (result != 0)
                    return result;
            }

            return 0;
        }

        /// <summary>
        /// Write failures are not thrown: they are logged, raised as WriteError with the frame, and
        /// returned as the CommandNotSent code.
        /// </summary>
        public int Write(CanFrame frame)
        {
            try
            {
                WriteFrame(frame);
                return 0;
            }
            catch (Exception ex)
            {
                Logger?.ErrorFormatted("Failed to write CAN frame {0}: {1}", frame, ex.Message);
                RaiseCanErrorReceived(new CanErrorReceivedEventArgs(CanError.WriteError, frame, ex));
                return (int)HM800CommandCode.CommandNotSent;
            }
        }

        private void WriteFrame(CanFrame frame)
        {
            // Read once so a concurrent ClosePort nulling _port cannot change the port between the
            // check and the write.
            var port = _port;
            if (port == null || !port.IsOpen)
                throw new InvalidOperationException("The CAN port is not open.");

            if (CANLoggingEnabled)
                Logger?.DebugFormatted("OUT: {0}", frame);

            lock (_writeGate)
                port.Write(EncodeFrame(frame));
        }

        /// <summary>
        /// The serial line text of a frame, e.g. "T18EF1000" + "2" + "0800" + CR.
        /// </summary>
        public static string EncodeFrame(CanFrame frame)
        {
            // Example: standard id 0x123 with data {0x01, 0xAB} gives "t123" + "2" + "01AB" + CR.
            // The length is one decimal digit, enough for 0 to 8 bytes.
            var text = new StringBuilder();
            text.Append(frame.IsExtended ? 'T' : 't');
            text.Append(frame.IsExtended ? frame.Id.ToString("X8") : frame.Id.ToString("X3"));
            text.Append(frame.Data.Length.ToString(CultureInfo.InvariantCulture));
            foreach (var b in frame.Data)
                text.Append(b.ToString("X2"));
            text.Append('\r');
            return text.ToString();
        }

        /// <summary>
        /// Reads a frame line ("t"/"T" lines); null for any other line.
        /// </summary>
        public static CanFrame DecodeFrame(string line)
        {
            // Malformed input gives null instead of an exception. Trace of "t123201AB": id length
            // 3; "123" gives 0x123; '2' gives length 2; the line needs at least 2+3+4 = 9
            // characters; data is read from index 5 as 0x01, 0xAB. Characters after the data are
            // ignored.
            if (string.IsNullOrEmpty(line) || (line[0] != 't' && line[0] != 'T'))
                return null;

            var extended = line[0] == 'T';
            var idLength = extended ? 8 : 3;
            if (line.Length < 1 + idLength + 1)
                return null;

            if (!uint.TryParse(line.Substring(1, idLength), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id))
                return null;

            // Subtracting '0' maps any non-digit outside 0..8, e.g. 'A' gives 17, so it is refused
            // below.
            var length = line[1 + idLength] - '0';
            if (length < 0 || length > 8 || line.Length < 2 + idLength + length * 2)
                return null;

            var data = new byte[length];
            for (var i = 0; i < length; i++)
            {
                if (!byte.TryParse(line.Substring(2 + idLength + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
                    return null;
            }

            return new CanFrame(id, extended, data);
        }

        /// <summary>
        /// Runs on the reader thread until _stopReading is set, the port is gone, or a read fails,
        /// assembling CR-terminated lines from the bytes.
        /// </summary>
        private void ReadLoop()
        {
            var buffer = new byte[256];
            var line = new StringBuilder();

            while (!_stopReading)
            {
                int count;
                try
                {
                    var port = _port;
                    if (port == null)
                        break;
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    // A timeout only means no data; looping rechecks _stopReading.
                    continue;
                }
                catch (Exception ex)
                {
                    // A failure after _stopReading comes from ClosePort closing the port, so it is
                    // not reported.
                    if (_stopReading)
                        break;

                    // IO and access errors, as when the converter is unplugged, become
                    // AccessDenied; anything else becomes ReadError.
                    var error = ex is UnauthorizedAccessException || ex is IOException ? CanError.AccessDenied : CanError.ReadError;
                    Logger?.ErrorFormatted("Reading the CAN port failed: {0}", ex.Message);

                    // IsOpen is cleared before raising, so the failure is raised once and later
                    // read errors are dropped. During detection, with IsOpen false, nothing is
                    // raised.
                    if (IsOpen)
                    {
                        IsOpen = false;
                        RaiseCanErrorReceived(new CanErrorReceivedEventArgs(error, null, ex));
                    }

                    // Any read failure ends the thread; nothing here reopens the port.
                    break;
                }

                for (var i = 0; i < count; i++)
                {
                    // Each byte becomes one char, so the protocol's ASCII text is read as is.
                    var c = (char)buffer[i];
                    // A BEL also discards any partly read line.
                    if (c == '\a')
                    {
                        Logger?.Debug("The CAN converter refused a command");
                        RaiseReadError(new CanErrorReceivedEventArgs(CanError.InvalidPacket));
                        line.Clear();
                    }
                    else if (c == '\r')
                    {
                        ProcessLine(line.ToString());
                        line.Clear();
                    }
                    else if (c != '\n')
                    {
                        // Line feeds are dropped, so CR and CR LF both end a line.
                        line.Append(c);
                    }
                }
            }
        }

        /// <summary>
        /// Empty lines and lines starting with z or Z carry no frame and are skipped.
        /// </summary>
        private void ProcessLine(string line)
        {
            if (line.Length == 0 || line[0] == 'z' || line[0] == 'Z')
                return;

            var frame = DecodeFrame(line);
            if (frame == null)
            {
                // Only malformed frame lines are reported; other unknown lines are ignored.
                if (line[0] == 't' || line[0] == 'T')
                    RaiseReadError(new CanErrorReceivedEventArgs(CanError.InvalidPacket));
                return;
            }

            if (CANLoggingEnabled)
                Logger?.DebugFormatted("IN: {0}", frame);

            // Extended frames give their SourceAddress, standard ids their low 7 bits; e.g. id
            // 0x725 gives 0x25.
            var source = frame.IsExtended ? frame.SourceAddress : (byte)(frame.Id & 0x7F);
            lock (_addressGate)
            {
                // Host addresses are excluded so the host's own frames are not listed as modules.
                if (source != CanData.HM800HostAddress && source != CanData.HostNodeId)
                    _heardAddresses.Add(source);
            }

            // With RequiredNodeId set, only frames from that node count as an answer.
            if (_awaitingPing && _detector.ValidatePingPacket(frame) &&
                (_detector.RequiredNodeId == null || _detector.RequiredNodeId == source))
            {
                _pingReceived.Set();
                // An HM800 frame carrying the check sequence number is consumed as the ping
                // answer. Other accepted frames go on to be processed as data.
                if (frame.IsHM800Frame && frame.Data.Length > 1 && frame.Data[1] == _detector.CheckConnectionSequenceNumber)
                    return;
            }

            CanData data;
            try
            {
                // CANopen frames convert on their own; other frames go to the assembler. When it
                // takes a frame but yields no data, nothing is raised.
                if (frame.IsCanOpen)
                {
                    data = frame.ToCanData();
                }
                else if (!_assembler.TryAdd(frame, out data))
                {
                    // Frames the assembler refuses are passed on raw, on the reader thread.
                    UnprocessedDataReceived?.Invoke(this, new CanFrameEventArgs(frame));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Conversion failures become InvalidPacket errors instead of ending the reader
                // thread.
                RaiseReadError(new CanErrorReceivedEventArgs(CanError.InvalidPacket, frame, ex));
                return;
            }

            if (data != null)
                RaiseCanDataReceived(new CanDataReceivedEventArgs(data));
        }

        /// <summary>
        /// Raised by the serial port on its own thread; passed on only while the port is open.
        /// </summary>
        private void WhenSerialErrorIsReceived(object sender, SerialErrorReceivedEventArgs2 e)
        {
            Logger?.WarnFormatted("Serial error on the CAN port: {0}", e.EventType);
            RaiseReadError(new CanErrorReceivedEventArgs(CanError.PortError));
        }

        /// <summary>
        /// Handler exceptions are caught and logged so they do not end the reader thread.
        /// </summary>
        protected virtual void RaiseCanDataReceived(CanDataReceivedEventArgs e)
        {
            try
            {
                CanDataReceived?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                Logger?.Error($"Handling received CAN data {e.Data} failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Errors read while a port is still being tried are not raised: they only mean that no
        /// converter is there.
        /// </summary>
        private void RaiseReadError(CanErrorReceivedEventArgs e)
        {
            if (IsOpen)
                RaiseCanErrorReceived(e);
        }

        /// <summary>
        /// Called from the reader thread for read errors and from the writing thread for write
        /// errors.
        /// </summary>
        protected virtual void RaiseCanErrorReceived(CanErrorReceivedEventArgs e)
        {
            CanErrorReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Example: " ato: " trims to "ato:", which matches ignoring case, so it gives true; "COM3"
        /// gives false.
        /// </summary>
        private static bool IsAutoPortName(string portName)
        {
            return string.IsNullOrWhiteSpace(portName) ||
                   AutoPortNames.Any(n => string.Equals(n, portName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Order matters. _stopReading is set first so the reader treats the coming failure as a
        /// stop. _port is nulled so writers and the reader see no port. Then the channel is closed
        /// with C, the port closed, and the reader joined.
        /// </summary>
        private void ClosePort()
        {
            _stopReading = true;
            var port = _port;
            _port = null;
            if (port != null)
            {
                try
                {
                    if (port.IsOpen)
                        port.Write("C\r");
                }
                catch (Exception)
                {
                    // The converter is gone; closing the port is all that is left.
                }

                // Unsubscribed so a disposed port cannot raise errors into this instance.
                port.ErrorReceived -= WhenSerialErrorIsReceived;
                try
                {
                    port.Close();
                    port.Dispose();
                }
                catch (Exception ex)
                {
                    Logger?.Warn("Failed to close the CAN port", ex);
                }
            }

            var thread = _readThread;
            _readThread = null;
            // The current-thread check avoids a join that could never finish. A reader still
            // running after 2 s sets RequiresProcessKill.
            if (thread != null && thread != Thread.CurrentThread && !thread.Join(2000))
            {
                Logger?.Error("The CAN port reader did not stop");
                RequiresProcessKill = true;
            }
        }

        /// <summary>
        /// IsOpen is cleared first, so no read errors are raised during shutdown.
        /// </summary>
        public void Dispose()
        {
            lock (_gate)
            {
                IsOpen = false;
                ClosePort();
            }
        }
    }
}
