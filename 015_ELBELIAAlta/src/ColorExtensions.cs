using System;
using System.Globalization;
using System.Windows.Media;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Colours from hex strings, and lighter or darker shades of a colour.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Reads "RRGGBB" or "AARRGGBB", with or without a leading '#'.
        /// </summary>
        public static Color GetColorFromHexString(this string hex)
        {
            if (hex == null) throw new ArgumentNullException(nameof(hex));
            string digits = hex.TrimStart('#');
            if (digits.Length != 6 && digits.Length != 8) throw new FormatException(hex);
            uint value = uint.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            byte alpha = digits.Length == 8 ? (byte)(value >> 24) : (byte)0xFF;
            return Color.FromArgb(alpha, (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// The colour as "#AARRGGBB", the form <see cref="ConvertStringToColor"/> reads back.
        /// </summary>
        public static string ConvertColorToString(this Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        public static Color ConvertStringToColor(this string value)
        {
            return value.GetColorFromHexString();
        }

        /// <summary>
        /// Moves each channel the given share (0 to 1) of the way toward black.
        /// </summary>
        public static Color DarkenColorByAmount(this Color color, double amount)
        {
            return Color.FromArgb(color.A, Shade(color.R, 0, amount), Shade(color.G, 0, amount), Shade(color.B, 0, amount));
        }

        public static Color DarkenColor(this Color color)
        {
            return color.DarkenColorByAmount(0.15);
        }

        /// <summary>
        /// Moves each channel a third of the way toward white.
        /// </summary>
        public static Color LightenColor(this Color color)
        {
            const double amount = 1.0 / 3;
            return Color.FromArgb(color.A, Shade(color.R, 255, amount), Shade(color.G, 255, amount), Shade(color.B, 255, amount));
        }

        private static byte Shade(byte channel, byte target, double amount)
        {
            return (byte)Math.Round(channel + (target - channel) * Math.Max(0, Math.Min(1, amount)));
        }
    }
}
