/*
 * Picks a font size for a note-taking text box from the bound Trait's Length, the available width
 * and, optionally, the TextBox itself. When the TextBox is present and the width allows, it
 * measures a run of "W" characters in the box's font, growing the size until the text fills the
 * box width or the parent panel height. Measured sizes are cached in a static dictionary shared by
 * all instances, which is only ever added to. Otherwise the size comes from width per character,
 * clamped and then capped by the box height.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Views.Converters
{
    public class NoteTakingFontSizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// The key is (capped length, rounded box width, rounded parent height).
        /// </summary>
        private static readonly Dictionary<Tuple<int, int, int>, double> FontSizes = new();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Trait trait = null;
            double? width = null;
            TextBox textBox = null;
            // Values are sorted by type, so binding order does not matter. Any value that is
            // neither a Trait nor a TextBox is cast to double, which throws for null or a
            // non-double.
            foreach (var value in values)
            {
                if (value is Trait traitValue)
                {
                    trait = traitValue;
                }
                else if (value is TextBox textBoxValue)
                {
                    textBox = textBoxValue;
                }
                else
                {
                    width = (double)value;
                }
            }

            // A missing trait or width, or a width of 0 or less, gives the default size of 18.
            if (trait is null || width is null || width <= 0)
            {
                return 18.0;
            }

            var length = trait.Length;
            // Lengths above 20 become 21 for measuring and cache keys, but the fallback formula
            // below still divides by the full length.
            if (trait.Length > 20)
            {
                length = 21;
            }

            // Use the best fit font size method instead
            if (textBox is not null)
            {
                // Measuring is tried only when the width exceeds 10 units per character; for
                // example, a length of 12 needs a width above 120.
                if (length * 10 < width.Value)
                {
                    var size = DetermineBestFitFont(textBox, length);
                    if (size is not null)
                    {
                        return size.Value;
                    }
                }
            }

            // For example, width 300 and length 10 give 30, then 39 after scaling, which is within
            // the 14 to 40 range.
            var size1 = width.Value / trait.Length;

            // Calculate the best fit size
            var fitFontSize = size1 * 1.3;
            if (fitFontSize > 40)
            {
                fitFontSize = 40.0;
            }
            else if (fitFontSize < 14)
            {
                fitFontSize = 14.0;
            }

            // If we're in a grid the height might be determine by the rows of the grid.
            // As such, we cap the font size by the height of the text box.
            if (textBox is not null && textBox.ActualHeight > 0)
            {
                // The height cap runs before the floor of 16, so the floor wins. For example, a
                // box height of 10 gives 13, which is then raised to 16.
                if (textBox.ActualHeight * 1.3 < fitFontSize)
                {
                    fitFontSize = textBox.ActualHeight * 1.3;
                }

                if (fitFontSize < 16.0)
                {
                    fitFontSize = 16.0;
                }
            }

            return fitFontSize;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Starts at the box's FontSize minus 6, or at 16 when that would be 18 or less, and grows
        /// by one while the measured text is narrower than the box and shorter than parentHeight.
        /// The result is one step past the last measured size, and values below 18 become 18, so
        /// null is never returned. If the box has zero width the loop never runs, and 16 becomes
        /// 18.
        /// </summary>
        public static double? CalculateBestFitFontSize(Control textBox, int length, double parentHeight)
        {
            var refText = string.Empty;
            for (var i = 0; i < length; i++)
            {
                refText += "W";
            }

            var fontSize = textBox.FontSize - 6 > 18 ? textBox.FontSize - 6 : 16;

            var textSize = new Size(0, 0);

            while ((textSize.Width < textBox.ActualWidth) && (textSize.Height < parentHeight))
            {
                var formattedText = new FormattedText(refText, System.Globalization.CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight, new Typeface(textBox.FontFamily, textBox.FontStyle,
                        textBox.FontWeight, textBox.FontStretch), fontSize, Brushes.Black, null, VisualTreeHelper.GetDpi(textBox).PixelsPerDip);
                textSize = new Size(formattedText.Width, formattedText.Height);
                fontSize++;

                // Once the increment passes 40, the loop stops at exactly 40.
                if (fontSize > 40)
                {
                    fontSize = 40;
                    break;
                }
            }

            if (fontSize < 18)
            {
                return 18.0;
            }

            return fontSize;
        }

        /// <summary>
        /// Checks the element itself, then climbs through TemplatedParent when it is set and the
        /// logical Parent otherwise. It returns the first Panel found, or null when the chain ends.
        /// </summary>
        private static Panel FindParentPanel(FrameworkElement element)
        {
            while (true)
            {
                if (element == null)
                {
                    return null;
                }

                if (element is Panel panel)
                {
                    return panel;
                }

                if (element.TemplatedParent != null)
                {
                    element = element.TemplatedParent as FrameworkElement;
                }
                else
                {
                    element = element.Parent as FrameworkElement;
                }
            }
        }

        private double? DetermineBestFitFont(Control textBox, int length)
        {
            var parent = FindParentPanel(textBox);
            double parentHeight;
            if (parent is not null)
            {
                parentHeight = parent.ActualHeight;
            }
            else
            {
                // Without a panel, the height limit is the box's own height plus 20.
                parentHeight = textBox.ActualHeight + 20;
            }

            // Convert.ToInt32 rounds the width and height to the nearest integer, so nearby sizes
            // share a cache entry.
            var key = new Tuple<int, int, int>(length, System.Convert.ToInt32(textBox.ActualWidth), System.Convert.ToInt32(parentHeight));
            if (FontSizes.TryGetValue(key, out var value))
            {
                return value;
            }

            var size = CalculateBestFitFontSize(textBox, length, parentHeight);
            if (size is not null)
            {
                // Adding happens only after TryGetValue missed, so Add never meets an existing
                // key.
                FontSizes.Add(key, size.Value);
            }

            return size;
        }
    }
}
