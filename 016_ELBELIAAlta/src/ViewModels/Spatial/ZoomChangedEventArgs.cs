/*
 * Settable event data about a zoom change. Nothing here keeps the flags consistent with the zoom
 * values.
 */
using System;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    public class ZoomChangedEventArgs : EventArgs
    {
        public double PreviousZoom { get; set; }

        public double CurrentZoom { get; set; }

        public bool ZoomingIn { get; set; }

        public bool ZoomingOut { get; set; }

        public bool FromExtent { get; set; }

        public bool ToExtent { get; set; }

        public double MaxZoom { get; set; }
    }
}
