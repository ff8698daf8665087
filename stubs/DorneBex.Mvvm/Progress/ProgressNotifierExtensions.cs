// Stands in for the progress notifier helpers of the maker's MVVM library.
using System;
using System.Threading.Tasks;

namespace DorneBex.Mvvm
{
    public static class ProgressNotifierExtensions
    {
        public static void UpdateStatusWithEllipsis(this IProgressNotifier notifier, string status)
            => notifier.UpdateStatus(status.EndsWith("...", StringComparison.Ordinal) ? status : status + "...");

        public static async ValueTask TryDisposeAsync(this object? obj)
        {
            if (obj is IAsyncDisposable asyncDisposable) await asyncDisposable.DisposeAsync().ConfigureAwait(false);
            else if (obj is IDisposable disposable) disposable.Dispose();
        }
    }
}
