// Stands in for DorneBex.Mvvm.NoOpProgressNotifier of the maker's MVVM library: a notifier that shows nothing.
using System.Threading;

namespace DorneBex.Mvvm
{
    public sealed class NoOpProgressNotifier : IProgressNotifier
    {
        public CancellationToken CancellationToken => CancellationToken.None;

        public void UpdateProgress(Progress progress)
        {
        }

        public void UpdateStatus(string status)
        {
        }
    }
}
