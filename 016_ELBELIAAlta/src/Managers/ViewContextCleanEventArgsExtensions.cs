using DorneBex.Mvvm;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Runs a handler's work for a view context clean-up; the hub raises the event without awaiting
/// handlers, so the work runs on its own.
/// </summary>
internal static class ViewContextCleanEventArgsExtensions
{
    public static Task HandleAsync(this ViewContextCleanEventArgs args, Func<Task> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        return handler();
    }
}
