using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Setup;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// Gives the foreground of an icon for the current state of its button view model: the brush of
    /// that state when the parameter is an <see cref="IconButtonStates"/>, else the brush passed.
    /// </summary>
    public class IconButtonForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is IconButtonStates)
            {
                return ((IconButtonStates) parameter).GetBrush(value as IconButtonViewModel);
            }
            return parameter as Brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
