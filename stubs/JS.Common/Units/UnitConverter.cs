// Stand-in for JS.Common.Units.UnitConverter of the maker's common library JS.Common (named SELVEREN.Common.Units in some files).
using System;

namespace JS.Common.Units
{
    /// <summary>
    /// Converts values between units of the same quantity.
    /// </summary>
    public static class UnitConverter
    {
        public static bool CanConvert(Unit from, Unit to)
        {
            return from != null && to != null && from.Quantity == to.Quantity;
        }

        public static double ConvertValue(double value, Unit from, Unit to)
        {
            if (from == null || to == null || from == to)
            {
                return value;
            }

            if (!CanConvert(from, to))
            {
                throw new UnitConversionException($"Cannot convert from {from} to {to}.");
            }

            return to.FromBase(from.ToBase(value));
        }

        public static float ConvertValue(float value, Unit from, Unit to) => (float)ConvertValue((double)value, from, to);

        public static decimal ConvertValue(decimal value, Unit from, Unit to) => (decimal)ConvertValue((double)value, from, to);

        public static int ConvertValue(int value, Unit from, Unit to) => (int)Math.Round(ConvertValue((double)value, from, to));

        /// <summary>Converts a boxed number; the result is a boxed double (null stays null).</summary>
        public static object ConvertValue(object value, Unit from, Unit to)
        {
            if (value == null)
            {
                return null;
            }

            return ConvertValue(Convert.ToDouble(value), from, to);
        }
    }

    /// <summary>Thrown when a value cannot be converted between two units.</summary>
    public class UnitConversionException : InvalidOperationException
    {
        public UnitConversionException(string message)
            : base(message)
        {
        }
    }
}
