/*
 * Lists the serial port names found at construction as pick-list choices; string values pass
 * through unchanged.
 */
using System.Collections.Generic;
using System.IO.Ports;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Plugins
{
    public class PortPickList : PickListValueFormatter
    {
        public PortPickList()
        {
            // Ports are read once, so a port attached later appears only in a new instance.
            _ports = new List<string>(SerialPort.GetPortNames());
        }

        private readonly List<string> _ports;

        public override IList<string> PickListValues
        {
            get { return _ports; }
        }

        public override int? GetValueAsInt(object value)
        {
            // Any value converts to 0.
            return 0;
        }

        public override string GetValueAsString(object value, Units unit)
        {
            // Throws InvalidCastException for a non-null value that is not a string.
            return (string)value;
        }

        public override object GetValueFromInt(int value)
        {
            // Any integer converts to "COM1", whatever ports exist.
            return "COM1";
        }

        public override object GetValueFromString(string value)
        {
            return value;
        }
    }
}
