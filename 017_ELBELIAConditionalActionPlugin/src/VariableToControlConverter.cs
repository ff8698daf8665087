/*
 * Turns a ConditionVariables value into a small WPF Grid that shows a coloured icon next to a
 * localized label, for use as a binding converter. Convert gets the icon from a lazily created
 * EnabledButtonIconConverter, passing a brush as that converter's parameter. It then sizes the
 * icon and puts it in the first column, with a TextBlock in a second, auto-sized column. Null
 * comes back as null, any other non-enum value comes back unchanged, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Converters;
using ELBELIA.ConditionalActionPlugin.Properties;

namespace ELBELIA.ConditionalActionPlugin
{
    public class VariableToControlConverter : IValueConverter
    {
        /// <summary>
        /// Starts out null and is filled on the first read of ButtonConverter, after which the same
        /// instance is reused for every Convert call on this converter.
        /// </summary>
        private EnabledButtonIconConverter _buttonConverter;
        protected EnabledButtonIconConverter ButtonConverter
        {
            get
            {
                return _buttonConverter ??
                  (_buttonConverter = new EnabledButtonIconConverter());
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A value that is not a ConditionVariables is handed back as it is, so the binding
            // shows it unchanged.
            if (!(value is ConditionVariables))
            {
                return value;
            }

            var enumValue = (ConditionVariables)value;

            FrameworkElement frameworkElement;
            // Picks the icon and colour for each variable: ID1 to ID3 share the barcode icon and
            // IsFlush and CycleCount share the cycle icon. Any enum member missing here reaches
            // default and throws, so a new member needs a case in this switch and in the label
            // switch below.
            switch (enumValue)
            {
                case ConditionVariables.Weight:
                    frameworkElement = ButtonConverter.Convert(ButtonIcons.Weight,
                        targetType, Brushes.LimeGreen,
                        culture) as FrameworkElement;
                    break;
                case ConditionVariables.Moisture:
                    frameworkElement = ButtonConverter.Convert(ButtonIcons.Moisture,
                        targetType, Brushes.DeepSkyBlue,
                        culture) as FrameworkElement;
                    break;
                case ConditionVariables.TestWeight:
                    frameworkElement = ButtonConverter.Convert(ButtonIcons.TestWeight,
                        targetType, Brushes.DarkOrange,
                        culture) as FrameworkElement;
                    break;
                case ConditionVariables.ID1:
                case ConditionVariables.ID2:
                case ConditionVariables.ID3:
                    frameworkElement = ButtonConverter.Convert(ButtonIcons.Barcode,
                        targetType, Brushes.DimGray,
                        culture) as FrameworkElement;
                    break;
                case ConditionVariables.IsFlush:
                case ConditionVariables.CycleCount:
                    frameworkElement = ButtonConverter.Convert(ButtonIcons.Cycle,
                        targetType, Brushes.DimGray,
                        culture) as FrameworkElement;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The `as` casts yield null when the icon converter returns something other than a
            // FrameworkElement, and then the raw enum value is returned instead of a panel with no
            // icon.
            if (frameworkElement == null)
            {
                return value;
            }

            frameworkElement.Margin = new Thickness(2);
            frameworkElement.Height = 20;

            var panel = new Grid();
            panel.Margin = new Thickness(2);
            // The first column keeps the default star width and the icon sits in it by default.
            // The second column is Auto, so it is only as wide as its label text.
            panel.ColumnDefinitions.Add(new ColumnDefinition());
            panel.ColumnDefinitions.Add(new ColumnDefinition(){Width = new GridLength(0, GridUnitType.Auto)});
            panel.Children.Add(frameworkElement);
            

            var textBlock = new TextBlock();
            textBlock.Margin = new Thickness(4);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            // Labels come from localized resources, except ID1 to ID3, which show the enum name
            // itself, for example "ID2".
            switch (enumValue)
            {
                case ConditionVariables.Weight:
                    textBlock.Text = Resources.Weight;
                    
                    break;
                case ConditionVariables.Moisture:
                    textBlock.Text = Resources.Moisture;

                    break;
                case ConditionVariables.TestWeight:
                    textBlock.Text = Resources.Test_Weight;

                    break;
                case ConditionVariables.ID1:
                case ConditionVariables.ID2:
                case ConditionVariables.ID3:
                    textBlock.Text = enumValue.ToString();
                    break;
                case ConditionVariables.IsFlush:
                    textBlock.Text = Resources.Is_Flush_Cycle;

                    break;
                case ConditionVariables.CycleCount:
                    textBlock.Text = Resources.Cycle_Count;

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            panel.Children.Add(textBlock);
            // Moves the label into the Auto column. Without this it would overlap the icon in
            // column 0.
            Grid.SetColumn(textBlock, 1);

            return panel;
        }

        /// <summary>
        /// Converting back is not supported, so this converter only works in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
