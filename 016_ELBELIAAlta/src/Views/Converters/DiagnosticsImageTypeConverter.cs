/*
 * Produces an icon for a diagnostics entry. It tries DynamicIconConverter first, and when that
 * gives null it falls back to an AppIconView showing the ServerGenerate icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DorneBex.Mvvm;
using DorneBex.Wpf.Converters;
using DorneBex.Wpf.Views;

namespace ELBELIA.Alta.Views.Converters
{
    internal class DiagnosticsImageTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DynamicIconConverter iconConverter = new DynamicIconConverter();

            var icon = iconConverter.Convert(value, targetType, parameter, culture);
            if (icon is not null)
            {
                return icon;
            }

            AppIconView appIconView = new AppIconView() { Icon = AppIcon.ServerGenerate };

            // A parameter that is not a Brush leaves the view's default icon color.
            if (parameter is System.Windows.Media.Brush brush)
            {
                appIconView.IconColor = brush;
            }

            return appIconView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns an empty string whatever it receives.
            return "";
        }
    }
}
