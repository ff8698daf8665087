/*
 * Turns property values into display text and parses display text back, with one formatter class
 * for each kind of value. IDevicePropertyValueFormatter is the shared contract. GetValueAsString
 * receives the display system as a Units value, but none of the formatters here changes its output
 * by it. Pick-list formatters also map values to and from integers for list selection. Text that
 * cannot be parsed surfaces as the framework's parse exceptions, except where a formatter falls
 * back to a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// The system of units values are shown in.
    /// </summary>
    public enum Units
    {
        Default,
        Metric,
        English,
        /// <summary>
        /// Standard has the same value as English, so once stored the two cannot be told apart, and
        /// NoUnits continues from it with the value 3.
        /// </summary>
        Standard = English,
        NoUnits,
        MetricTonPerHectare,
        MetricKgPerHead
    }

    /// <summary>
    /// Turns property values into display text and back.
    /// </summary>
    public interface IDevicePropertyValueFormatter
    {
        /// <summary>
        /// The default for unit applies only to calls through the interface. The classes declare
        /// the parameter without a default, so calls on a class type must pass it.
        /// </summary>
        string GetValueAsString(object value, Units unit = Units.Default);

        object GetValueFromString(string value);
    }

    /// <summary>
    /// Shows a value with its own ToString and gives text back as it is.
    /// </summary>
    public class DefaultValueFormatter : IDevicePropertyValueFormatter
    {
        /// <summary>
        /// Null gives empty text. GetValueFromString returns the text itself, so parsing does not
        /// restore the value's original type.
        /// </summary>
        public virtual string GetValueAsString(object value, Units unit) => Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;

        public virtual object GetValueFromString(string value) => value;
    }

    /// <summary>Shows text as it is.</summary>
    public class TextValueFormatter : DefaultValueFormatter
    {
    }

    /// <summary>Shows dates and times in the current culture.</summary>
    public class DateValueFormatter : IDevicePropertyValueFormatter
    {
        public virtual string GetValueAsString(object value, Units unit) => value is DateTime date ? date.ToString(CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);

        /// <summary>
        /// DateTime.Parse throws FormatException on text it cannot read.
        /// </summary>
        public virtual object GetValueFromString(string value) => DateTime.Parse(value, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Shows whole numbers.
    /// </summary>
    public class NumericValueFormatter : IDevicePropertyValueFormatter
    {
        public static NumericValueFormatter Default { get; } = new NumericValueFormatter();

        public virtual string GetValueAsString(object value, Units unit)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Numbers round to the nearest whole number with midpoints away from zero: 2.5 shows
            // as "3" and -2.5 as "-3". Text and values that are not IConvertible use ToString.
            // Convert.ToInt64 throws OverflowException for NaN or for values beyond the long
            // range.
            return value is IConvertible && !(value is string)
                ? Convert.ToInt64(Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero)).ToString(CultureInfo.CurrentCulture)
                : value.ToString();
        }

        public virtual object GetValueFromString(string value)
        {
            // Accepts only integers with an optional sign and surrounding spaces, so "1.5" throws;
            // the result is a long.
            return long.Parse(value, NumberStyles.Integer, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Shows decimal numbers with a number of digits before and after the point.
    /// </summary>
    public class DecimalValueFormatter : IDevicePropertyValueFormatter
    {
        public DecimalValueFormatter(int unitWidth, int floatingPointDigits)
        {
            IntegerDigits = unitWidth;
            DecimalDigits = floatingPointDigits;
        }

        public int IntegerDigits { get; }

        public int DecimalDigits { get; }

        /// <summary>Pads the decimals with zeroes (1.5 shows as 1.500).</summary>
        public bool ShowTrailingZeroes { get; set; }

        /// <summary>Rounds to IntegerDigits significant figures rather than to DecimalDigits decimals.</summary>
        public bool UseSignificantFigures { get; set; }

        public virtual string GetValueAsString(object value, Units unit)
        {
            if (value == null)
            {
                return string.Empty;
            }

            double number;
            try
            {
                // Boxed numbers and invariant-form numeric text convert; text such as "abc" falls
                // to the catch and is shown as given.
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException)
            {
                return value.ToString();
            }

            var decimals = Math.Max(0, DecimalDigits);
            // Zero, NaN and infinities skip the significant-figure step because Log10 gives them
            // no usable magnitude.
            if (UseSignificantFigures && number != 0 && !double.IsNaN(number) && !double.IsInfinity(number))
            {
                // With IntegerDigits 4 and DecimalDigits 2, 123.456 has magnitude 3 and keeps 1
                // decimal ("123.5"). 12345.6 has magnitude 5 and keeps none ("12346"). 0.01234 has
                // magnitude -1 but stays capped at 2 decimals ("0.01").
                var magnitude = (int)Math.Floor(Math.Log10(Math.Abs(number))) + 1;
                decimals = Math.Max(0, Math.Min(decimals, IntegerDigits - magnitude));
            }

            // With trailing zeroes, 1.5 at 2 decimals uses "0.00" and shows "1.50"; without them,
            // "0.##" shows "1.5".
            var format = "0." + new string(ShowTrailingZeroes ? '0' : '#', decimals);
            // Rounding first makes midpoints go away from zero before formatting. Math.Round takes
            // at most 15 digits, hence the cap, and zero decimals use the format "0".
            return Math.Round(number, Math.Min(15, decimals), MidpointRounding.AwayFromZero).ToString(decimals == 0 ? "0" : format, CultureInfo.CurrentCulture);
        }

        public virtual object GetValueFromString(string value)
        {
            // Parses in the current culture, while GetValueAsString reads text values with the
            // invariant culture.
            return double.Parse(value, NumberStyles.Float, CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// Shows booleans with a text for true and one for false.
    /// </summary>
    public class BooleanValueFormatter : IDevicePropertyValueFormatter
    {
        private readonly string _trueText;
        private readonly string _falseText;

        public BooleanValueFormatter()
            : this(bool.TrueString, bool.FalseString)
        {
        }

        public BooleanValueFormatter(string trueText, string falseText)
        {
            _trueText = trueText;
            _falseText = falseText;
        }

        public virtual string GetValueAsString(object value, Units unit)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Convert.ToBoolean treats any nonzero number as true and parses "True" or "False"
            // text; other text throws FormatException.
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? _trueText : _falseText;
        }

        public virtual object GetValueFromString(string value)
        {
            // The custom texts are matched case-insensitively first, and anything else falls to
            // bool.Parse. With Yes/No texts, both "yes" and "True" give true, and other text
            // throws.
            if (string.Equals(value, _trueText, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            if (string.Equals(value, _falseText, StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }

            return bool.Parse(value);
        }
    }

    /// <summary>Shows booleans as Yes / No.</summary>
    public class YesNoBooleanFormatter : BooleanValueFormatter
    {
        public YesNoBooleanFormatter()
            : base(Properties.Resource.Yes, Properties.Resource.No)
        {
        }
    }

    /// <summary>Shows booleans as Enabled / Disabled.</summary>
    public class EnableDisableBooleanFormatter : BooleanValueFormatter
    {
        public EnableDisableBooleanFormatter()
            : base(Properties.Resource.Enabled, Properties.Resource.Disabled)
        {
        }
    }

    /// <summary>
    /// A formatter whose values are picked from a list of texts.
    /// </summary>
    public abstract class PickListValueFormatter : IDevicePropertyValueFormatter
    {
        /// <summary>
        /// The integer from GetValueAsInt and GetValueFromInt is the enum's numeric value for
        /// EnumPickListValueFormatter but the list position for StringPickList.
        /// </summary>
        public abstract IList<string> PickListValues { get; }

        public abstract int? GetValueAsInt(object value);

        public abstract string GetValueAsString(object value, Units unit);

        public abstract object GetValueFromInt(int value);

        public abstract object GetValueFromString(string value);
    }

    /// <summary>
    /// A pick list of plain texts; the value is the text itself.
    /// </summary>
    public class StringPickList : PickListValueFormatter
    {
        private readonly List<string> _values;

        public StringPickList(IEnumerable<string> values)
        {
            // Copies the texts, so later changes to the source leave the list alone; null gives an
            // empty list.
            _values = new List<string>(values ?? Enumerable.Empty<string>());
        }

        public override IList<string> PickListValues => _values;

        public override int? GetValueAsInt(object value)
        {
            // IndexOf returns the first match, so duplicate texts all map to the first index.
            // Values that are not strings look up null.
            var index = _values.IndexOf(value as string);
            return index < 0 ? (int?)null : index;
        }

        public override string GetValueAsString(object value, Units unit) => value as string ?? value?.ToString();

        /// <summary>
        /// Indexes out of range return null rather than throwing.
        /// </summary>
        public override object GetValueFromInt(int value) => value >= 0 && value < _values.Count ? _values[value] : null;

        public override object GetValueFromString(string value) => value;
    }

    /// <summary>
    /// A pick list of the values of an enum, shown by a display function.
    /// </summary>
    public class EnumPickListValueFormatter<T> : PickListValueFormatter where T : struct, Enum
    {
        private readonly Func<T, string> _toDisplay;
        private readonly Func<T, bool> _shouldDisplay;

        public EnumPickListValueFormatter()
        {
        }

        public EnumPickListValueFormatter(Func<T, string> toDisplay, Func<T, bool> shouldDisplay = null)
        {
            _toDisplay = toDisplay;
            _shouldDisplay = shouldDisplay;
        }

        /// <summary>
        /// Enum.GetValues lists every member name, so members sharing a value repeat. Distinct
        /// keeps one per value, and the filter then drops values the predicate rejects.
        /// </summary>
        protected IEnumerable<T> DisplayedValues => Enum.GetValues(typeof(T)).Cast<T>().Distinct().Where(OnShouldDisplay);

        public override IList<string> PickListValues => DisplayedValues.Select(GetDisplayValue).ToList();

        protected virtual bool OnShouldDisplay(T arg) => _shouldDisplay?.Invoke(arg) ?? true;

        protected virtual string GetDisplayValue(T enumValue) => _toDisplay?.Invoke(enumValue) ?? enumValue.ToString();

        public override int? GetValueAsInt(object value)
        {
            if (value == null)
            {
                return null;
            }

            // Returns the enum's numeric value, not its position in PickListValues. With values 0,
            // 5 and 10, the value 10 gives 10 even though it is the third entry. Plain numbers are
            // accepted through Enum.ToObject.
            return Convert.ToInt32(value is T ? value : Enum.ToObject(typeof(T), value), CultureInfo.InvariantCulture);
        }

        public override string GetValueAsString(object value, Units unit)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Values not of type T, such as ints, are turned into T first. Undefined numbers show
            // as their digits unless a display function maps them.
            var enumValue = value is T t ? t : (T)Enum.ToObject(typeof(T), value);
            return GetDisplayValue(enumValue);
        }

        /// <summary>
        /// Numeric like GetValueAsInt, and no check is made that the value is defined.
        /// </summary>
        public override object GetValueFromInt(int value) => (T)Enum.ToObject(typeof(T), value);

        public override object GetValueFromString(string value)
        {
            // Display texts are compared exactly and case-sensitively, and only among the
            // displayed values.
            foreach (var enumValue in DisplayedValues)
            {
                if (GetDisplayValue(enumValue) == value)
                {
                    return enumValue;
                }
            }

            // Falls back to a case-insensitive member name or numeric text. Anything unknown gives
            // default(T), the zero value, rather than an error.
            return Enum.TryParse<T>(value, true, out var parsed) ? parsed : default(T);
        }
    }

    /// <summary>
    /// Shows an enum value by its name.
    /// </summary>
    public class EnumValueFormatter : IDevicePropertyValueFormatter
    {
        private readonly Type _enumType;

        public EnumValueFormatter(Type enumType)
        {
            _enumType = enumType;
        }

        /// <summary>
        /// Accepts numbers and enum values; a number with no member shows as its digits.
        /// </summary>
        public string GetValueAsString(object value, Units unit) => value == null ? string.Empty : Enum.ToObject(_enumType, value).ToString();

        /// <summary>
        /// Matches names case-insensitively; unknown names throw ArgumentException.
        /// </summary>
        public object GetValueFromString(string value) => Enum.Parse(_enumType, value, true);
    }
}
