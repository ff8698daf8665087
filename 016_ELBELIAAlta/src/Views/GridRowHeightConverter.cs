/*
 * Converts a grid row number, passed as the converter parameter, into a row height, collapsing row
 * 0 whenever a value is present.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ELBELIA.Alta.Views
{
	public class GridRowHeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int rowId;
			if (parameter != null)
			{
				rowId = System.Convert.ToInt32(parameter);

				if (value != null)
				{
					// Parameter 0 with a non-null value yields 0 pixels. Every other case yields
					// one star, for example parameter "5" or a null value.
					switch (rowId)
					{
						case 0:
							return new GridLength(0, GridUnitType.Pixel);
						case 2:
							return new GridLength(1, GridUnitType.Star);
					}
				}
			}

			//Default to 1 * Star (Open)
			return new GridLength(1, GridUnitType.Star);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
