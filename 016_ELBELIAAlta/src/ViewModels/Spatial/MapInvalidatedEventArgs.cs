/*
 * Event data carrying a single rectangle, set once in the constructor, for map invalidation
 * handlers.
 */
using System;
using System.Windows;

namespace ELBELIA.Alta.ViewModels.Spatial
{
    public class MapInvalidatedEventArgs : EventArgs
    {
        public MapInvalidatedEventArgs(Rect clip)
        {
            ClipRectangle = clip;
        }

        public Rect ClipRectangle { get; private set; }
    }
}
