/*
 * Combines, removes and tests flag values of enums by treating them as int bit masks. Add and
 * Remove wrap failed casts in an ArgumentException, while Has and Is return false instead.
 */
using System.ComponentModel;
using System.Globalization;

namespace ELBELIA.Alta.ViewModels;

public static class EnumerationExtensions
{
    [Localizable(false)]
    public static T Add<T>(this Enum type, T value)
    {
        try
        {
            // The unboxing casts succeed only for int values or int-based enums. Any other type
            // fails and is rethrown below with the name of T.
            return (T)(object)((int)(object)type | (int)(object)value);
        }
        catch (Exception ex)
        {
            throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture,
                    "Could not append value from enumerated type '{0}'.",
                    typeof(T).Name), ex);
        }
    }

    public static bool Has<T>(this Enum type, T value)
    {
        try
        {
            // Passes only when every bit of value is set in type. For example, 3 & 2 == 2 is true,
            // and a value of 0 always passes.
            return ((int)(object)type & (int)(object)value) == (int)(object)value;
        }
        catch
        {
            return false;
        }
    }

    public static bool Is<T>(this Enum type, T value)
    {
        try
        {
            return (int)(object)type == (int)(object)value;
        }
        catch
        {
            return false;
        }
    }

    [Localizable(false)]
    public static T Remove<T>(this Enum type, T value)
    {
        try
        {
            // Clears the bits of value from type. For example, 3 & ~1 gives 2.
            return (T)(object)((int)(object)type & ~(int)(object)value);
        }
        catch (Exception ex)
        {
            throw new ArgumentException(
                string.Format(CultureInfo.InvariantCulture,
                    "Could not remove value from enumerated type '{0}'.",
                    typeof(T).Name), ex);
        }
    }
}
