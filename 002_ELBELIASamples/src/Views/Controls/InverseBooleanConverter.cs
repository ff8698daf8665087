/*
 * Inverts bool values in both directions for WPF bindings and passes any other value through
 * unchanged.
 */
using System;
using System.Windows.Data;

namespace ELBELIA.Samples.Views.Controls
{
    public class InverseBooleanConverter : IValueConverter
    {
        
        #region IValueConverter Members

        public object Convert(object value,
            Type targetType, object parameter,   System.Globalization.CultureInfo culture)
        {
            // Input that is not a bool, such as null, is returned as it is.
            if (value is bool)
            {
                return !System.Convert.ToBoolean(value);
            }
            return value;
        }

        public object ConvertBack(object value, 
            Type targetType, object parameter,   System.Globalization.CultureInfo culture)
        {
            // ConvertBack applies the same inversion, so a two-way binding gets back the original
            // value.
            if (value is bool)
            {
                return !System.Convert.ToBoolean(value);
            }
            return value;
        }

        #endregion
    }
}
