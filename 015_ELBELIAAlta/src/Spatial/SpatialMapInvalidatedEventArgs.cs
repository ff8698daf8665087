/*
 * Tells map listeners whether a redraw needs only plot text refreshed.
 */
using System;

namespace ELBELIA.Alta.Spatial
{
    public class SpatialMapInvalidatedEventArgs : EventArgs
    {
        public bool TextChangeOnly { get; set; }
    }
}
