/*
 * Converts MoistureErrorStatus values to and from integers and two-digit uppercase hex strings for
 * a pick-list device property, and offers no pick-list choices.
 */
using System.Collections.Generic;
using System.Globalization;

namespace ELBELIA.Devices.HM800.Modules
{
    public class MoistureErrorStatusValidator : DeviceProperties.PickListValueFormatter
    {
        public override IList<string> PickListValues =>
            new List<string>();

        public override int? GetValueAsInt(object value) =>
            value is MoistureErrorStatus ? (int?)(int)(MoistureErrorStatus)value : null;

        /// <summary>
        /// Formats the numeric value as hex, so 10 becomes "0A"; anything not a MoistureErrorStatus
        /// yields null.
        /// </summary>
        public override string GetValueAsString(object value, DeviceProperties.Units unit) =>
            value is MoistureErrorStatus ? ((int)value).ToString("X2") : null;

        public override object GetValueFromInt(int value) =>
            (MoistureErrorStatus)System.Enum.ToObject(typeof(MoistureErrorStatus), value);

        /// <summary>
        /// Hex is tried first, so "10" gives 16, not 10. Only non-hex text falls back to name
        /// parsing, which throws on unknown names.
        /// </summary>
        public override object GetValueFromString(string value) =>
            int.TryParse(value, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int hexValue) ?
            (MoistureErrorStatus)hexValue :
            (MoistureErrorStatus)System.Enum.Parse(typeof(MoistureErrorStatus), value);
    }
}
