/*
 * Distinguishes the two classic script kinds, Top and Bottom.
 */
namespace ELBELIA.Devices.HM800
{
    public enum ClassicScriptType
    {
        Top,
        Bottom
    }
}
