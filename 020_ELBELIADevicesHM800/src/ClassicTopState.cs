/*
 * The four classic top states: start, waiting to open or close, and waiting for a script.
 */
namespace ELBELIA.Devices.HM800
{
    public enum ClassicTopState
    {
        Start,
        WaitToOpen,
        WaitToClose,
        WaitingForScript,
    }
}
