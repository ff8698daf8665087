/*
 * Converts a CycleInfo row into one WPF layout value (brush, font weight, alignment, margin,
 * border thickness, corner radius, padding, font size or grid width), picked by the binding's
 * converter parameter. The parameter is read as an integer modulo 100 and cast to ConversionType,
 * and a null parameter means Background. Each result depends on the row's type (plot, cycle or
 * subsample), the observer count, which observer the row belongs to, the maximum subsample count
 * and the display cycle number text. Any value that is not a CycleInfo passes through unchanged,
 * and conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ELBELIA.Devices.HM800
{
    public class CycleDataBrushConverter : IValueConverter
    {
        /// <summary>
        /// Members take the values 0 to 9 in declaration order, and the parameter modulo 100
        /// selects one, so 3 and 103 both mean Alignment; a remainder from 10 to 99 or a negative
        /// one reaches the default branch and throws.
        /// </summary>
        public enum ConversionType
        {
            Background, Border, FontWeight, Alignment, Margin,
            BorderThickness, CornerRadius, Padding, FontSize, TwinGridWidth
        }

        private Brush _greenBrush;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 takes a boxed number or a numeric string, so a non-numeric string
            // parameter throws here, before the value's type is checked.
            var conversionType = parameter == null ? ConversionType.Background : (ConversionType)(System.Convert.ToInt32(parameter) % 100);

            if (value is CycleInfo)
            {
                var cycleInfo = (CycleInfo)value;
                switch (conversionType)
                {
                    // With exactly two observers, rows alternate shade by observer and the odd
                    // observer is dark; otherwise they alternate by plot, so plot 2 is dark and
                    // plot 3 is light.
                    case ConversionType.Background:
                        if (cycleInfo.TotalObservers == 2)
                            return cycleInfo.Observer % 2 == 1 ? Brushes.DarkSlateGray : Brushes.LightSlateGray;
                        else
                            return cycleInfo.PlotNumber % 2 == 0 ? Brushes.DarkSlateGray : Brushes.LightSlateGray;

                    case ConversionType.Border:
                        return Brushes.Black;

                    // Plots are always bold, subsamples never are, and a cycle is bold only when
                    // its MaxSubSampleCount is not 1.
                    case ConversionType.FontWeight:
                        return cycleInfo.Type == CycleInfo.CycleType.SubSample
                            ? FontWeights.Normal : cycleInfo.Type == CycleInfo.CycleType.Cycle && cycleInfo.MaxSubSampleCount == 1 ? FontWeights.Normal : FontWeights.Bold;

                    // Plot rows split left and right only with exactly two observers and are
                    // centered otherwise, while other rows split whenever there are two or more;
                    // with one observer a subsample is right-aligned and a cycle left-aligned.
                    case ConversionType.Alignment:
                        if (cycleInfo.Type == CycleInfo.CycleType.Plot)
                            return cycleInfo.TotalObservers == 2 ? cycleInfo.Observer % 2 == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Right : HorizontalAlignment.Center;
                        else if (cycleInfo.TotalObservers >= 2)
                            return cycleInfo.Observer % 2 == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                        else
                            return cycleInfo.Type == CycleInfo.CycleType.SubSample ? HorizontalAlignment.Right : HorizontalAlignment.Left;

                    case ConversionType.Margin:
                        return cycleInfo.TotalObservers == 2 ? new Thickness(2, 1, 2, 1) : new Thickness(1);

                    // Only plot rows can get the 2-unit bottom border; with observers 1 and 2,
                    // only observer 2's plot row is underlined.
                    case ConversionType.BorderThickness:
                        if (cycleInfo.Type == CycleInfo.CycleType.Cycle)
                            return new Thickness(0);

                        if (cycleInfo.Type == CycleInfo.CycleType.Plot)
                            return cycleInfo.TotalObservers >= 2 && cycleInfo.Observer % 2 == 1 ? new Thickness(0) : new Thickness(0, 0, 0, 2);
                        else
                        {
                            return new Thickness(0);
                        }

                    // With one subsample a plot rounds its bottom corners and cycle "1" its top;
                    // with more, a cycle rounds its bottom and a subsample whose number contains
                    // ".1" rounds its top.
                    case ConversionType.CornerRadius:
                        if (cycleInfo.Type == CycleInfo.CycleType.Plot)
                            return cycleInfo.MaxSubSampleCount == 1 ? new CornerRadius(0, 0, 4, 4) : new CornerRadius(0);
                        else if (cycleInfo.Type == CycleInfo.CycleType.Cycle)
                            return cycleInfo.MaxSubSampleCount == 1 ? cycleInfo.DisplayCycleNumber == "1" ? new CornerRadius(4, 4, 0, 0) : new CornerRadius(0) : new CornerRadius(0, 0, 4, 4);
                        else
                            return cycleInfo.DisplayCycleNumber.Contains(".1") ? new CornerRadius(4, 4, 0, 0) : new CornerRadius(0, 0, 0, 0);

                    // The "1.1" test must precede ".1" because any string containing "1.1" also
                    // contains ".1": "1.1" gets top padding 6, "2.1" gets 1 and "2.2" gets 0.
                    case ConversionType.Padding:
                        if (cycleInfo.Type == CycleInfo.CycleType.Plot)
                            return cycleInfo.MaxSubSampleCount == 1 ? cycleInfo.TotalObservers == 2 && cycleInfo.Observer == 1
                                ? new Thickness(6, 0, 6, 1) : new Thickness(6, 0, 6, 4) : new Thickness(1, 0, 1, 2);
                        else if (cycleInfo.Type == CycleInfo.CycleType.Cycle)
                            return cycleInfo.MaxSubSampleCount == 1 ? cycleInfo.DisplayCycleNumber == "1" && cycleInfo.Observer <= 1 ? new Thickness(6, 6, 6, 0) : new Thickness(6, 0, 6, 0) : new Thickness(6, 0, 6, 6);
                        else
                            return cycleInfo.DisplayCycleNumber.Contains("1.1") ? new Thickness(6, 6, 6, 0) : cycleInfo.DisplayCycleNumber.Contains(".1") ? new Thickness(6, 1, 6, 0) : new Thickness(6, 0, 6, 0);

                    case ConversionType.FontSize:
                        switch (cycleInfo.Type)
                        {
                            case CycleInfo.CycleType.Plot: return 24.0;
                            case CycleInfo.CycleType.Cycle: return 22.0;
                            case CycleInfo.CycleType.SubSample: return 18.0;
                            default: throw new ArgumentOutOfRangeException();
                        }

                    // Two or more observers get a star-sized column that shares the width;
                    // otherwise a zero-pixel width collapses it.
                    case ConversionType.TwinGridWidth:
                        return cycleInfo.TotalObservers >= 2 ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Only one-way bindings work; writing a value back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
