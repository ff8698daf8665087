using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.Alta.Views.Controls;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// Gives the fill an <see cref="IconButton"/> shows while its icon is pressed.
    /// </summary>
    public class IconToFillConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return IconButton.PressedFillProperty.DefaultMetadata.DefaultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
