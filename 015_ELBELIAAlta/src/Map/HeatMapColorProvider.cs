using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Media;
using System.Collections.Generic;
using System;

namespace ELBELIA.Alta.Map
{
    /// <summary>
    /// Colour keys are lower boundaries: a value takes the colour of the largest key not above it,
    /// with double.MinValue and double.MaxValue as sentinels outside the min to max span.
    /// </summary>
    public static class HeatMapColorProvider
    {
        #region Constants
        public const int DEFAULT_COLOR_RANGES = 9;
        public const int MAX_COLOR_RANGES = 16;
        public static Color BelowMinimum = Colors.SaddleBrown;

        public static Color AboveMaximum = Colors.DeepSkyBlue;

        #endregion Constants
        /// <summary>
        /// Gets the size of each color range.
        /// </summary>
        /// <param name="min">The minimum value to be displayed in the map.</param>
        /// <param name="max">The maximum value to be displayed in the map.</param>
        /// <param name="colorRanges">The number of color ranges.</param>
        /// <returns>The size of each color range starting from min to max.</returns>
        public static double GetIncrement(double min, double max, int colorRanges = DEFAULT_COLOR_RANGES)
        {
            // Example: min 0, max 90 and 9 ranges give an increment of 10. A reversed min and max
            // gives a negative increment; zero ranges divide by zero.
            return (max - min) / colorRanges;
        }

        /// <summary>
        /// Determines the contrast color to use based on the <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The value being checked to if it is viewable within its color.</param>
        /// <param name="min">The minimum value to be represented in the map.</param>
        /// <param name="max">The maximum value to be represented in the map.</param>
        /// <param name="colorRanges">The number of color ranges.</param>
        /// <returns>If the value will be viewable it will return black, other white.</returns>
        public static Color GetTextColor(double value, double min, double max, int colorRanges = DEFAULT_COLOR_RANGES)
        {
            // Calculate the range size to determine where the viewable color will change from one to another.
            double increment = (max - min) / colorRanges;
            
            // The range between 3 ranges above the minimum and 2 ranges below the maximum uses black rather than white.
            double minBoundary = min + 3 * increment;
            double maxBoundary = max - 2 * increment;

            if (value > minBoundary && value < maxBoundary)
            {
                return Colors.Black;
            }

            return Colors.White;
        }

        /// <summary>
        /// Determines the contrast color to use based on the <paramref name="backgroundColor"/>.
        /// </summary>
        /// <param name="backgroundColor">The color of the background.</param>
        /// <returns></returns>
        public static Color GetTextColor(Color backgroundColor)
        {
            var color = backgroundColor;

            // Algorith taken from the web at https://stackoverflow.com/questions/596216/formula-to-determine-brightness-of-rgb-color
            var val = (0.2126 * color.ScR) + (0.7152 * color.ScG) + (0.0722 * color.ScB); // per ITU-R BT.709

            // The value 0.45 was found during testing to be a good target value.
            if (val < 0.45)
            {
                return Colors.White;
            }

            return Colors.Black;
        }

        public static ColorDictionary ToColorDictionary(this SortedDictionary<double, Color> colors, bool interpolate)
        {
            return new ColorDictionary(colors, interpolate);
        }

