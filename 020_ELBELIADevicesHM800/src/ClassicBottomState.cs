/*
 * Two waiting states for the classic bottom side: top or script.
 */
namespace ELBELIA.Devices.HM800
{
    public enum ClassicBottomState
    {
        WaitForTop,
        WaitingForScript,
    }
}
