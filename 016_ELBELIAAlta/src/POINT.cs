/*
 * Serializable value type holding an integer X and Y coordinate pair.
 */
using System;

namespace ELBELIA.Alta
{
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
