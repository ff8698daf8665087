/*
 * Maps a ButtonIcons value to a new vector image painted with a gradient foreground, for the
 * selected diagnostics button. Six icons map straight to their own images; any other value goes to
 * EnabledButtonIconConverter with the brush as parameter, and a Diagnostics image is returned if
 * that gives null.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ELBELIA.Alta.Views.VectorImages;
using Weight = global::ELBELIA.Alta.Views.VectorImages.Weight;
using Moisture = global::ELBELIA.Alta.Views.VectorImages.Moisture;
using LevelDetect = global::ELBELIA.Alta.Views.VectorImages.LevelDetect;

namespace ELBELIA.Alta.Views.Converters
{
    internal class DiagnosticsImageSelectedTypeConverter : IValueConverter
    {
        [Localizable(false)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing cast: a null or non-ButtonIcons value throws here.
            var type = (ButtonIcons)value;

            // A fresh brush per call, fading from AliceBlue at the top to White a third of the way
            // down.
            var selectedBrush = new LinearGradientBrush(Colors.AliceBlue, Colors.White, new Point(0, 0),
                new Point(0, 0.333));


            switch (type)
            {
                case ButtonIcons.Weight:
                    return new Weight() { Foreground = selectedBrush };
                case ButtonIcons.Test_Weight:
                    return new TestWeight() { Foreground = selectedBrush };
                case ButtonIcons.Moisture:
                    return new Moisture() { Foreground = selectedBrush };
                case ButtonIcons.Health:
                    return new Health() { Foreground = selectedBrush };
                case ButtonIcons.Level_Detect:
                    return new LevelDetect() { Foreground = selectedBrush };
                case ButtonIcons.Triggering:
                    return new VectorImages.Actuator() { Foreground = selectedBrush };
            }
            // The brush is passed as the converter parameter so the fallback image gets the same
            // foreground.
            var newValue = new EnabledButtonIconConverter().Convert(value, targetType, selectedBrush, culture);
            if (newValue != null)
            {
                return newValue;
            }

            return new VectorImages.Diagnostics() { Foreground = selectedBrush };

        }

        /// <summary>
        /// One-way only: returns an empty string instead of converting back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
