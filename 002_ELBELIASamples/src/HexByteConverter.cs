/*
 * A WPF value converter that shows numbers as uppercase hexadecimal and parses hexadecimal text
 * back into a byte. The input is returned unchanged when either conversion throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ELBELIA.Samples
{
    public class HexByteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // 255 becomes "FF" and 10 becomes "A", with no padding. Values above 255 or
                // non-numeric input throw, and the original value is returned.
                var b = System.Convert.ToByte(value);
                return b.ToString("X", culture);
            }
            catch (Exception)
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // "1F" parses to 31. A "0x" prefix is not accepted by HexNumber, and a null value
                // throws inside the try; both end by returning the input.
                return byte.Parse(value.ToString(), NumberStyles.HexNumber, culture);
            }
            catch (Exception)
            {
                return value;
            }
        }
    }
}
