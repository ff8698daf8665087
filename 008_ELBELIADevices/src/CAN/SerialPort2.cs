/*
 * Hides a serial byte stream behind ISerialPort2 so the CAN port can run over System.IO.Ports or
 * an FTDI D2XX device. DefaultSerialPortFactory chooses between them per port name.
 * SerialPortWrapper forwards each member to a System.IO.Ports.SerialPort and re-raises its error
 * and pin events by casting the library's enum values to the mirrored enums, which therefore use
 * the same numbers. The static SerialPort class lists port names and finds FTDI ports, through the
 * driver or, off Windows, through driver links under /sys/class/tty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ELBELIA.Devices.CAN;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A byte stream to a serial device: System.IO.Ports or the FTDI D2XX driver.
    /// </summary>
    public interface ISerialPort2 : IDisposable
    {
        event EventHandler<SerialErrorReceivedEventArgs2> ErrorReceived;

        event EventHandler<SerialPinChangedEventArgs2> PinChanged;

        string PortName { get; set; }

        int BaudRate { get; set; }

        int ReadTimeout { get; set; }

        int WriteTimeout { get; set; }

        int BytesToRead { get; }

        bool IsOpen { get; }

        void Open();

        void Close();

        /// <summary>
        /// SerialCanPort's reader treats a TimeoutException from this as no data and reads again.
        /// </summary>
        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] data, int offset, int length);

        void Write(string text);
    }

    /// <summary>
    /// Line errors; the values are those of the serial line status bits.
    /// </summary>
    [Flags]
    public enum SerialError2
    {
        /// <summary>
        /// Not a library value; zero so an empty set of flags can be tested.
        /// </summary>
        None = 0,
        RXOver = 1,
        Overrun = 2,
        RXParity = 4,
        Frame = 8,
        TXFull = 256
    }

    public enum SerialPinChange2
    {
        CtsChanged = 8,
        DsrChanged = 16,
        CDChanged = 32,
        Break = 64,
        Ring = 256
    }

    /// <summary>
    /// Makes the serial port for a port name.
    /// </summary>
    public interface ISerialPortFactory
    {
        /// <summary>
        /// SerialCanPort sets the timeouts and calls Open on the result, so the port is handed back
        /// unopened.
        /// </summary>
        ISerialPort2 Create(string portName, int baudRate, IDeviceLogger logger);
    }

    /// <summary>
    /// FTDI D2XX ports for "ftdi:" names where the driver is installed, System.IO.Ports otherwise.
    /// </summary>
    public class DefaultSerialPortFactory : ISerialPortFactory
    {
        public ISerialPort2 Create(string portName, int baudRate, IDeviceLogger logger)
        {
            // An FTDI identifier on a machine without the D2XX driver is handed to System.IO.Ports
            // unchanged.
            if (FtdiD2xxPort.IsFtdiPortIdentifier(portName) && FtdiD2xxPort.IsFtdiD2xxAvailable)
                return new FtdiD2xxPort(portName, baudRate, logger);

            return new SerialPortWrapper(portName, baudRate);
        }
    }

    /// <summary>
    /// ISerialPort2 over System.IO.Ports.SerialPort.
    /// </summary>
    public class SerialPortWrapper : ISerialPort2
    {
        private readonly System.IO.Ports.SerialPort _port;

        public SerialPortWrapper(string portName, int baudRate)
        {
            // The library port is created closed; Open opens it.
            _port = new System.IO.Ports.SerialPort(portName, baudRate);
            // Handlers receive this wrapper as sender, not the inner library port.
            _port.ErrorReceived += (s, e) => ErrorReceived?.Invoke(this, new SerialErrorReceivedEventArgs2((SerialError2)e.EventType));
            _port.PinChanged += (s, e) => PinChanged?.Invoke(this, new SerialPinChangedEventArgs2((SerialPinChange2)e.EventType));
        }

        public event EventHandler<SerialErrorReceivedEventArgs2> ErrorReceived;

        public event EventHandler<SerialPinChangedEventArgs2> PinChanged;

        public string PortName { get => _port.PortName; set => _port.PortName = value; }

        public int BaudRate { get => _port.BaudRate; set => _port.BaudRate = value; }

        public int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }

        public int WriteTimeout { get => _port.WriteTimeout; set => _port.WriteTimeout = value; }

        public int BytesToRead => _port.BytesToRead;

        public bool IsOpen => _port.IsOpen;

        public void Open() => _port.Open();

        public void Close() => _port.Close();

        public int Read(byte[] buffer, int offset, int count) => _port.Read(buffer, offset, count);

        public void Write(byte[] data, int offset, int length) => _port.Write(data, offset, length);

        public void Write(string text) => _port.Write(text);

        public void Dispose() => _port.Dispose();

        /// <summary>
        /// The serial ports of FTDI converters: from the D2XX driver where installed, else (Linux)
        /// the tty devices bound to the ftdi_sio driver.
        /// </summary>
        public static List<string> GetFTDIPorts(IDeviceLogger logger)
        {
            var names = new List<string>();
            try
            {
                if (FtdiD2xxPort.IsFtdiD2xxAvailable)
                {
                    names.AddRange(FtdiD2xxPort.EnumerateDevices()
                        .Where(d => d.ComPort.HasValue)
                        .Select(d => "COM" + d.ComPort.Value));
                }
                else if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && Directory.Exists("/sys/class/tty"))
                {
                    foreach (var tty in Directory.GetDirectories("/sys/class/tty"))
                    {
                        var driver = Path.Combine(tty, "device", "driver");
                        var target = new DirectoryInfo(driver).LinkTarget;
                        if (target != null && Path.GetFileName(target) == "ftdi_sio")
                            names.Add("/dev/" + Path.GetFileName(tty));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure returns the names gathered so far, possibly none.
                logger?.Debug("Failed to list the FTDI ports", ex);
            }

            return names;
        }
    }

    /// <summary>
    /// Names of the serial ports present.
    /// </summary>
    public static class SerialPort
    {
        /// <summary>
        /// Lists again on every read.
        /// </summary>
        public static IEnumerable<string> AvailablePortNames => GetPortNames();

        /// <summary>
        /// A failure of the library listing gives an empty array instead of an exception.
        /// </summary>
        public static string[] GetPortNames()
        {
            try
            {
                return System.IO.Ports.SerialPort.GetPortNames();
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Open uses this to try FTDI converters before other ports.
        /// </summary>
        public static IEnumerable<string> FindFTDIPorts(IDeviceLogger logger)
        {
            return SerialPortWrapper.GetFTDIPorts(logger);
        }
    }
}
