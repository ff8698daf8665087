/*
 * Converts a property's incoming value to its value type, coerces it to an acceptable value and
 * checks it, reporting refusals as PropertyValueValidationException. Validate runs ValidateType,
 * which is the type conversion, and then ValidateValue; IsValid turns a refusal into false.
 * Subclasses override ConvertType, Coerce or ValidateValue. Each ValidateValue converts the value
 * again itself rather than receiving the converted result. The subclasses cover decimal ranges
 * with rounding, text length and predicates, file name characters, and enum members with a list of
 * disallowed values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Thrown when a value is refused by a property's validator.
    /// </summary>
    public class PropertyValueValidationException : Exception
    {
        public PropertyValueValidationException(string message)
            : base(message)
        {
        }

        public PropertyValueValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Converts, coerces and checks the values of a property of one value type.
    /// </summary>
    public class DevicePropertyValueValidator
    {
        /// <summary>
        /// A value type is required; a null type throws at construction.
        /// </summary>
        public DevicePropertyValueValidator(Type valueType)
        {
            ValueType = valueType ?? throw new ArgumentNullException(nameof(valueType));
        }

        public Type ValueType { get; }

        /// <summary>
        /// Converts a value to the value type (enums from names or numbers, numbers from text).
        /// </summary>
        public virtual object ConvertType(object value)
        {
            // Null is refused only for non-nullable value types such as int; reference types and
            // Nullable<T> accept it.
            if (value == null)
            {
                if (ValueType.IsValueType && Nullable.GetUnderlyingType(ValueType) == null)
                {
                    throw new PropertyValueValidationException(string.Format(Properties.Resource.InvalidValueType, "null", ValueType.Name));
                }

                return null;
            }

            // A value already of the type, or of a derived type, is returned unchanged.
            if (ValueType.IsInstanceOfType(value))
            {
                return value;
            }

            // For Nullable<T> the target is T, because Convert.ChangeType cannot convert to a
            // nullable type.
            var targetType = Nullable.GetUnderlyingType(ValueType) ?? ValueType;
            try
            {
                // Names parse case-insensitively, so "high" matches High. Numbers are first
                // changed to the enum's underlying type. Enum.ToObject keeps undefined numbers, so
                // 99 converts here, and only EnumValidator refuses it.
                if (targetType.IsEnum)
                {
                    return value is string text
                        ? Enum.Parse(targetType, text, true)
                        : Enum.ToObject(targetType, Convert.ChangeType(value, Enum.GetUnderlyingType(targetType), CultureInfo.InvariantCulture));
                }

                // Text is parsed in the current culture, as a user would type it, while other
                // values convert with the invariant culture.
                if (value is string stringValue && targetType != typeof(string) && typeof(IConvertible).IsAssignableFrom(targetType))
                {
                    return Convert.ChangeType(stringValue, targetType, CultureInfo.CurrentCulture);
                }

                return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
            }
            catch (Exception exception) when (exception is InvalidCastException || exception is FormatException || exception is OverflowException || exception is ArgumentException)
            {
                // Only these four failure kinds become validation exceptions, with the original
                // kept as the inner exception; any other exception propagates unchanged.
                throw new PropertyValueValidationException(string.Format(Properties.Resource.InvalidValueType, value, ValueType.Name), exception);
            }
        }

        /// <summary>
        /// Turns a value into the nearest acceptable one; by default only converts its type.
        /// </summary>
        public virtual object Coerce(object value)
        {
            // Subclasses such as DecimalPropertyValueValidator round and clamp here. The base
            // changes nothing but the type.
            return ConvertType(value);
        }

        /// <summary>
        /// Throws a <see cref="PropertyValueValidationException"/> when the value is not acceptable.
        /// </summary>
        public void Validate(object value)
        {
            // The type check runs first, so ValidateValue overrides can cast the converted value
            // without guarding against a wrong type.
            ValidateType(value);
            ValidateValue(value);
        }

        public bool IsValid(object value)
        {
            try
            {
                Validate(value);
                return true;
            }
            catch (PropertyValueValidationException)
            {
                // Only a validation exception means invalid; any other exception escapes from
                // IsValid.
                return false;
            }
        }

        protected virtual void ValidateType(object value)
        {
            ConvertType(value);
        }

        /// <summary>
        /// Empty by default, so the base validator accepts every value its type conversion accepts.
        /// </summary>
        protected virtual void ValidateValue(object value)
        {
        }
    }

    /// <summary>Accepts any value of its type.</summary>
    public class DefaultPropertyValueValidator : DevicePropertyValueValidator
    {
        public DefaultPropertyValueValidator(Type valueType)
            : base(valueType)
        {
        }

        /// <summary>Raised with each boolean value validated.</summary>
        public event EventHandler<bool> OnValidateReceived;

        protected override void ValidateValue(object value)
        {
            // Fires only when ValueType is exactly bool (not bool?) and never for null. The value
            // has already passed ValidateType, so text such as "True" converts here.
            if (ValueType == typeof(bool) && value != null)
            {
                OnValidateReceived?.Invoke(this, Convert.ToBoolean(value, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Integer range validator; the form most properties use.
    /// </summary>
    public class NumericPropertyValueValidator : NumericPropertyValueValidator<int>
    {
        /// <summary>
        /// Allows the whole int range.
        /// </summary>
        public NumericPropertyValueValidator()
            : this(int.MinValue, int.MaxValue)
        {
        }

        public NumericPropertyValueValidator(int minValue, int maxValue)
            : base(minValue, maxValue)
        {
        }
    }

    /// <summary>
    /// Range validator for decimal numbers, rounding to a number of decimal places.
    /// </summary>
    public class DecimalPropertyValueValidator : DevicePropertyValueValidator
    {
        public DecimalPropertyValueValidator(double minValue, double maxValue, int maxDecimalPlaces = 2)
            : base(typeof(double))
        {
            // Equal bounds are allowed and leave a single acceptable value.
            if (maxValue < minValue)
            {
                throw new ArgumentException(Properties.Resource.TheMaximumValueCannotBeLessTheMinimumValue);
            }

            MinimumValue = minValue;
            MaximumValue = maxValue;
            DecimalPlaces = maxDecimalPlaces;
        }

        public double MinimumValue { get; set; }

        public double MaximumValue { get; set; }

        public int DecimalPlaces { get; set; }

        /// <summary>
        /// With MinimumValue 0 and MinimumIsInclusive false, 0 is refused while 0.001 passes;
        /// MaximumIsInclusive works the same way at the top.
        /// </summary>
        public bool MinimumIsInclusive { get; set; } = true;

        public bool MaximumIsInclusive { get; set; } = true;

        public double IncrementSize { get; set; } = 1;

        /// <summary>The number of decimal places kept.</summary>
        public int Precision => DecimalPlaces;

        /// <summary>The smallest difference the decimal places can show.</summary>
        public double Epsilon => Math.Pow(10, -DecimalPlaces);

        public override object ConvertType(object value)
        {
            // NumberStyles.Float accepts a sign, a decimal point and an exponent such as "1.5e3",
            // but no thousands separators. Text it cannot parse falls to the base, which tries
            // Convert.ChangeType and throws a validation exception if that also fails.
            if (value is string text && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var parsed))
            {
                return parsed;
            }

            return base.ConvertType(value);
        }

        /// <summary>
        /// Rounds to the decimal places and clamps into the range.
        /// </summary>
        public override object Coerce(object value)
        {
            // Math.Round accepts only 0 to 15 digits, so DecimalPlaces is clamped into that range
            // first. Midpoints round away from zero: 2.5 with zero places becomes 3, and -2.5
            // becomes -3.
            var number = Math.Round((double)ConvertType(value), Math.Max(0, Math.Min(15, DecimalPlaces)), MidpointRounding.AwayFromZero);
            // Clamping treats both bounds as inclusive: with a range of -1000 to 1000, 1234.567
            // coerces to 1000 even when MaximumIsInclusive is false.
            return Math.Min(MaximumValue, Math.Max(MinimumValue, number));
        }

        protected override void ValidateValue(object value)
        {
            // No rounding happens here, so with a maximum of 1000 the value 1000.004 is refused,
            // although Coerce would turn it into 1000.
            var number = (double)ConvertType(value);
            // NaN compares false with both bounds and would slip past the range checks, so it is
            // refused here.
            if (double.IsNaN(number))
            {
                throw new PropertyValueValidationException(string.Format(Properties.Resource.InvalidValueType, value, ValueType.Name));
            }

            if (number < MinimumValue || (!MinimumIsInclusive && number == MinimumValue))
            {
                throw new PropertyValueValidationException(Properties.Resource.TheValueIsLessThanTheMinimumAllowedValue);
            }

            if (number > MaximumValue || (!MaximumIsInclusive && number == MaximumValue))
            {
                throw new PropertyValueValidationException(Properties.Resource.TheValueIsGreaterThanTheMaximumAllowedValue);
            }
        }
    }

    /// <summary>
    /// Validates text by length and, optionally, a predicate.
    /// </summary>
    public class StringPropertyValueValidator : DevicePropertyValueValidator
    {
        /// <summary>
        /// Returns a pass flag plus an optional message; a null message means the generic
        /// invalid-value text is used.
        /// </summary>
        private readonly Func<string, Tuple<bool, string>> _predicate;

        public StringPropertyValueValidator()
            : base(typeof(string))
        {
        }

        public StringPropertyValueValidator(int? minLength, int? maxLength)
            : this()
        {
            MinLength = minLength;
            MaxLength = maxLength;
        }

        public StringPropertyValueValidator(Func<string, bool> predicate)
            : this()
        {
            // A plain bool predicate is wrapped with a null message.
            _predicate = predicate == null ? null : s => Tuple.Create(predicate(s), (string)null);
        }

        public StringPropertyValueValidator(Func<string, Tuple<bool, string>> predicate)
            : this()
        {
            _predicate = predicate;
        }

        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        /// <summary>
        /// Any object converts through ToString and null stays null, so ValidateType never refuses
        /// a value for these validators.
        /// </summary>
        public override object ConvertType(object value) => value?.ToString();

        protected override void ValidateValue(object value)
        {
            // Null counts as empty text, so a MinLength of 1 refuses null.
            var text = (string)ConvertType(value) ?? string.Empty;
            if (MinLength.HasValue && text.Length < MinLength.Value)
            {
                throw new PropertyValueValidationException(string.Format(Properties.Resource.TheTextMustBeAtLeast__0__Characters, MinLength.Value));
            }

            if (MaxLength.HasValue && text.Length > MaxLength.Value)
            {
                throw new PropertyValueValidationException(string.Format(Properties.Resource.TheTextMustBeAtMost__0__Characters, MaxLength.Value));
            }

            // The predicate runs only after both length checks pass, and a null result from it
            // counts as accepted.
            var result = _predicate?.Invoke(text);
            if (result != null && !result.Item1)
            {
                throw new PropertyValueValidationException(result.Item2 ?? string.Format(Properties.Resource.InvalidValueType, text, ValueType.Name));
            }
        }
    }

    /// <summary>
    /// Validates text by its length.
    /// </summary>
    public class TextPropertyValueValidator : StringPropertyValueValidator
    {
        public TextPropertyValueValidator()
        {
        }

        /// <summary>
        /// Sets both bounds; the parameterless form leaves both null, so any length passes.
        /// </summary>
        public TextPropertyValueValidator(int minLength, int maxLength)
            : base(minLength, maxLength)
        {
        }
    }

    /// <summary>
    /// Accepts defined values of an enum, except those given as disallowed.
    /// </summary>
    public class EnumValidator<T> : DevicePropertyValueValidator where T : struct, Enum
    {
        private readonly HashSet<T> _disallowed;

        /// <summary>
        /// A null array excludes nothing, and duplicate entries collapse in the set.
        /// </summary>
        public EnumValidator(params T[] disallowedValues)
            : base(typeof(T))
        {
            _disallowed = new HashSet<T>(disallowedValues ?? Array.Empty<T>());
        }

        protected override void ValidateValue(object value)
        {
            // ConvertType throws on null because T is a non-nullable struct, and it turns names
            // and numbers into T.
            var enumValue = (T)ConvertType(value);
            // IsDefined refuses numbers with no named member, such as 99. For a flags enum it also
            // refuses combinations that are not declared as a single member.
            if (!Enum.IsDefined(typeof(T), enumValue) || _disallowed.Contains(enumValue))
            {
                throw new PropertyValueValidationException(string.Format(Properties.Resource.InvalidValueType, value, typeof(T).Name));
            }
        }
    }
}

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>Validates text used as a file name: no invalid file name characters.</summary>
    public class FileNamePropertyValueValidator : StringPropertyValueValidator
    {
        public FileNamePropertyValueValidator()
        {
        }

        public FileNamePropertyValueValidator(Func<string, bool> predicate)
            : base(predicate)
        {
        }

        public FileNamePropertyValueValidator(Func<string, Tuple<bool, string>> predicate)
            : base(predicate)
        {
        }

        protected override void ValidateValue(object value)
        {
            var text = (string)ConvertType(value) ?? string.Empty;
            // The invalid characters come from Path.GetInvalidFileNameChars, whose set differs by
            // platform.
            if (text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new PropertyValueValidationException(Properties.Resource.TheNameContainsCharactersThatCannotBeUsedInAFileName);
            }

            // The length limits and any predicate still apply after the character check.
            base.ValidateValue(value);
        }
    }
}
