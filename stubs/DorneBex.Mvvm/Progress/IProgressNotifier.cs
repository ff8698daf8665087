// Stands in for DorneBex.Mvvm.IProgressNotifier of the maker's MVVM library: receives the progress and status of long work.
using System.Threading;

namespace DorneBex.Mvvm
{
    public interface IProgressNotifier
    {
        CancellationToken CancellationToken { get; }

        void UpdateProgress(Progress progress);

        void UpdateStatus(string status);
    }
}
