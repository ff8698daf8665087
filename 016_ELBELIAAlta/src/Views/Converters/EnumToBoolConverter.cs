/*
 * Converts enum values to bools for two-way bindings such as radio buttons. Convert reports
 * whether the bound value matches the parameter, and ConvertBack returns the parameter as the enum
 * value only when given true. The parameter may be an enum, a string name or an int. A string
 * bound value is first parsed into an enum and then compared.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// This class converts from an <see cref="Enum"/> to a <see cref="bool"/>.
    /// </summary>
    public class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An enum parameter is compared directly. A string parameter is parsed as the value's enum type,
            // ignoring case, and one that does not parse gives false. A non-zero int parameter on a
            // Flags enum is tested as a mask.
            if (value is Enum enumValue)
            {
                return parameter switch
                {
                    Enum parameterEnum => enumValue.Equals(parameterEnum),
                    string parameterString when Enum.TryParse(enumValue.GetType(), parameterString, true, out var parsedParameter) => enumValue.Equals(parsedParameter),
                    int mask when mask != 0 && enumValue.GetType().IsDefined(typeof(FlagsAttribute), false) => enumValue.HasFlag((Enum)Enum.ToObject(enumValue.GetType(), mask)),
                    _ => false
                };
            }

            if (value is string strValue)
            {
                // A string value is parsed as the parameter's enum type when the parameter is an
                // enum, and otherwise as the binding's target type. For example, "red" with the
                // parameter Color.Red parses to Red and gives true. If that type is not an enum or
                // the string does not parse, control falls to the checks below.
                var enumType = parameter is Enum parameterType ? parameterType.GetType() : targetType;
                if (enumType.IsEnum && Enum.TryParse(enumType, strValue, true, out var objValue))
                {
                    return parameter switch
                    {
                        Enum parameterEnum => objValue.Equals(parameterEnum),
                        string parameterString when Enum.TryParse(enumType, parameterString, true, out var parsedParameter) => objValue.Equals(parsedParameter),
                        _ => false
                    };
                }
            }

            if (parameter is int val && val != 0 && value != null)
            {
                var valueType = value.GetType();
                if (valueType.IsDefined(typeof(FlagsAttribute), false) && value is int flags)
                {
                    return (flags & val) == val;
                }
            }

            // This is reference equality on object, so it is true for the same instance or when
            // both values are null.
            return value == parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            switch (parameter)
            {
                case Enum en:
                    result = en;
                    break;
                case string s:
                    // Unlike Convert, parsing here is case-sensitive. A name that does not parse
                    // leaves result null, so the method returns DoNothing.
                    Enum.TryParse(targetType, s, false, out result);
                    break;
                case int i:
                    // Enum.ToObject accepts any int, including one that matches no named member.
                    result = Enum.ToObject(targetType, i);
                    break;
            }

            // Only a true input writes the parameter's value back. False gives Binding.DoNothing,
            // which leaves the source unchanged, so unchecking one radio button does not clear the
            // bound enum.
            if (result is not null && value is bool b && b)
            {
                return result;
            }

            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
