/*
 * Returns Hidden only when the value is a UIElement whose Visibility is Visible; a collapsed or
 * hidden element, null, or any other object gives Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Mvvm.Overlay.Views.Converters
{
	public class ReverseObjectToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is UIElement)
			{
				if (((UIElement)value).Visibility == Visibility.Visible)
				{
					return Visibility.Hidden;
				}
			}
			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
