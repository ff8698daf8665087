/*
 * Lists four named action kinds: script, actuation, delay and cycle.
 */
namespace ELBELIA.ConditionalActionPlugin
{
    public enum ConditionalActionType
    {
        RunScript,
        Actuate,
        Delay,
        Cycle
    }
}