        /// <summary>
        /// Creates the heat map color map.
        /// </summary>
        /// <param name="min">The minimum value to be represented in the map.</param>
        /// <param name="max">The maximum value to be represented in the map.</param>
        /// <param name="colorRanges">The value used to set the granularity of the color ranges.  Any value of 1 or less will return a single color.</param>
        /// <returns>A <see cref="SortedDictionary{double,Color}"/> ordered by color range starting with smallest and ranging to the max.</returns>
        public static SortedDictionary<double, Color> CreateColors(double min, double max, int colorRanges = DEFAULT_COLOR_RANGES)
        {
            var colors = new SortedDictionary<double, Color>();

            // One range or fewer, or a zero span below, gives a single-entry map with no below or
            // above sentinels.
            if (colorRanges <= 1)
            {
                colors.Add(min, (Color)ColorConverter.ConvertFromString("#6A5ACD"));
                return colors;
            }

            double increment = GetIncrement(min, max, colorRanges);

            if (Math.Abs(increment - 0) < double.Epsilon)
            {
                colors.Add(min, (Color)ColorConverter.ConvertFromString("#6A5ACD"));
                return colors;
            }

            colors.Add(double.MinValue, BelowMinimum);

            var val = min;

            // Up to 9 ranges step through the 9-colour palette with a stride so the picked colours
            // spread across it. Example: 3 ranges use stride 4 from 0, giving entries 0, 4 and 8
            // at min, min+increment and min+2*increment.
            if (colorRanges <= DEFAULT_COLOR_RANGES)
            {
                var colorColumns = 1;
                var start = 0;

                if (colorRanges <= 5)
                {
                    colorColumns = 2;

                    if (colorRanges < 3)
                    {
                        colorColumns = 8;
                    }
                    else if (colorRanges == 3)
                    {
                        colorColumns = 4;
                    }
                    else if (colorRanges == 4)
                    {
                        start = 1;
                    }
                }
                else if (colorRanges <= 8)
                {
                    start = 9 - colorRanges;
                }

                // The loop runs to palette index 9, not to colorRanges, so the number of keys
                // follows the stride. Example: 5 ranges use stride 2 from 0, giving five keys at
                // indexes 0, 2, 4, 6 and 8.
                for (var colorCounter = start; colorCounter < 9; val += increment, colorCounter += colorColumns)
                {
                    switch (colorCounter)
                    {
                        case 0:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#C00000"));
                            break;

                        case 1:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#FF0000"));
                            break;

                        case 2:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#FF6600"));
                            break;

                        case 3:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#FFCC00"));
                            break;

                        case 4:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#FFFF00"));
                            break;

                        case 5:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#CCFF33"));
                            break;

                        case 6:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#66FF33"));
                            break;

                        case 7:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#008000"));
                            break;

                        case 8:
                            colors.Add(val, (Color)ColorConverter.ConvertFromString("#006600"));
                            break;
                    }
                }
             }
            else
            {
                // Above 16 the count is capped, which only limits how many keys are added; the
                // increment was already computed from the uncapped count.
                if (colorRanges > MAX_COLOR_RANGES)
                {
                    colorRanges = MAX_COLOR_RANGES;
                }

                // The palette has cases 0 to 14, so with 16 ranges the last step adds no colour.
                for (var colorCounter = 0; colorCounter < colorRanges; val += increment, colorCounter++)
                {
                    switch (colorCounter)
                    {
                        case 0:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#800000"));
                            break;

                        case 1:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#C00000"));
                            break;

                        case 2:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#FF0000"));
                            break;

                        case 3:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#FF6600"));
                            break;

                        case 4:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#FFCC00"));
                            break;

                        case 5:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#FFFF00"));
                            break;

                        case 6:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#CCFF33"));
                            break;

                        case 7:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#66FF33"));
                            break;

                        case 8:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#16BA16"));
                            break;

                        case 9:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#008000"));
                            break;

                        case 10:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#000080"));
                            break;

                        case 11:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#0033FF"));
                            break;

                        case 12:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#6600FF"));
                            break;

                        case 13:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#AA00FF"));
                            break;

                        case 14:
                            colors.Add(val, (Color) ColorConverter.ConvertFromString("#FF00FF"));
                            break;

                    }
                }
            }

            // Added last so the largest key is always the AboveMaximum sentinel when ranges exist.
            colors.Add(double.MaxValue, AboveMaximum);

            return colors;
        }

        /// <summary>
        /// Looks up the heat map color based on the <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The value used to determine the color range to return.  If the value is NaN the color returned will be <see cref="Colors.Transparent"/>.</param>
        /// <param name="min">The minimum value to be represented in the map.</param>
        /// <param name="max">The maximum value to be represented in the map.</param>
        /// <param name="colors">The preset colors based on the <paramref name="colorRanges"/>.</param>
        /// <param name="interpolate">If true, the color is interpolated between the range boundaries, otherwise sharp range boundaries are used.</param>
        /// <param name="colorRanges">The value used to set the granularity of the color ranges when <paramref name="colors"/> is null.</param>
        /// <returns>The color based on the <paramref name="value"/>.</returns>
        public static Color GetColor(double value, double min, double max, IDictionary<double, Color> colors, bool interpolate = false, int colorRanges = DEFAULT_COLOR_RANGES)
        {
            if (double.IsNaN(value))
            {
                return Colors.Transparent;
            }

            if (value < min)
            {
                return BelowMinimum;
            }

            if (value > max)
            {
                return AboveMaximum;
            }

            if (colors == null)
            {
                colors = CreateColors(min, max, colorRanges);
            }

            // A non-sorted dictionary is copied into a SortedDictionary because both lookups
            // depend on ascending key order.
            var orderedColors = colors as SortedDictionary<double, Color> ?? new SortedDictionary<double, Color>(colors);
            colors = orderedColors;

            if (!interpolate)
            {
                return GetColor(value, min, max, orderedColors, colorRanges);
            }

            // Interpolation requires 2 key values to work and an extreme case at
            // the min/max value would have to extrapolate one of the values,
            // which is undesirable.
            // Instead, the key-value of the minimum color will be set to
            // min - increment, so that the interpolation below the first range
            // starts from BelowMinimum.
            double increment = GetIncrement(min, max, colorRanges);
            var minKey = min - increment;


            // Below minimal ranges are clamped to BelowMinimum and beyond AboveMaximum.
            if (value < minKey)
            {
                return BelowMinimum;
            }

            // The analysis is the following - we have a sorted dictionary of which
            // the key is a boundary value (any value above which, the respective 
            // color is used) and we have the value that needs to be looked up within
            // the dictionary. The dictionary is always sorted, which in this case also means
            // that the keys are ASC.
            // By looping the dictionary until we find the first key that is higher
            // than value, we can properly interpolate.
            // For higher performance, a binary tree might be constructed with binary
            // comparisons performed.
            var prevCol = new KeyValuePair<double, Color>(minKey, BelowMinimum);
            foreach(var col in orderedColors)
            {
                if (col.Key > value)
                {
                    // It is the next higher value. Use the values from the current one and the 
                    // next higher one to interpolate.
                    var p = (value - prevCol.Key)/(col.Key - prevCol.Key);
                    var fromCol = prevCol.Value; var toCol = col.Value;
                    return Color.FromArgb(
                        255, // Alpha - set to opaque. Since these are state transitions, there is no alpha mixing required
                        Interpolate(fromCol.R, toCol.R, p),
                        Interpolate(fromCol.G, toCol.G, p),
                        Interpolate(fromCol.B, toCol.B, p)
                        );
                }
                else if (Math.Abs(col.Key - value) < double.Epsilon)
                {
                    // There is a very small chance that the value is an exact boundary and to avoid any issues, checking and returning early will help.
                    return col.Value;
                }
                prevCol = col;
            }
            // If it hasn't returned yet, then it means that the value is between the
            // last key (upper boundary of color range) and the next color rand. This last
            // range is capped by AboveMaximum (and BelowMinimum), so search for the upper 
            // boundary value.
            var topKey = colors.Keys.Last();
            if (value > topKey && value < topKey + increment)
            {
                return colors[topKey]; 
            }
            else
            {
                return AboveMaximum;
            }
        }

