using System.Windows.Media;

namespace ELBELIA.Alta
{
    /// <summary>
    /// The brushes the program colours its standard traits with (material palette).
    /// </summary>
    public static class MelbevoMaterialTheme
    {
        /// <summary>The primary colour of the material theme.</summary>
        public static SolidColorBrush PrimaryBrush { get; } = Create(0x67, 0x3A, 0xB7);

        public static SolidColorBrush WeightBrush { get; } = Create(0x4C, 0xAF, 0x50);

        public static SolidColorBrush MoistureBrush { get; } = Create(0x21, 0x96, 0xF3);

        public static SolidColorBrush TestWeightBrush { get; } = Create(0xFF, 0xC1, 0x07);

        public static SolidColorBrush CurrentTraitsBrush { get; } = Create(0x9C, 0x27, 0xB0);

        public static SolidColorBrush QuickNoteBrush { get; } = Create(0xFF, 0x98, 0x00);

        public static SolidColorBrush CustomTraitBrush { get; } = Create(0x60, 0x7D, 0x8B);

        private static SolidColorBrush Create(byte r, byte g, byte b)
        {
            // Frozen so the brushes can be shared across threads.
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
