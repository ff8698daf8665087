// Stands in for the numeric operations of DorneBex.Wpf.Controls in the maker's WPF library: how a NumericField parses, bounds and shows its value.
using System;
using System.Globalization;

namespace DorneBex.Wpf.Controls
{
    public abstract class NumericOperations
    {
        public abstract IComparable HardMinimum { get; }

        public abstract IComparable HardMaximum { get; }

        public abstract bool TryParse(string text, CultureInfo culture, out object? parsedInput);

        /// <summary>The value as the field shows it.</summary>
        public virtual object ConvertValueToInput(object value) => value;

        /// <summary>A parsed, bounded input as the value to store.</summary>
        public virtual object? TransformParsedInputToValue(object? parsedInput) => parsedInput;

        public virtual string Format(object? input, CultureInfo culture) => Convert.ToString(input, culture) ?? string.Empty;

        /// <summary>Keeps the input within the hard bounds.</summary>
        public object Clamp(object input)
        {
            if (HardMinimum.CompareTo(input) > 0) return HardMinimum;
            if (HardMaximum.CompareTo(input) < 0) return HardMaximum;
            return input;
        }
    }

    public class UIntOperations : NumericOperations
    {
        public override IComparable HardMinimum => uint.MinValue;

        public override IComparable HardMaximum => uint.MaxValue;

        public override bool TryParse(string text, CultureInfo culture, out object? parsedInput)
        {
            if (uint.TryParse(text, NumberStyles.Integer, culture, out var value))
            {
                parsedInput = value;
                return true;
            }
            parsedInput = null;
            return false;
        }

        public override object ConvertValueToInput(object value) => Convert.ToUInt32(value, CultureInfo.InvariantCulture);
    }
}
