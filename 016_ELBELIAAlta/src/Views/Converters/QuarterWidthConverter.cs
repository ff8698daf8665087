/*
 * Returns a quarter of a numeric bound value, for example 800 gives 200.0, reading strings with
 * the invariant culture. When conversion fails, the exception is written to trace output and the
 * original value is returned unchanged.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace ELBELIA.Alta.Views.Converters
{
    public class QuarterWidthConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            try
            {
                var value = System.Convert.ToDouble(o, CultureInfo.InvariantCulture);
                return value / 4.0;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }

            return o;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
