using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ELBELIA.Alta.Views.Converters;

/// <summary>
/// <para>Compares two <see cref="Enum"/> values and returns <see langword="true"/> if they're equal. Otherwise, <see langword="false"/> is returned.</para>
/// <para>The parameter must not be an <see cref="Enum"/>. All of the passed in values must be the same type of <see cref="Enum"/>.</para>
/// </summary>
public class EnumEqualityToBooleanMultiConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var enums = values.OfType<Enum>().ToList();
        // Needs at least two values, all of them enums. A single null or non-enum value gives
        // false, e.g. [A, A] is true but [A, null] is false.
        if (enums.Count < 2 || enums.Count != values.Length)
        {
            return false;
        }

        var firstValue = enums[0];
        // Enum.Equals also compares the enum type, so members of different enums with the same
        // number are unequal.
        return enums.All(e => firstValue.Equals(e));
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
