/*
 * Turns a CycleInfo row into one styling value for the cycle data display. The binding's converter
 * parameter, taken modulo 100, picks the ConversionType; without a parameter the background brush
 * is returned. Most results depend on the row's Type (Plot, Cycle or SubSample) and on whether
 * there are two observers, in which case the observer's parity decides left or right placement.
 * MaxSubSampleCount and DisplayCycleNumber decide which corners are rounded and which edges get
 * padding. Values that are not CycleInfo pass through unchanged, and the conversion works one way
 * only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using GalaSoft.MvvmLight.Command;


using Mvvm.Overlay.Lightboxes;

using ELBELIA.Devices.HM800.Modules;

using Mvvm.Overlay;
using Mvvm.Overlay.Notification;
using ELBELIA.Alta.Properties;
using System.Windows.Controls;
using System.Windows.Data;
using ELBELIA.Alta.Views;

namespace ELBELIA.Devices.HM800
{
    public class CycleDataBrushConverter : IValueConverter
    {
        private Brush _greenBrush;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ToInt32 accepts a number or numeric string; for example, parameter "102" gives 2,
            // which is FontWeight. Remainders from 10 to 99 match no ConversionType and reach the
            // default case, which throws.
            var intValue = parameter == null ? ConversionType.Background : (ConversionType)(System.Convert.ToInt32(parameter) % 100);
            if (value is CycleInfo)
            {
                var p = (CycleInfo) value;
                switch (intValue)
                {
                    case ConversionType.Background:
                        // With exactly two observers, odd observer numbers get the dark brush and
                        // even ones the light brush; otherwise rows alternate by plot number, so
                        // PlotNumber 4 is dark and 5 is light.
                        if (p.TotalObservers == 2)
                        {
                            return p.Observer % 2 == 1  ? Brushes.DarkSlateGray : Brushes.LightSlateGray;
                        }

                        return p.PlotNumber % 2 == 0 ? Brushes.DarkSlateGray : Brushes.LightSlateGray;
                    case ConversionType.Border:
                        return Brushes.Black;
                    case ConversionType.FontWeight:
                        // Normal for sub-samples and for cycles with a single sub-sample; bold for
                        // plots and for cycles that have several sub-samples.
                        return p.Type == CycleInfo.CycleType.SubSample ? FontWeights.Normal : (p.Type == CycleInfo.CycleType.Cycle && p.MaxSubSampleCount == 1) ? FontWeights.Normal : FontWeights.Bold;
                    case ConversionType.Alignment:
                        switch (p.Type)
                        {
                            case CycleInfo.CycleType.Plot:
                            {
                                // Plots split left and right only when there are exactly two
                                // observers, while cycles and sub-samples split at two or more;
                                // odd observer numbers go left.
                                if (p.TotalObservers == 2)
                                {
                                    return p.Observer % 2 == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                                }

                                return HorizontalAlignment.Center;
                            }
                            case CycleInfo.CycleType.Cycle:
                            case CycleInfo.CycleType.SubSample:
                            default:
                            {
                                if (p.TotalObservers >= 2)
                                {
                                    return p.Observer % 2 == 1 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                                }

                                // With a single observer, sub-samples align right and cycles, or
                                // any other type, align left.
                                return p.Type == CycleInfo.CycleType.SubSample ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                            }
                        }
                    case ConversionType.Margin:
                        return p.TotalObservers == 2 ? new Thickness(2, 1, 2, 1) : new Thickness(1);
                    case ConversionType.BorderThickness:
                        // Cycles and sub-samples get no border; plots get a 2-unit bottom border
                        // unless they belong to an odd observer among two or more.
                        if (p.Type == CycleInfo.CycleType.Cycle)
                        {
                            return new Thickness(0);
                        }

                        if (p.Type == CycleInfo.CycleType.Plot)
                        {
                            if (p.TotalObservers >= 2 && p.Observer % 2 == 1)
                            {
                                return new Thickness(0);
                            }
                            return new Thickness(0, 0, 0, 2);
                        }
                        return new Thickness(0,0,0,0);
                    case ConversionType.CornerRadius:
                        // Rounding is 4 units: top corners on cycle "1" when MaxSubSampleCount is
                        // 1 and on sub-samples whose number contains ".1"; bottom corners on plots
                        // with MaxSubSampleCount 1 and on cycles with more sub-samples.
                        if (p.Type == CycleInfo.CycleType.Plot)
                        {
                            if (p.MaxSubSampleCount == 1)
                            {
                                return new CornerRadius(0, 0, 4, 4);
                            }
                            return new CornerRadius(0);
                        }

                        if (p.Type == CycleInfo.CycleType.Cycle)
                        {
                            
                            if (p.MaxSubSampleCount == 1)
                            {
                                return p.DisplayCycleNumber == "1"
                                    ? new CornerRadius(4, 4, 0, 0)
                                    : new CornerRadius(0);
                            }
                            return new CornerRadius(0, 0, 4, 4);
                        }

                        if (p.DisplayCycleNumber.Contains(".1"))
                        {
                            return new CornerRadius(4,4,0,0);
                        }
                        return new CornerRadius(0,0,0,0);
                    case ConversionType.Padding:
                        if (p.Type == CycleInfo.CycleType.Plot)
                        {
                            if (p.MaxSubSampleCount == 1)
                            {
                                // Observer 1 of two gets only 1 unit of bottom padding instead of
                                // 4.
                                if (p.TotalObservers == 2 && p.Observer == 1)
                                {
                                    return new Thickness(6, 0, 6, 1);
                                }

                                return new Thickness(6, 0, 6, 4);
                            }
                            return new Thickness(1, 0, 1, 2);
                        }

                        if (p.Type == CycleInfo.CycleType.Cycle)
                        {
                            
                            if (p.MaxSubSampleCount == 1)
                            {
                                // Only the first cycle of observer 0 or 1 gets the 6-unit top
                                // padding.
                                if (p.DisplayCycleNumber == "1" && p.Observer <= 1)
                                {
                                    return new Thickness(6, 6, 6, 0);
                                }
                                return new Thickness(6, 0, 6, 0);
                            }
                            return new Thickness(6, 0, 6, 6);
                        }

                        // "1.1" is tested before ".1" because any number containing "1.1" also
                        // contains ".1"; "1.1" gets top padding 6, "2.1" gets 1 and "2.3" gets 0.
                        if (p.DisplayCycleNumber.Contains("1.1"))
                        {
                            return new Thickness(6, 6, 6, 0);
                        }
                        if (p.DisplayCycleNumber.Contains(".1"))
                        {
                            return new Thickness(6,1,6,0);
                        }
                        return new Thickness(6,0,6,0);
                    case ConversionType.FontSize:
                        switch (p.Type)
                        {
                            case CycleInfo.CycleType.Plot:
                                return 24.0;
                            case CycleInfo.CycleType.Cycle:
                                return 22.0;
                            case CycleInfo.CycleType.SubSample:
                                return 18.0;
                            default:
                                // Only the three CycleType values have a font size; any other
                                // value throws.
                                throw new ArgumentOutOfRangeException();
                        }
                    case ConversionType.TwinGridWidth:
                    {
                        // A star width shows the second column when there are two or more
                        // observers; a zero-pixel width collapses it otherwise.
                        if (p.TotalObservers >= 2)
                        {
                            return new GridLength(1, GridUnitType.Star);
                        }
                        return new GridLength(0, GridUnitType.Pixel);
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way; any ConvertBack call throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Member order sets the integer each parameter remainder maps to: Background is 0 and
        /// TwinGridWidth is 9.
        /// </summary>
        public enum ConversionType
        {
            Background,
            Border,
            FontWeight,
            Alignment,
            Margin,
            BorderThickness,
            CornerRadius,
            Padding,
            FontSize,
            TwinGridWidth
        }
    }
}
