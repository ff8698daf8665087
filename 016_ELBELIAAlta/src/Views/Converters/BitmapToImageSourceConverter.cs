using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorneBex.Wpf.Converters;

namespace ELBELIA.Alta.Views.Converters;

/// <summary>
/// Converts a bitmap image into a bitmap source which is the format required by icons in WPF.
/// </summary>
[ValueConversion(typeof(System.Drawing.Bitmap), typeof(ImageSource))]
public class BitmapToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return null;
        }

        // The cast throws InvalidCastException for any non-null value that is not a Bitmap.
        return Convert((System.Drawing.Bitmap) value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }

    public static ImageSource Convert(System.Drawing.Bitmap image)
    {
        if (image is null)
        {
            return null;
        }

        BitmapImage bitmapImage = new();
        bitmapImage.BeginInit();
        var ms = new MemoryStream();
        // The image is saved in its own RawFormat, or as PNG when that format is the in-memory bitmap
        // format. The stream stays referenced by StreamSource and
        // is not disposed here, since the image may read from it after EndInit.
        var format = image.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid
            ? System.Drawing.Imaging.ImageFormat.Png
            : image.RawFormat;
        image.Save(ms, format);
        // Rewind so the image reads from the start.
        ms.Seek(0, SeekOrigin.Begin);
        bitmapImage.StreamSource = ms;
        bitmapImage.EndInit();
        return bitmapImage;
    }
}
