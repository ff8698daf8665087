/*
 * Wraps the FTDI D2XX driver DLL as a serial port behind ISerialPort2. A port name is resolved to
 * a device by COM number, numeric id or location, or serial number by enumerating the attached
 * devices; the device is then opened by location and set to 8 data bits, 1 stop bit, no parity and
 * no flow control. Open, Close and Dispose share a semaphore: Open sets the handle, an I/O
 * cancellation source and a one-second line status timer, and DisableSync stops the timer, cancels
 * I/O so a blocked Read wakes, then closes the handle. Reads block on a driver event handle,
 * writes are serialized under a lock, and native statuses go through CheckError, which throws on
 * anything but FT_OK.
 */
using AsyncAwaitBestPractices;
using Microsoft.Win32.SafeHandles;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static ELBELIA.Devices.CAN.FtdiD2xxPort.FtdiNative;

namespace ELBELIA.Devices.CAN
{
    public class FtdiD2xxPort : ISerialPort2, IDisposable
    {
        /// <summary>
        /// Snapshot of one entry from the driver's device list; Location is what OpenDevice and
        /// GetComPortNumber pass to FT_OpenEx with FT_OPEN_BY_LOCATION.
        /// </summary>
        public class FtdiDeviceInfo
        {
            public FtdiDeviceInfo(int id, int location, int type, string serialNumber, string description)
            {
                Id = id;
                Location = location;
                SerialNumber = serialNumber;
                Description = description;
                Type = type;
            }

            public int Id { get; }

            public int Location { get; }

            public string SerialNumber { get; }

            public string Description { get; }

            public int Type { get; }

            /// <summary>
            /// Null when the driver assigned no COM port or when opening the device to ask for it
            /// failed.
            /// </summary>
            public int? ComPort { get; set; }

            /// <summary>
            /// Briefly opens the device by location and asks the driver for its COM number; the
            /// using declaration closes the handle on leaving the try. Any failure, including a
            /// failed open, leaves ComPort null rather than throwing, so enumeration keeps going.
            /// </summary>
            internal void GetComPortNumber()
            {
                try
                {
                    CheckError(FT_OpenEx((uint)Location, FT_OPEN_FLAGS.FT_OPEN_BY_LOCATION, out nint deviceHandle), "FT_Open");

                    using FtdiSafeHandle safeHandle = new FtdiSafeHandle(deviceHandle, true);
                    CheckError(FT_GetComPortNumber(safeHandle, out uint comPortNo), "FT_Open");

                    ComPort = (int)comPortNo;
                }
                catch { ComPort = null; }
            }

            public override string ToString()
            {
                return $"serial:{SerialNumber},loc:{Location},com:{(ComPort.HasValue ? $"COM{ComPort}" : "n/a")}";
            }

            /// <summary>
            /// Builds a name that TryFindDeviceInfo can resolve again: COM3 gives "ftdi:COM3",
            /// matched by COM number; with no COM port, location 273 gives "ftdi:273", matched by
            /// Id or Location.
            /// </summary>
            public string GetPortIdentifier()
            {
                if (ComPort.HasValue)
                    return $"{FtdiPortIdentifierPrefix}COM{ComPort}";

                return $"{FtdiPortIdentifierPrefix}{Location}";
            }
        }

        private const int DefaultBaudRate = 115200;
        public const int FtdiBufferSize = 16384;
        public const string FtdiPortIdentifierPrefix = "ftdi:";

