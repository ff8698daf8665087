/*
 * Displays any bound value as its ToString text and passes null through as null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ELBELIA.PluginManager.Views.Converters
{
	public class ToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value?.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
