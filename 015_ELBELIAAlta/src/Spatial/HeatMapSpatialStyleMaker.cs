using System.Windows.Media;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Spatial
{
    /// <summary>
    /// Divides the range from minimum to maximum into nine colour bands, and gives each plot its
    /// band colour and a text colour readable on it.
    /// </summary>
    public class HeatMapSpatialStyleMaker
    {
        private readonly double _rangeIncrement;

        public HeatMapSpatialStyleMaker(double min, double max)
        {
            _min = min;
            _max = max;

            ColorDictionary = HeatMapColorProvider.ToColorDictionary(
                HeatMapColorProvider.CreateColors(min, max, (int) COLOR_RANGES), false);

            _rangeIncrement = HeatMapColorProvider.GetIncrement(min, max, (int) COLOR_RANGES);
        }

        private readonly double _min;
        /// <summary>
        /// Gets the minimum range of the style maker
        /// </summary>
        public double Minimum
        {
            get { return _min; }
        }

        private readonly double _max;
        /// <summary>
        /// Gets the maximum range of the style maker
        /// </summary>
        public double Maximum
        {
            get { return _max; }
        }

        public SpatialStyle GetSpatialStyle(double value)
        {
            // Colour is looked up by value; values outside the range fall under the
            // Double.MinValue or Double.MaxValue keys.
            return new SpatialStyle(GetTextBrush(value, Minimum, Maximum), new[] {ColorDictionary[value]});
        }

        /// <summary>
        /// Gets the range increment
        /// </summary>
        public double RangeIncrement
        {
            get { return _rangeIncrement; }
        }

        /// <summary>
        /// Gets the color dictionary
        /// </summary>
        public HeatMapColorProvider.ColorDictionary ColorDictionary { get; private set; }

        /// <summary>
        /// The number of ranges the min and max will be divided into
        /// </summary>
        private const double COLOR_RANGES = 9;

        public static Brush GetTextBrush(double value, double min, double max)
        {
            // Black text is used only for values strictly within the 4th to 7th of nine bands.
            // With min 0 and max 90, that means values between 30 and 70, exclusive; all other
            // values get white text.
            var ranges = (max - min)/COLOR_RANGES;

            if (value > min + (3*ranges) && value < max - (2*ranges))
            {
                return Brushes.Black;
            }

            return Brushes.White;
        }
    }
}
