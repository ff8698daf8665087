/*
 * Five colors as hex strings in #RRGGBB form.
 */
namespace ELBELIA.Devices.HM800
{
    public static class ColorConstants
    {
        public const string MaterialRed = "#f44336", MaterialGreen = "#4CAF50", MaterialAmber = "#FFC107", White = "#FFFFFF", Black = "#000000";
    }
}