        public static byte Interpolate(byte a, byte b, double p)
        {
            // The result is truncated toward zero, not rounded. Example: 0 to 255 at p 0.5 gives
            // 127.
            return (byte)(a * (1 - p) + b * p);
        }

        public static Color GetColor(double value, double min, double max,
            SortedDictionary<double, Color> colors, int colorRanges = DEFAULT_COLOR_RANGES)
        {
            if (colors == null)
            {
                colors = CreateColors(min, max, colorRanges);
            }

            if (value < min)
            {
                return BelowMinimum;
            }

            if (value > max)
            {
                return AboveMaximum;
            }

            // Keys are scanned in ascending order so the last key not above value wins; a value
            // below every key keeps BelowMinimum.
            var currentColor = BelowMinimum;

            foreach (var col in colors)
            {
                if (value >= col.Key)
                {
                    currentColor = col.Value;
                }
            }

            return currentColor;
        }

        /// <summary>
        /// A dictionary of color ranges that fallback to the highest or lowest color depending on the min/max range of.
        /// </summary>
        /// <seealso cref="System.Collections.Generic.IEnumerable{KeyValuePair{double, Color}}" />
        public class ColorDictionary : IEnumerable<KeyValuePair<double, Color>>
        {
            private readonly IDictionary<double, Color> _colors;
            private readonly double _min;
            private readonly double _max;
            private readonly bool _interpolate;

            /// <summary>
            /// Min and max are the smallest and largest real keys, skipping the MinValue and
            /// MaxValue sentinels.
            /// </summary>
            public ColorDictionary(IDictionary<double, Color> colors, bool interpolate = false)
            {
                _colors = colors;

                double max = double.MinValue;
                double min = double.MaxValue;
                var prev = 0.0;
                var increment = 0.0;
                var hasMax = false;

                foreach (var kvp in colors)
                {
                    if (double.MinValue.Equals(kvp.Key) || double.MaxValue.Equals(kvp.Key))
                    {
                        if (double.MaxValue.Equals(kvp.Key))
                        {
                            hasMax = true;
                        }

                        continue;
                    }

                    // A first key of exactly 0 is treated as no previous key, so the increment
                    // then comes from the next pair.
                    if (Math.Abs(prev - 0) > double.Epsilon)
                    {
                        increment = kvp.Key - prev;
                    }

                    if (kvp.Key < min)
                    {
                        min = kvp.Key;
                    }

                    if (kvp.Key > max)
                    {
                        max = kvp.Key;
                    }

                    prev = kvp.Key;
                }

                _min = min;
                _max = max;

                if (hasMax)
                {
                    // When an AboveMaximum sentinel exists, the top range extends one step past
                    // the last key. Example: keys 0 to 80 in steps of 10 give a maximum of 90.
                    _max += increment;
                }

                _interpolate = interpolate;
            }

            public Color this[double value]
            {
                get
                {
                    if (value < _min)
                    {
                        return BelowMinimum;
                    }

                    if (value > _max)
                    {
                        return AboveMaximum;
                    }

                    return GetColor(value, _min, _max, _colors, _interpolate);
                }
            }

            public int Count => _colors.Count;

            public IEnumerator<KeyValuePair<double, Color>> GetEnumerator()
            {
                return _colors.GetEnumerator();
            }
            
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
