/*
 * WPF value converter that turns a ButtonIcons value into its icon element, drawn in dark grey for
 * the disabled state. It reads the value with the enabled converter's parsing and builds the
 * element with the shared icon builder. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// Gives the icon of a <see cref="ButtonIcons"/> value drawn in the disabled colour.
    /// </summary>
    public class DisabledButtonIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ButtonIcons icon;
            if (!EnabledButtonIconConverter.TryConvertButtonIcon(value, out icon))
            {
                // Input that is not a recognisable icon yields null, so the binding shows nothing.
                return null;
            }
            var element = ButtonIconConverter.Convert(icon, parameter);
            var control = element as Control;
            // Only elements that are Controls are recoloured; any other element is returned as
            // built.
            if (control != null)
            {
                control.Foreground = Brushes.DarkGray;
            }
            return element;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
