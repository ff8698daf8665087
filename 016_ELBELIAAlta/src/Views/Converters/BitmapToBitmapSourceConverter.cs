/*
 * Turns a System.Drawing bitmap into a frozen WPF BitmapSource for bindings. Convert passes any
 * value that is not a Bitmap through unchanged. The public static method encodes the bitmap to PNG
 * in memory and then decodes it, either directly or through the application dispatcher when called
 * from another thread. Exceptions raised while encoding or decoding are caught and give null,
 * while a null bitmap throws.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ELBELIA.Alta.Views.Converters
{
    /// <summary>
    /// Converts a bitmap image into a bitmap source which is the format required by icons in WPF.
    /// </summary>
    [ValueConversion(typeof(Bitmap), typeof(BitmapSource))]
    public class BitmapToBitmapSourceConverter : IValueConverter
    {
        private static bool InvokeRequired => !System.Windows.Application.Current.Dispatcher.CheckAccess();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not Bitmap bitmap)
            {
                return value;
            }

            return CreateBitmapSourceFromBitmap(bitmap);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(Bitmap bitmap)
        {
            if (bitmap is null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            // Without a dispatcher there is no thread to marshal onto, so the method returns null.
            if (dispatcher is null)
            {
                return null;
            }

            try
            {
                using var stream = new MemoryStream();
                // The stream is rewound after saving so the decoder reads from the first byte.
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Seek(0, SeekOrigin.Begin);

                if (InvokeRequired)
                {
                    // Dispatcher.Invoke is synchronous, so the stream is still inside its using
                    // scope while the UI thread decodes it.
                    return (BitmapSource) dispatcher.Invoke(
                        new Func<Stream, BitmapSource>(CreateBitmapSourceFromBitmap), DispatcherPriority.Normal, stream);
                }

                return CreateBitmapSourceFromBitmap(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// OnLoad caching reads the whole stream during Create, so the stream can be disposed once
        /// this returns. Single throws unless exactly one frame was decoded, and the caller's catch
        /// turns that into null.
        /// </summary>
        private static BitmapSource CreateBitmapSourceFromBitmap(Stream stream)
        {
            var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var bitmapSource =
                new WriteableBitmap(decoder.Frames.Single());
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that created it.
            bitmapSource.Freeze();
            return bitmapSource;
        }
    }
}
