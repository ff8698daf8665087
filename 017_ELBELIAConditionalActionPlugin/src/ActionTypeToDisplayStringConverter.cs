/*
 * Turns a ConditionalActionType value into a localized display string for WPF binding. Null yields
 * null, a value of any other type passes through unchanged, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.ConditionalActionPlugin.Properties;

namespace ELBELIA.ConditionalActionPlugin
{
    public class ActionTypeToDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Letting non-enum values through lets the converter sit on bindings that sometimes
            // carry other objects without failing.
            if (!(value is ConditionalActionType))
            {
                return value;
            }

            switch ((ConditionalActionType)value)
            {
                case ConditionalActionType.RunScript:
                    return Resources.Run_Script;
                case ConditionalActionType.Actuate:
                        return Resources.Actuate;
                case ConditionalActionType.Delay:
                     return Resources.Delay;
                case ConditionalActionType.Cycle:
                    return Resources.Cycle;
                default:
                    // Any enum value without a case above throws instead of showing a fallback
                    // label, so each new ConditionalActionType member needs its own case here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
