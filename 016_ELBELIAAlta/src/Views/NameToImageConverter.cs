namespace ELBELIA.Alta.Views
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using ELBELIA.Alta.Managers;
    using VectorImages;

    /// <summary>
    /// Name to image converter is used to convert names of constituents to
    /// assets used to represent them.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class NameToImageConverter : IValueConverter
    {
        /// <summary>
        /// Convert column name into image.
        /// </summary>
        /// <param name="value">Constituent name</param>
        /// <param name="targetType">UI image type</param>
        /// <param name="parameter">None</param>
        /// <param name="culture">Current culture</param>
        /// <returns>UI image type</returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Extract the constituent name in the column header.
            if (value is GridViewColumn)
            {
                // Identifier columns get no icon.
                if (value is IdentifierColumn)
                {
                    return null;
                }

                if (value is TraitColumn)
                {
                    // TraitColumn supplies its own icon; only a ContentControl icon is sized and
                    // styled here.
                    var trait = value as TraitColumn;
                    var visual = trait.Icon;
                    if (visual is ContentControl control)
                    {
                        control.MaxHeight = 25.0;
                        control.Padding = new Thickness(4);
                        control.Margin = new Thickness(1,0,1,0);
                        // Binds Foreground to TraitColor on the column so the icon recolours when
                        // the trait colour changes.
                        control.SetBinding(
                            Control.ForegroundProperty,
                            new Binding(ExtensionMethods.GetPropertyName(() => trait.TraitColor)) { Source = trait });
                    }

                    return visual;
                }

                // Other columns fall through using their Header, which yields an icon only when
                // the header is a plain string.
                value = ((GridViewColumn)value).Header ;
            }

            // Match the string to the vector images.
            if (value is string)
            {
                // Name matching is exact and case-sensitive; any other string falls to the generic
                // trait icon.
                if ((value as string) == "Moisture")
                {
                    return new Moisture
                           {
                               Foreground = Brushes.DeepSkyBlue,
                               StrokeThickness = 1,
                               BorderBrush = Brushes.DarkGray,
                               Padding = new Thickness(5),
                               Height = 25
                           };
                }

                if ((value as string) == "Weight")
                {
                    return new Weight
                           {
                               Foreground = Brushes.LawnGreen,
                               StrokeThickness = 1,
                               BorderBrush = Brushes.DarkGray,
                               Padding = new Thickness(5),
                               Height = 25
                           };
                }

                if ((value as string) == "TestWeight")
                {
                    return new TestWeight
                           {
                               Foreground = Brushes.Orange,
                               StrokeThickness = 1,
                               BorderBrush = Brushes.DarkGray,
                               Padding = new Thickness(5),
                               Height = 25
                           };
                }

                // Every unrecognised name, even an empty string, produces a Trait icon coloured by
                // the trait icon provider.
                Brush color = new SolidColorBrush(TraitIconProvider.Instance?.GetTraitColor(value as string) ?? Colors.DimGray);
                return new Trait
                       {
                           Foreground = color,
                           Padding = new Thickness(5),
                           Height = 25
                       };
            }

            // Anything that is neither a column nor a string shows no image.
            return null;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetType">Target Type</param>
        /// <param name="parameter">None</param>
        /// <param name="culture">None</param>
        /// <returns>None</returns>
        /// <exception cref="NotSupportedException">Not supported</exception>
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // One-way converter; only for use in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
