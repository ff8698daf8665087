/*
 * Shows an element only when a bound IList has at least one item. An empty list, null or a value
 * of any other type collapses it.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ELBELIA.Alta.Views.Converters
{
    internal class ListToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList list)
            {
                return list.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack gives true for null or Collapsed and false for any other value; no list
            // is produced.
            return value == null || value is Visibility vis && vis == Visibility.Collapsed;
        }
    }
}
