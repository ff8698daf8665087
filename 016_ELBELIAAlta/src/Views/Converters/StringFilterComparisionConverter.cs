/*
 * Turns a StringFilterComparison into localized resource text for display, one way only. Values
 * other than IsExactly and Contains throw ArgumentOutOfRangeException, and ConvertBack always
 * throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Views.Converters
{
    internal class StringFilterComparisionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing cast: a null or non-enum value throws before the switch.
            var comparision = (StringFilterComparison)value;

            switch (comparision)
            {
                case StringFilterComparison.IsExactly:
                    return Properties.Resource.IsExactly;
                case StringFilterComparison.Contains:
                    return Properties.Resource.Contains;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
