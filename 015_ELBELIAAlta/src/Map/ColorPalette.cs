using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// The colours custom traits are drawn with, in trait order; saved in a map as a comma-separated
    /// list of colours.
    /// </summary>
    public class ColorPalette
    {
        private static readonly Color[] DefaultColors =
        {
            Color.FromRgb(0x1F, 0x77, 0xB4), Color.FromRgb(0xFF, 0x7F, 0x0E), Color.FromRgb(0x2C, 0xA0, 0x2C),
            Color.FromRgb(0xD6, 0x27, 0x28), Color.FromRgb(0x94, 0x67, 0xBD), Color.FromRgb(0x8C, 0x56, 0x4B),
            Color.FromRgb(0xE3, 0x77, 0xC2), Color.FromRgb(0x7F, 0x7F, 0x7F), Color.FromRgb(0xBC, 0xBD, 0x22),
            Color.FromRgb(0x17, 0xBE, 0xCF),
        };

        private readonly List<Color> _colors;

        public ColorPalette()
            : this(DefaultColors)
        {
        }

        public ColorPalette(IEnumerable<Color> colors)
        {
            _colors = colors.ToList();
        }

        public static ColorPalette Default => new ColorPalette();

        public IReadOnlyList<Color> Colors => _colors;

        /// <summary>The colour of the custom trait at an index; the palette repeats past its end.</summary>
        public Color this[int index] => _colors.Count == 0 ? System.Windows.Media.Colors.DimGray : _colors[index % _colors.Count];

        /// <summary>Whether the colours are light on average, so text on them reads better in black.</summary>
        public bool IsLight => _colors.Count > 0 && _colors.Average(c => (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255) > 0.5;

        /// <summary>Reads a palette saved with <see cref="ToString"/>; null when the text holds no colour.</summary>
        public static ColorPalette FromString(string value)
        {
            var colors = new List<Color>();
            foreach (var part in (value ?? string.Empty).Split(','))
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(part) && ColorConverter.ConvertFromString(part.Trim()) is Color color)
                    {
                        colors.Add(color);
                    }
                }
                catch (System.FormatException)
                {
                }
            }

            return colors.Count == 0 ? null : new ColorPalette(colors);
        }

        public override string ToString() => string.Join(",", _colors.Select(c => c.ToString()));
    }
}
