using AsyncAwaitBestPractices;

namespace ELBELIA.Alta.Managers;

/// <summary>
/// Raises an asynchronous event held by a <see cref="WeakEventManager"/> and awaits the work its handlers hand over.
/// </summary>
internal static class WeakEventManagerExtensions
{
    public static Task InvokeAsync<T>(this WeakEventManager eventManager, object sender, string eventName, T args) where T : AsyncEventArgs
    {
        eventManager.RaiseEvent(sender, args, eventName);
        return args.WhenHandled();
    }
}
