/*
 * Builds a picklist from the serial port names found when the formatter is constructed, plus an
 * extra "Auto" entry. String conversions pass values through unchanged, while both integer
 * conversions ignore their argument and return a constant.
 */
using ELBELIA.Devices.DeviceProperties;
using JS.Common;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace ELBELIA.Devices.VCG.Scio
{
    /// <summary>
    /// Provides a picklist of serial ports detected on the system.
    /// </summary>
    public class ScioPortPickList : PickListValueFormatter
    {
        private readonly List<string> _ports;
        public ScioPortPickList()
        {
            // "Auto" is appended after the detected names, so it is the last entry; the list is
            // built only once and is not refreshed if ports change later.
            var ports = SerialPort.GetPortNames().Append("Auto");
            _ports = new List<string>(ports);
        }
        public override IList<string> PickListValues {  get { return _ports; } }

        public override int? GetValueAsInt(object value)
        {
            return 0;
        }

        public override string GetValueAsString(object value, Units unit)
        {
            // The cast throws InvalidCastException for a non-string value, while null passes
            // through as null.
            return (string)value;
        }

        public override object GetValueFromInt(int value)
        {
            return "COM1";
        }

        public override object GetValueFromString(string value)
        {
            return value;
        }
    }
}
