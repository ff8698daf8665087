using System;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Colors used in this plugin.
    /// </summary>
    public static class ColorConstants
    {
        /// <summary>
        /// Material Red.
        /// </summary>
        public const String MaterialRed = "#f44336";

        /// <summary>
        /// Material Green.
        /// </summary>
        public const String MaterialGreen = "#4CAF50";

        /// <summary>
        /// Material Amber.
        /// </summary>
        public const String MaterialAmber = "#FFC107";

        /// <summary>
        /// White.
        /// </summary>
        public const String White = "#FFFFFF";

        /// <summary>
        /// Black.
        /// </summary>
        public const String Black = "#000000";
    }
}
