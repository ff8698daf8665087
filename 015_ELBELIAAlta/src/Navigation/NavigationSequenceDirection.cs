/*
 * Search direction for MoveToPosition; the sequential pattern gives the same result either way.
 */
namespace ELBELIA.Alta.Navigation
{
    public enum NavigationSequenceDirection
    {
        Forward,
        Backward
    }
}
