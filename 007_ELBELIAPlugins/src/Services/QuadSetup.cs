/*
 * Stores a quad layout as serializable fields: each pane's height, width and mode, the left and
 * right column widths, top and bottom row heights, and sidebar visibility. As a struct, a default
 * QuadSetup has every string null and SidebarVisible false.
 */
using System;
using ELBELIA.Plugins.Hosting;

namespace ELBELIA.Plugins.Services
{
    [Serializable]
    public struct QuadSetup
    {
        public string Quad1Height;
        public string Quad1Mode;
        public string Quad2Height;
        public string Quad2Mode;
        public string Quad3Height;
        public string Quad3Mode;
        public string Quad4Height;
        public string Quad4Mode;
        public string QuadLeftWidth;
        public string QuadRightWidth;
        public bool SidebarVisible;

        public string Quad1Width;
        public string Quad2Width;
        public string Quad3Width;
        public string Quad4Width;
        public string QuadTopHeight;
        public string QuadBottomHeight;
    }
}
