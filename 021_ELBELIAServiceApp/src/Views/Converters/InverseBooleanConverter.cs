/*
 * Value converter that negates booleans in both directions, so a two-way binding round-trips
 * correctly. Any non-boolean value, including null, passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ELBELIA.ServiceApp.Views.Converters
{
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Boolean)
			{
				return !(Boolean)value;
			}
            return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is Boolean)
			{
				return !(Boolean)value;
			}
            return value;			
		}
	}
}
