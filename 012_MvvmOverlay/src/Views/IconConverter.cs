/*
 * Passes a ButtonIcons value and the converter parameter to ButtonIconConverter.Convert to get an
 * icon; a null value returns null, and any non-null value must be a ButtonIcons or the cast
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Converters;

namespace Mvvm.Overlay.Views
{
	internal class IconConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			else
			{
				ButtonIcons icon = (ButtonIcons)value;
				return ButtonIconConverter.Convert(icon, parameter);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
