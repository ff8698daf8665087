/*
 * WPF binding converter that shows an element only when its bound value is non-null. Otherwise it
 * collapses the element, which then takes no layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Mvvm.Overlay.Views
{
    /// <summary>
    /// Collapsed for null, Visible for anything else.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null value, including false or an empty string, counts as visible.
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
