/*
 * Maps a CycleButtonPosition to a layout value. With no string parameter it returns an int: 0 for
 * Left, otherwise 2. With a direction parameter it returns a GridLength that opens the matching
 * column (175 for Left, 170 for Right) and sets it to zero otherwise.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Alta.ViewModels.Setup;
using DynamicData.Binding;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using DorneBex.Wpf.Converters;

namespace ELBELIA.Alta.Views.Converters
{
    internal class CycleButtonColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws when the bound value is not a CycleButtonPosition, including null.
            var bindingValue = (CycleButtonPosition) value ;
            if (parameter is not string direction || string.IsNullOrEmpty(direction))
            {
                return bindingValue == CycleButtonPosition.Left ? 0 : 2;
            }

            // Any non-empty direction other than "Left" is treated as the right column, so "Right"
            // with a Left position gives width 0.
            if (direction == "Left")
            {
                return bindingValue == CycleButtonPosition.Left ? new System.Windows.GridLength(175) : new System.Windows.GridLength(0);
            }

            return (bindingValue == CycleButtonPosition.Right) ? new System.Windows.GridLength(170) : new System.Windows.GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
