/*
 * Opens a SerialCanPort by trying candidate port names in turn until base.Open succeeds.
 * GetSCIOPortNames asks WMI for USB devices whose manufacturer and device ID match, and pulls a
 * COM name from each caption. Open removes those names from the detected and available ports, then
 * tries the rest in order. The constructors only forward to SerialCanPort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace ELBELIA.Devices.VCG.Scio
{
    internal class H3SerialCanPort : SerialCanPort
    {
        public H3SerialCanPort(string portName, IEnumerable<byte> moduleAddresses, ISerialPortFactory factory,
            ICanPortDetector detector, IDeviceLogger logger)
            : base(portName, moduleAddresses, factory, detector, logger)
        {
        }

        public H3SerialCanPort(string portName, IEnumerable<byte> moduleAddresses, ICanPortDetector detector,
            IDeviceLogger logger) : base(portName, moduleAddresses, detector, logger)
        {
        }

        public H3SerialCanPort(IDeviceLogger logger, ICanPortDetector detector, ISerialPortFactory portFactory = null) :
            base(logger, detector, portFactory)
        {
        }

        public H3SerialCanPort(IDeviceLogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Get ports that have device IDs that conform to an SCIO 
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> GetSCIOPortNames()
        {
            var wmiString = "Win32_USBControllerDevice";
            var queryString = $"SELECT * FROM {wmiString}";
            var portNames = Enumerable.Empty<string>();
            using (var searcher = new ManagementObjectSearcher(queryString))
            {
                try
                {
                    // Each row's Dependent value is a WMI object path, wrapped in a
                    // ManagementObject to read that device's properties. ToList runs the query
                    // here, inside the try and before the searcher is disposed. If anything
                    // throws, portNames keeps its empty starting value, so Open excludes no ports.
                    portNames = searcher.Get().Cast<ManagementBaseObject>()
                        .Select(mbo => new ManagementObject(mbo["Dependent"].ToString()))
                        .Where(mo =>
                        {
                            var manufacturer = mo["Manufacturer"] as string;
                            return manufacturer != null && !string.IsNullOrEmpty(manufacturer) &&
                                   manufacturer.ToLower().Contains("ftdi");
                        })
                        .Where(mo =>
                        {
                            var deviceId = mo["DeviceID"] as string;
                            return deviceId != null && !string.IsNullOrEmpty(deviceId) &&
                                   deviceId.Contains("SCIO");
                        })
                        .Select(mo => Regex.Match(mo["Caption"].ToString(), ".+\\((COM\\d+)\\).*",
                            RegexOptions.Compiled))
                        .Where(match => match.Success)
                        .Select(match => match.Groups[1].Value)
                        .ToList();
                }
                catch (Exception ex)
                {
                    Logger.DebugFormatted("Failed to determine SCIO port names. {0}", ex);
                }
            }

            return portNames;
        }

        public override void Open()
        {
            var availableSerialPorts = SerialPort.AvailablePortNames;
            var availableFTDIPorts = SerialPort.FindFTDIPorts(Logger);
            // Union keeps the first sequence's order and drops duplicates. For example, detected
            // ports [COM3, COM5], available ports [COM1, COM3, COM5] and SCIO names [COM5] give
            // the attempt order COM3, COM1.
            var availableSCIOPortsNames = GetSCIOPortNames();

            //we have to remove the ports that have correct device ids from the "available" as they were used for the SCIO port name determination in the port factory.
            var portsToAttemptConnectionOn = availableFTDIPorts.Union(availableSerialPorts)
                .Except(availableSCIOPortsNames).ToList();

            Logger.InfoFormatted("Port order: {0}. FTDI port count: {1}; SCIO port count: {2}",
                string.Join(", ", portsToAttemptConnectionOn), availableFTDIPorts.Count(),
                availableSCIOPortsNames.Count());

            //connect to SCIO device else throw
            bool openExecuted = false;
            // The loop stops at the first successful base.Open; a failure on any earlier candidate
            // is logged by name only, and the next candidate is tried.
            for (var i = 0; i < portsToAttemptConnectionOn.Count && !openExecuted; i++)
            {
                var portName = portsToAttemptConnectionOn[i];
                Logger.DebugFormatted("Attempting connection on {0}", portName);

                try
                {
                    this.PortName = portName;
                    base.Open();
                    openExecuted = true;
                }
                catch (Exception ex)
                {
                    Logger.DebugFormatted("Failed to open on port {0}", portName);
                    // Only the last candidate's exception is logged in full and rethrown with
                    // throw;, which keeps its stack trace; PortName is left at that candidate.
                    if (i == portsToAttemptConnectionOn.Count - 1)
                    {
                        Logger.Debug(ex);
                        throw;
                    }
                }
            }
        }
    }
}
