/*
 * Event data holding one NavPosition, which is fixed when the object is constructed.
 */
using System;

namespace ELBELIA.Alta.Navigation
{
    public class NavigatorMoveRequestEventArgs : EventArgs
    {
        public NavigatorMoveRequestEventArgs(NavPosition position)
        {
            NavPosition = position;
        }

        public NavPosition NavPosition { get; private set; }
    }
}
