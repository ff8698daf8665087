// Stand-in for JS.Common.ProgressEventArgs: progress of a long piece of work, as done and total work.
using System;

namespace JS.Common
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long currentWork, long totalWork)
        {
            CurrentWork = currentWork;
            TotalWork = totalWork;
        }

        public long CurrentWork { get; }

        public long TotalWork { get; }

        /// <summary>
        /// 0 to 100; work with no total counts as done.
        /// </summary>
        public double ProgressPercent => TotalWork <= 0 ? 100.0 : CurrentWork * 100.0 / TotalWork;

        public string Status { get; set; }
    }
}
