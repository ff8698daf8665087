/*
 * Serializable value type holding four integer edges; the constructor assigns them in left, top,
 * right, bottom order.
 */
using System;

namespace ELBELIA.Alta
{
    [Serializable]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