        /// <summary>
        /// Not anchored, so IsFtdiPortIdentifier is true when the prefix appears anywhere in the
        /// name.
        /// </summary>
        private static readonly Regex FtdiPortIdentifierRegex = new Regex($"{FtdiPortIdentifierPrefix}(.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Both groups are optional or may be empty, so this matches any input; group 2 is the name
        /// with a leading "ftdi:" removed.
        /// </summary>
        private static readonly Regex FtdiPortNameRegex = new Regex( "(ftdi:)?(.*)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Group 2 holds the COM digits, so "COM7" and "ftdi:COM7" both give 7.
        /// </summary>
        private static readonly Regex ComPortNameRegex = new Regex( "(ftdi:)?COM(\\d+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Evaluated once on first use; if the DLL cannot be loaded or the call fails,
        /// uint.MaxValue is cached as the marker that D2XX is unavailable.
        /// </summary>
        private static readonly Lazy<uint> FtdiLibraryVersion = new Lazy<uint>(() =>
        {
            try
            {
                CheckError(FT_GetLibraryVersion(out uint dllVersion), "FT_GetLibraryVersion");

                return dllVersion;
            }
            catch
            {
                return uint.MaxValue;
            }
        });

        /// <summary>
        /// Null whenever the port is closed; BytesToRead, Read and CheckLineStatus test it before
        /// calling the driver.
        /// </summary>
        private FtdiSafeHandle? _deviceHandle;
        private CancellationTokenSource? _ioCancellationTokenSource;
        private Timer? _lineStatusTimer;

        /// <summary>
        /// Leaves PortName empty, so Open throws until a name is assigned.
        /// </summary>
        public FtdiD2xxPort(IDeviceLogger logger)
            : this(string.Empty, DefaultBaudRate, logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Serializes Open, Close and Dispose so a handle is never being opened and torn down at
        /// the same time.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        private readonly object _writeLock = new object();
        /// <summary>
        /// Manual-reset event handed to the driver in Read and also set by I/O cancellation; Read
        /// resets it before each wait.
        /// </summary>
        private readonly EventWaitHandle _readWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);

        public FtdiD2xxPort(string portName, int baudRate, IDeviceLogger logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            PortName = portName;
            BaudRate = baudRate;
        }

        protected IDeviceLogger Logger { get; }

        public static bool IsFtdiD2xxAvailable => FtdiLibraryVersion.Value != uint.MaxValue;

        public string PortName { get; set; }
        public int ReadTimeout { get; set; }
        public int BaudRate { get; set; }
        /// <summary>
        /// Bytes the driver has queued for reading; 0 when the port is closed or the status query
        /// fails, never an exception.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                if (_deviceHandle is null)
                    return 0;

                try
                {
                    CheckError(FT_GetQueueStatus(_deviceHandle, out uint amountInRxQueue), "FT_GetStatus", Logger);

                    return (int)amountInRxQueue;
                }
                catch { return 0; }
            }
        }
        public int WriteTimeout { get; set; }

        public bool IsOpen { get; private set; }

        public event EventHandler<SerialErrorReceivedEventArgs2>? ErrorReceived;

        /// <summary>
        /// Accessors ignore the handler, so PinChanged is never raised.
        /// </summary>
        public event EventHandler<SerialPinChangedEventArgs2> PinChanged
        {
            add { /* Not supported */}
            remove { /* Not supported */}
        }

        /// <summary>
        /// Holds the connection lock for the whole open; a second call while already open returns
        /// without touching the device.
        /// </summary>
        public void Open()
        {
            _connectionLock.Wait();

            try
            {
                if (IsOpen)
                    return;

                if (string.IsNullOrWhiteSpace(PortName))
                    throw new InvalidOperationException("The port name is empty");

                FtdiSafeHandle deviceHandle = OpenDevice();

                // If configuration fails the freshly opened handle is disposed here, because it
                // has not yet been stored in _deviceHandle where DisableSync could reach it.
                try { ConfigureDevice(deviceHandle); }
                catch { deviceHandle.Dispose(); throw; }

                _deviceHandle = deviceHandle;
                _ioCancellationTokenSource = new CancellationTokenSource();
                // First line status poll comes one second after opening, then once per second
                // until DisableSync disposes the timer.
                _lineStatusTimer = new Timer(CheckLineStatus, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

                IsOpen = true;
                return;
            }
            catch
            {
                try { DisableSync(); } catch { /* Just make sure the connection is actually disabled */ }

                throw;
            }
            finally
            {
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: DisableSync returns at once when the port is not open.
        /// </summary>
        public void Close()
        {
            _connectionLock.Wait();

            try { DisableSync(); } 
            finally { _connectionLock.Release(); }
        }

        /// <summary>
        /// The native write takes the buffer from index 0, so a nonzero offset is copied into a
        /// rented array first. Example: offset 3, length 10 copies data[3..12] to
        /// rentedBuffer[0..9] and writes 10 bytes; the rented array may be longer but only length
        /// bytes are sent.
        /// </summary>
        public void Write(byte[] data, int offset, int length)
        {
            if (offset > 0)
            {
                byte[] rentedBuffer = ArrayPool<byte>.Shared.Rent(length);

                try
                {
                    Array.Copy(data, offset, rentedBuffer, 0, length);

                    WriteToDevice(rentedBuffer, length);
                }
                finally
                {
                    ArrayPool<byte>.Shared.Return(rentedBuffer, false);
                }
            }
            else
            {
                WriteToDevice(data, length);
            }
        }

        /// <summary>
        /// Only tears the connection down when open, waiting up to five seconds for the connection
        /// lock, then disposes the semaphore, so the object cannot be reopened afterwards.
        /// </summary>
        public void Dispose()
        {
            if (IsOpen)
            {
                _connectionLock.Wait(TimeSpan.FromSeconds(5));

                try { DisableSync();  }
                finally
                {
                    _connectionLock.Release();
                }
            }

            _connectionLock.Dispose();
        }

        /// <summary>
        /// Returns 0 instead of throwing when the port is closed during the wait or no byte
        /// actually arrived; throws InvalidOperationException if the port was never opened or is
        /// already closed.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                FtdiSafeHandle? deviceHandle = _deviceHandle;
                EventWaitHandle? waitHandle = _readWaitHandle;

                if (deviceHandle is null || waitHandle is null)
                    throw new InvalidOperationException("The device connection was not available");

                CancellationToken cancellationToken = _ioCancellationTokenSource?.Token ?? CancellationToken.None;

                // Cancelling the I/O token sets the same event, so CancelIo wakes a blocked
                // WaitOne.
                using (cancellationToken.Register(() => waitHandle.Set()))
                {
                    waitHandle.Reset();

                    CheckError(FT_SetEventNotification(deviceHandle, FT_NOTIFICATION_EVENT.FT_EVENT_RXCHAR,
                                                     waitHandle.SafeWaitHandle), "FT_SetEventNotification", Logger);

                    // The queue is checked after registering the event: bytes that arrived earlier
                    // skip the wait, and bytes arriving later signal the event, so none are missed
                    // between the two steps.
                    CheckError(FT_GetQueueStatus(deviceHandle, out uint queuedBeforeWait), "FT_GetQueueStatus", Logger);

                    // Unless bytes are already queued, blocks until the driver signals a received
                    // byte or the I/O token is cancelled by Close or Dispose, which sets the same
                    // handle. ReadTimeout is not applied here, so a read with no traffic waits
                    // until the port is closed.
                    if (queuedBeforeWait == 0)
                        waitHandle.WaitOne();

                    if (cancellationToken.IsCancellationRequested)
                        return 0;

                    CheckError(FT_GetStatus(deviceHandle, out uint amountInRxQueue, out uint _, out FT_NOTIFICATION_EVENT eventStatus), "FT_GetStatus", Logger);

                    // After a real wait, a wake without the RXCHAR flag is treated as no data; an
                    // empty queue returns 0 in either case.
                    if ((queuedBeforeWait == 0 && !eventStatus.HasFlag(FT_NOTIFICATION_EVENT.FT_EVENT_RXCHAR)) || amountInRxQueue <= 0)
                        return 0;

                    // Never reads more than the caller asked for; with 100 bytes queued and count
                    // 64, 64 bytes are read and 36 stay queued for the next call.
                    long readByteCount = Math.Min(amountInRxQueue, count);

                    if (offset > 0 && readByteCount > 0)
                    {
                        // Same reason as in Write: FT_Read fills from index 0, so with an offset
                        // the bytes are read into a rented array and copied to buffer[offset..].
                        byte[] rentedBuffer = ArrayPool<byte>.Shared.Rent((int)readByteCount);

                        try
                        {
                            CheckError(FT_Read(deviceHandle, rentedBuffer,
                                (uint)readByteCount, out uint rentedBytesRead), "FT_Read", Logger);

                            Array.Copy(rentedBuffer, 0, buffer, offset, (int)rentedBytesRead);

                            return (int)rentedBytesRead;
                        }
                        finally
                        {
                            ArrayPool<byte>.Shared.Return(rentedBuffer, false);
                        }
                    }

                    CheckError(FT_Read(deviceHandle, buffer, 
                        (uint)readByteCount, out uint bytesRead), "FT_Read", Logger);

                    return (int)bytesRead;
                }
            }
            catch (OperationCanceledException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Timer callback on a thread pool thread. The shift takes the second byte of the modem
        /// status word and 0xE keeps its bits 1 to 3, which are cast directly to SerialError2; for
        /// status 0x0A30 the masked value is 0x0A. All exceptions are swallowed so the timer keeps
        /// running.
        /// </summary>
        private void CheckLineStatus(object? state)
        {
            try
            {
                if (_deviceHandle is null)
                    return;

                CheckError(FT_GetModemStatus(_deviceHandle, out uint modemStatus), "FT_GetModemStatus");

                uint lineStatusMask = (modemStatus >> 8) & 0xFF;

                SerialError2 error = (SerialError2)(lineStatusMask & 0xE);

                if (error == SerialError2.None)
                    return;

                if (ErrorReceived is not null)
                {
                    // The handler runs on its own task and SafeFireAndForget absorbs its
                    // exceptions, so a slow or failing subscriber does not hold up or break the
                    // poll.
                    Task.Run(() => ErrorReceived?.Invoke(this, new SerialErrorReceivedEventArgs2(error)), CancellationToken.None)
                        .SafeFireAndForget();
                }
            }
            catch { /* Just make sure no exceptions are thrown here */ }
        }

        /// <summary>
        /// Encodes as UTF-8 into a rented array sized by the exact byte count; "é" is one char but
        /// two bytes, and only byteCount bytes are written even if the array is larger.
        /// </summary>
        public void Write(string text)
        {
            int byteCount = Encoding.UTF8.GetByteCount(text);

            byte[] rentedBuffer = ArrayPool<byte>.Shared.Rent(byteCount);

            try
            {
                Encoding.UTF8.GetBytes(text, 0, text.Length, rentedBuffer, 0);

                WriteToDevice(rentedBuffer, byteCount);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(rentedBuffer, false);
            }
        }

        /// <summary>
        /// Single write path for all overloads; the lock keeps concurrent writes from interleaving
        /// and the open check runs inside it. A short write throws, e.g. 7 of 10 bytes gives
        /// "Incomplete write: 7/10 bytes written".
        /// </summary>
        private void WriteToDevice(byte[] data, int length)
        {
            lock (_writeLock)
            {
                if (!IsOpen || _deviceHandle is null)
                    throw new InvalidOperationException("The device connection was not available");

                CheckError(FT_Write(_deviceHandle, data, (uint)length, out uint bytesWritten), "FT_Write", Logger);

                if (bytesWritten < length)
                    throw new InvalidOperationException($"Incomplete write: {bytesWritten}/{length} bytes written");
            }
        }

        /// <summary>
        /// Resolves PortName against the current device list and opens by location, since Location
        /// is known for every enumerated device.
        /// </summary>
        private FtdiSafeHandle OpenDevice()
        {
            FtdiDeviceInfo? deviceInfo = TryFindDeviceInfo(PortName);

            if (deviceInfo is null)
                throw new InvalidOperationException("A device could not be determined from the port name");

            CheckError(FT_OpenEx((uint)deviceInfo.Location, FT_OPEN_FLAGS.FT_OPEN_BY_LOCATION, out nint deviceHandle), "FT_Open", Logger);

            return new FtdiSafeHandle(deviceHandle, true);
        }

        /// <summary>
        /// A COM pattern wins first; otherwise a numeric identifier matches either the driver Id or
        /// the Location, and anything else is compared to the serial number ignoring case. Throws
        /// for names like "" or "ftdi:" that leave no identifier; returns null when nothing
        /// attached matches.
        /// </summary>
        private static FtdiDeviceInfo? TryFindDeviceInfo(string portName)
        {
            int? comPort = null;

            string identifier = string.Empty;

            Match match = ComPortNameRegex.Match(portName);

            if (match.Success && int.TryParse(match.Groups[2].Value, out int serialNumber))
            {
                comPort = serialNumber;
            }
            else
            {
                match = FtdiPortNameRegex.Match(portName);

                if (!match.Success)
                    throw new InvalidOperationException("A device could not be determined from the port name");

                identifier = match.Groups[2].Value;

                if (string.IsNullOrWhiteSpace(identifier))
                    throw new InvalidOperationException("A device could not be determined from the port name");
            }

            IReadOnlyList<FtdiDeviceInfo> deviceInfos = EnumerateDevices();

            return comPort.HasValue ? deviceInfos.FirstOrDefault(d => d.ComPort == comPort) :
                (int.TryParse(identifier, out int id) ? deviceInfos.FirstOrDefault(d => d.Id == id || d.Location == id) :
                    deviceInfos.FirstOrDefault(d => d.SerialNumber.Equals(identifier, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Order matters only at the end: both queues are purged after all settings, so bytes
        /// received or queued under the old configuration are discarded. Timeouts come from
        /// ReadTimeout and WriteTimeout as they are when Open runs; the USB input transfer size is
        /// FtdiBufferSize and output is left at 0.
        /// </summary>
        private void ConfigureDevice(FtdiSafeHandle deviceHandle)
        {
            CheckError(FT_SetBaudRate(deviceHandle, (uint)BaudRate), "FT_SetBaudRate", Logger);
            CheckError(FT_SetDataCharacteristics(deviceHandle, FtdiWordLength.FT_BITS_8, FtdiStopBits.FT_STOP_BITS_1, FtdiParity.FT_PARITY_NONE), "FT_SetDataCharacteristics", Logger);
            CheckError(FT_SetFlowControl(deviceHandle, FtdiFlowControl.FT_FLOW_NONE, 0, 0), "FT_SetFlowControl", Logger);
            CheckError(FT_SetTimeouts(deviceHandle, (uint)ReadTimeout, (uint)WriteTimeout), "FT_SetTimeouts", Logger);
            CheckError(FT_SetUSBParameters(deviceHandle, FtdiBufferSize, 0), "FT_SetTimeouts", Logger);

            CheckError(FT_Purge(deviceHandle, FtdiPurge.FT_PURGE_RX | FtdiPurge.FT_PURGE_TX), "FT_Purge", Logger);
        }

        /// <summary>
        /// Converts a D2XX status into an exception; static callers pass no logger, so their
        /// failures are thrown without being logged.
        /// </summary>
        private static void CheckError(FtdiStatus status, string method, IDeviceLogger? logger = null)
        {
            if (status == FtdiStatus.FT_OK)
                return;

            logger?.Error($"FTDI error occurred while executing {method} with status {status}");

            throw new InvalidOperationException($"FTDI operation failed: {method} returned {status}");
        }

        /// <summary>
        /// Cancels the token that Read registered its wake-up on; the source itself is kept until
        /// the next Open replaces it.
        /// </summary>
        private void CancelIo()
        {
            _ioCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Stops the timer first so no new poll starts, cancels I/O so a blocked Read returns 0,
        /// then closes the handle. A close error is only logged, and IsOpen is cleared either way.
        /// </summary>
        private void DisableSync()
        {
            if (!IsOpen)
                return;   

            _lineStatusTimer?.Dispose();
            _lineStatusTimer = null;

            CancelIo();

            try
            {
                CloseDevice();
            }
            catch (Exception ex)
            {
                Logger.Error("An error occurred while closing the FTDI device", ex);
            }

            IsOpen = false;
        }

        /// <summary>
        /// Disposing the safe handle calls FT_Close through ReleaseHandle; the field is cleared in
        /// finally so later calls see a closed port even if disposal threw.
        /// </summary>
        private void CloseDevice()
        {
            if (_deviceHandle is null)
                return;

            try
            {
                _deviceHandle.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Warn("An error occurred while closing the FTDI device", ex);
            }
            finally
            {
                _deviceHandle = null;
            }
        }

        /// <summary>
        /// Returns false both when no device matches and when the match has no COM port; names with
        /// no usable identifier still throw from TryFindDeviceInfo.
        /// </summary>
        public static bool TryGetComPortNumber(string portName, out int comPortNumber)
        {
            FtdiDeviceInfo? deviceInfo = TryFindDeviceInfo(portName);

            if (deviceInfo is null)
            {
                comPortNumber = 0;
                return false;
            }

            if (!deviceInfo.ComPort.HasValue)
            {
                comPortNumber = 0;
                return false;
            }

            comPortNumber = deviceInfo.ComPort.Value;
            return true;
        }

        /// <summary>
        /// Returns an empty list when the DLL is unavailable or reports zero devices; a failing
        /// driver call throws.
        /// </summary>
        public static IReadOnlyList<FtdiDeviceInfo> EnumerateDevices()
        {
            if (!IsFtdiD2xxAvailable)
                return Array.Empty<FtdiDeviceInfo>();

            CheckError(FT_CreateDeviceInfoList(out uint deviceCount), "FT_CreateDeviceInfoList");

            if (deviceCount <= 0)
                return Array.Empty<FtdiDeviceInfo>();

            var devices = new List<FtdiDeviceInfo>();
            // Fixed buffers are reused for every device; the strings end at the first zero byte,
            // or use the whole buffer when none is present.
            byte[] serialBuffer = new byte[16], descriptionBuffer = new byte[64];
            for (int i = 0; i < deviceCount; i++)
            {
                CheckError(FT_GetDeviceInfoDetail((uint)i, out uint _, out uint type, out uint id,
                    out uint locationId, serialBuffer, descriptionBuffer, out nint _), "FT_GetDeviceInfoDetail");

                int index = Array.IndexOf(serialBuffer, (byte)0);
                int len = index >= 0 ? index : serialBuffer.Length;
                string serialNumber = Encoding.ASCII.GetString(serialBuffer, 0, len);

                index = Array.IndexOf(descriptionBuffer, (byte)0);
                len = index >= 0 ? index : descriptionBuffer.Length;
                string description = Encoding.ASCII.GetString(descriptionBuffer, 0, len);

                var deviceInfo = new FtdiDeviceInfo((int)id, (int)locationId, (int)type, serialNumber, description);
                // Opens each device in turn to read its COM number, so enumeration touches every
                // attached device.
                deviceInfo.GetComPortNumber();

                devices.Add(deviceInfo);
            }

            return devices;
        }

        public static bool IsFtdiPortIdentifier(string portName)
        {
            return FtdiPortIdentifierRegex.IsMatch(portName);
        }

        /// <summary>
        /// P/Invoke declarations for ftd2xx.dll; enum values are passed to the driver as their raw
        /// numbers, so they must match the D2XX constants.
        /// </summary>
        internal static class FtdiNative
        {
            /// <summary>
            /// Zero and -1 count as invalid handles; releasing calls FT_Close and reports failure
            /// for any status other than FT_OK.
            /// </summary>
            public sealed class FtdiSafeHandle : SafeHandleZeroOrMinusOneIsInvalid
            {
                public FtdiSafeHandle(nint handle, bool ownsHandle) : base(ownsHandle)
                {
                    SetHandle(handle);
                }

                protected override bool ReleaseHandle()
                {
                    return FT_Close(handle) == FtdiStatus.FT_OK;
                }
            }

            private const string FtdiDllName = "ftd2xx.dll";

            /// <summary>
            /// Bit flags, so one mask can register several events and FT_GetStatus can report
            /// several at once.
            /// </summary>
            [Flags]
            public enum FT_NOTIFICATION_EVENT : uint
            {
                FT_EVENT_RXCHAR = 0x00000001,
                FT_EVENT_MODEM_STATUS = 0x00000002,
                FT_EVENT_LINE_STATUS = 0x00000004
            }

            public enum FT_OPEN_FLAGS : uint
            {
                FT_OPEN_BY_SERIAL_NUMBER = 0x00000001,
                FT_OPEN_BY_DESCRIPTION = 0x00000002,
                FT_OPEN_BY_LOCATION = 0x00000004
            }

            [Flags]
            public enum FtdiPurge : uint
            {
                FT_PURGE_RX = 0x0001,
                FT_PURGE_TX = 0x0002
            }

            public enum FtdiStatus : int
            {
                FT_OK = 0x00,
                FT_INVALID_HANDLE = 0x01,
                FT_DEVICE_NOT_FOUND = 0x02,
                FT_DEVICE_NOT_OPENED = 0x03,
                FT_IO_ERROR = 0x04,
                FT_INSUFFICIENT_RESOURCES = 0x05,
                FT_INVALID_PARAMETER = 0x06,
                FT_INVALID_BAUD_RATE = 0x07,
                FT_DEVICE_NOT_OPENED_FOR_ERASE = 0x08,
                FT_DEVICE_NOT_OPENED_FOR_WRITE = 0x09,
                FT_FAILED_TO_WRITE_DEVICE = 0x0A,
                FT_EEPROM_READ_FAILED = 0x0B,
                FT_EEPROM_WRITE_FAILED = 0x0C,
                FT_EEPROM_ERASE_FAILED = 0x0D,
                FT_EEPROM_NOT_PRESENT = 0x0E,
                FT_EEPROM_NOT_PROGRAMMED = 0x0F,
                FT_INVALID_ARGS = 0x10,
                FT_NOT_SUPPORTED = 0x11,
                FT_OTHER_ERROR = 0x12,
                FT_DEVICE_LIST_NOT_READY = 0x13
            }

            public enum FtdiStopBits : byte
            {
                FT_STOP_BITS_1 = 0,
                FT_STOP_BITS_2 = 2
            }

            public enum FtdiParity : byte
            {
                FT_PARITY_NONE = 0,
                FT_PARITY_ODD = 1,
                FT_PARITY_EVEN = 2,
                FT_PARITY_MARK = 3,
                FT_PARITY_SPACE = 4
            }

            /// <summary>
            /// Modes sit in separate bits of the upper byte; the xOn and xOff bytes passed with it
            /// matter only for FT_FLOW_XON_XOFF.
            /// </summary>
            public enum FtdiFlowControl : ushort
            {
                FT_FLOW_NONE = 0x0000,
                FT_FLOW_RTS_CTS = 0x0100,
                FT_FLOW_DTR_DSR = 0x0200,
                FT_FLOW_XON_XOFF = 0x0400
            }

            public enum FtdiWordLength : byte
            {
                FT_BITS_8 = 8,
                FT_BITS_7 = 7
            }

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_Open(uint deviceNumber, out IntPtr handle);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_Close(IntPtr handle);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_Read(FtdiSafeHandle handle, [Out] byte[] buffer, uint bytesToRead,
                out uint bytesRead);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_Write(FtdiSafeHandle handle, byte[] buffer, uint bytesToWrite,
                out uint bytesWritten);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_GetQueueStatus(FtdiSafeHandle handle, out uint amountInRxQueue);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_SetBaudRate(FtdiSafeHandle handle, uint baudRate);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_SetDataCharacteristics(FtdiSafeHandle handle,
                FtdiWordLength wordLength, FtdiStopBits stopBits, FtdiParity parity);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_SetFlowControl(FtdiSafeHandle handle, FtdiFlowControl flowControl, byte xOn, byte xOff);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_SetTimeouts(FtdiSafeHandle handle, uint readTimeout, uint writeTimeout);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_Purge(FtdiSafeHandle handle, FtdiPurge purgeMask);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_SetUSBParameters(FtdiSafeHandle handle, uint dwInTransferSize, uint dwOutTransferSize);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_GetModemStatus(FtdiSafeHandle handle, out uint modemStatus);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_GetStatus(FtdiSafeHandle handle, out uint amountInRxQueue, out uint amountInTxQueue, out FT_NOTIFICATION_EVENT eventStatus);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_SetEventNotification(FtdiSafeHandle handle, FT_NOTIFICATION_EVENT eventMask, Microsoft.Win32.SafeHandles.SafeWaitHandle eventHandle);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_CreateDeviceInfoList(out uint numDevs);

            /// <summary>
            /// The serial and description arrays must be large enough for the driver to fill;
            /// EnumerateDevices passes 16 and 64 bytes.
            /// </summary>
            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_GetDeviceInfoDetail(uint index, out uint flags, out uint type, out uint id,
                out uint locId, byte[] serial, byte[] description, out nint handle);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_OpenEx(uint arg1, FT_OPEN_FLAGS flags, out nint handle);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_GetComPortNumber(FtdiSafeHandle handle, out uint comPortNumber);

            [DllImport(FtdiDllName)]
            public static extern FtdiStatus FT_GetLibraryVersion(out uint dllVersion);
        }
    }
}
