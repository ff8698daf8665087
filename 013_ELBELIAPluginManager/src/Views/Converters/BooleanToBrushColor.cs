/*
 * Maps a boolean to a white or black brush and back, with an optional string parameter that
 * inverts the mapping.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ELBELIA.PluginManager.Views.Converters
{
	public sealed class BooleanToBrushColor : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool val = false;
			if (value is bool)
			{
				val = (bool)value;
			}

			// The parameter must be a string that parses as a boolean and inverts the result: true
			// with "True" gives Black, and a non-bool value counts as false.
			if ((parameter != null) && bool.Parse((string)parameter))
			{
				val = !val;
			}
			return val ? (object)Brushes.White : Brushes.Black;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only the shared Brushes.White instance reads as true.
			bool val = ((value is Brush) && ((Brush)value == Brushes.White));

			if ((parameter != null) && bool.Parse(parameter.ToString()))
			{
				val = !val;
			}
			return val;
		}
	}////class
}////name space
