/*
 * Turns an evaluation point into its display name for WPF bindings. A null value gives null, and a
 * value of any other type fails the cast with InvalidCastException.
 */
using System;
using System.Windows.Data;

namespace ELBELIA.ConditionalActionPlugin
{
    public class EvaluationPointToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((EvaluationPoint)value)?.DisplayName;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
