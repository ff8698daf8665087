/*
 * Turns a numeric length into a width by multiplying it by a per-unit width taken from the
 * parameter, 14 if none is given. Example: length 3 with no parameter gives 42.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Mvvm.Overlay.Views.Converters
{
	public class LengthToWidthConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int length = System.Convert.ToInt32(value);
			// int.MaxValue returns a fixed 225 instead of a product.
			if (length == int.MaxValue)
			{
				return 225.0;
			}
			double width = parameter != null ? System.Convert.ToDouble(parameter) : 14.0;
			// A width of zero or less becomes 1, so the result equals the length.
			if (width <= 0)
				width = 1;
			return length*width;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
