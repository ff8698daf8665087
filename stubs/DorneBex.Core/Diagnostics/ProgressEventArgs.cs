// Stands in for DorneBex.Core.Diagnostics.ProgressEventArgs of the maker's core library: progress of long work as done and total work.
using System;

namespace DorneBex.Core.Diagnostics
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long currentWork, long totalWork, string? status = null)
        {
            CurrentWork = currentWork;
            TotalWork = totalWork;
            Status = status;
        }

        public long CurrentWork { get; }

        public long TotalWork { get; }

        /// <summary>The fraction done, 0 to 1.</summary>
        public double ProgressPercent => TotalWork <= 0 ? 1d : Math.Min(1d, (double)CurrentWork / TotalWork);

        public string? Status { get; }
    }
}
