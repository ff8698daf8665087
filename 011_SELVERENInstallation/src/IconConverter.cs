/*
 * WPF value converter that turns a System.Drawing.Icon into a BitmapSource for binding, such as to
 * an Image. It converts one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;

namespace SELVEREN.Installation
{
    [ValueConversion(typeof(System.Drawing.Icon), typeof(System.Windows.Media.Imaging.BitmapSource))]
    public class IconConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Uses the whole icon at its own size. A value that is not an Icon throws
        /// InvalidCastException.
        /// </summary>
        public object Convert(object inputValue, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            Imaging.CreateBitmapSourceFromHIcon(((System.Drawing.Icon)inputValue).Handle, System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

        /// <summary>
        /// Returns null, since there is no conversion back.
        /// </summary>
        public object ConvertBack(object inputValue, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
