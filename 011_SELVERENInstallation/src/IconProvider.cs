/*
 * Exposes the system shield icon as a WPF ImageSource, and each read builds a new bitmap from the
 * icon's handle.
 */
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;

namespace SELVEREN.Installation
{
    public static class IconProvider
    {
        public static ImageSource Shield => Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Shield.Handle,
            System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
    }
}
