/*
 * Turns a character count into a width by multiplying it by a per-character size.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ELBELIA.PluginManager.Views.Converters
{
	public class LengthToWidthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int lenght = System.Convert.ToInt32(value);
			if (lenght == int.MaxValue)
			{
				return 225d;
			}

			// The size defaults to 14 and non-positive sizes become 1: length 10 gives 140, or 80
			// with parameter 8, while int.MaxValue instead gives a fixed 225.
			var sizePerChar = parameter != null ? System.Convert.ToDouble(parameter) : 14;
			if (sizePerChar <= 0) { sizePerChar = 1; }
			return lenght * sizePerChar;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}////class
}
