// Stands in for DorneBex.Wpf.Converters.DynamicIconConverter of the maker's WPF library: turns an AppIcon (and a brush parameter) into an icon element.
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DorneBex.Mvvm;
using DorneBex.Wpf.Views;

namespace DorneBex.Wpf.Converters
{
    public class DynamicIconConverter : IValueConverter
    {
        /// <summary>Null for anything that is not an icon.</summary>
        public object? Convert(object? value, Type? targetType, object? parameter, CultureInfo culture)
        {
            if (value is not AppIcon icon) return null;
            var view = new AppIconView { Icon = icon };
            if (parameter is Brush brush) view.IconColor = brush;
            return view;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
