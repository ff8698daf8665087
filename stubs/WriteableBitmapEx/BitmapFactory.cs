// Stands in for BitmapFactory of the WriteableBitmapEx library: creates the bitmaps the drawing extensions work on.
namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>A blank (transparent) 96 dpi Pbgra32 bitmap of the given size; a size below 1 becomes 1.</summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            if (pixelWidth < 1) pixelWidth = 1;
            if (pixelHeight < 1) pixelHeight = 1;
            return new WriteableBitmap(pixelWidth, pixelHeight, 96.0, 96.0, PixelFormats.Pbgra32, null);
        }
    }
}
