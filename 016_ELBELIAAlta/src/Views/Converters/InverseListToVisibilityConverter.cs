/*
 * Shows an element only when a bound list is empty or absent. A non-empty IList collapses it,
 * while an empty list, null or any non-IList value leaves it visible.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ELBELIA.Alta.Views.Converters
{
    internal class InverseListToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList list)
            {
                return list.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack gives true for null or Visible and false otherwise; it does not rebuild
            // a list.
            return value == null || value is Visibility vis && vis == Visibility.Visible;
        }
    }
}
