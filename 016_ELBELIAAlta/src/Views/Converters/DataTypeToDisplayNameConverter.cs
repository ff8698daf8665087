/*
 * Translates between the DataType enum and localized display names from the resource file, in both
 * directions. Convert maps each of the four known values to its resource string. ConvertBack
 * compares the incoming string against the same four strings in the same order. Values of any
 * other type pass through unchanged in either direction.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;

namespace ELBELIA.Alta.Views.Converters
{
    internal class DataTypeToDisplayNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DataType dataType)
            {
                return value;
            }

            // A DataType value outside the four cases throws ArgumentOutOfRangeException rather
            // than falling back to a default name.
            return dataType switch
            {
                DataType.Rating => Resource.DataTypeToDisplayNameConverter_Convert_Rating,
                DataType.Number => Resource.DataTypeToDisplayNameConverter_Convert_Number,
                DataType.Date => Resource.DataTypeToDisplayNameConverter_Convert_Date,
                DataType.Text => Resource.DataTypeToDisplayNameConverter_Convert_Text,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string displayName)
            {
                return value;
            }

            // Comparison is exact and case-sensitive, and the first matching resource string
            // decides the result.
            if (displayName == Resource.DataTypeToDisplayNameConverter_Convert_Rating)
            {
                return DataType.Rating;
            }
            if (displayName == Resource.DataTypeToDisplayNameConverter_Convert_Number)
            {
                return DataType.Number;
            }
            if (displayName == Resource.DataTypeToDisplayNameConverter_Convert_Date)
            {
                return DataType.Date;
            }
            if (displayName == Resource.DataTypeToDisplayNameConverter_Convert_Text)
            {
                return DataType.Text;
            }

            // A string matching no display name is returned as the same string, not as a DataType.
            return value;
        }
    }
}
