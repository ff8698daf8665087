/*
 * Collapses an element when the bound value is null or is empty or whitespace-only text, and shows
 * it for anything else, so a blank string hides it just as null does.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ELBELIA.PluginManager.Views.Converters
{
	public class NullToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is string && string.IsNullOrWhiteSpace((string)value))
			{
				return Visibility.Collapsed;
			}
			return value == null ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}////class
}////namespace
