/*
 * Outcome of an overlay. Aliases share values, so Ok, Positive, Do, PositiveAction and
 * OperationCompleted all equal OK.
 */
namespace Mvvm.Overlay
{
    public enum OverlayMessageResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Yes=6,
        No,
        ExplicitStateChange,
        Ok = OK,
        NoAction = None,
        PositiveAction = OK,
        Do = OK,
        OperationCompleted = OK,
        Canceled = Cancel,
        Positive = OK
    }
}
