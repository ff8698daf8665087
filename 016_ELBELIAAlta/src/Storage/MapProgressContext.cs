using DorneBex.Mvvm;

namespace ELBELIA.Alta.Storage;

/// <summary>
/// The progress notifier of the map work running in the current flow, if any, so map opens deep
/// inside it report to the same progress message.
/// </summary>
public static class MapProgressContext
{
    private static readonly AsyncLocal<IProgressNotifier?> Current = new();

    public static IProgressNotifier? GetProgressContext() => Current.Value;

    /// <summary>
    /// Sets the notifier for the flow until the returned scope is disposed.
    /// </summary>
    public static IDisposable SetProgressContext(IProgressNotifier? progressNotifier)
    {
        var previous = Current.Value;
        Current.Value = progressNotifier;
        return new Scope(() => Current.Value = previous);
    }

    private sealed class Scope(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }
}
