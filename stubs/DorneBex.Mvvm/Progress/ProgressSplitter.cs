// Stands in for DorneBex.Mvvm.ProgressSplitter of the maker's MVVM library: shares one notifier's progress among parts of a longer work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DorneBex.Mvvm
{
    public sealed class ProgressSplitter : IDisposable
    {
        private readonly IProgressNotifier _parent;
        private readonly List<Part> _parts = new();
        private readonly object _gate = new();
        private double _nextOffset;

        public ProgressSplitter(IProgressNotifier parent)
        {
            _parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        /// <summary>
        /// A notifier for the next part of the work, which takes the given share of the whole.
        /// </summary>
        public IProgressNotifier Split(double share)
        {
            lock (_gate)
            {
                var part = new Part(this, _nextOffset, share);
                _nextOffset += share;
                _parts.Add(part);
                return part;
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _parts.Clear();
            }
        }

        private void Report()
        {
            Progress total;
            lock (_gate)
            {
                if (_parts.Count == 0)
                {
                    return;
                }

                total = _parts.Any(p => p.Progress.IsIndeterminate)
                    ? Progress.Indeterminate
                    : Progress.FromRatio(_parts.Sum(p => p.Share * p.Progress.Ratio!.Value));
            }

            _parent.UpdateProgress(total);
        }

        private sealed class Part : IProgressNotifier
        {
            private readonly ProgressSplitter _owner;

            public Part(ProgressSplitter owner, double offset, double share)
            {
                _owner = owner;
                Offset = offset;
                Share = share;
            }

            public double Offset { get; }

            public double Share { get; }

            public Progress Progress { get; private set; } = Progress.FromRatio(0);

            public CancellationToken CancellationToken => _owner._parent.CancellationToken;

            public void UpdateProgress(Progress progress)
            {
                Progress = progress;
                _owner.Report();
            }

            public void UpdateStatus(string status) => _owner._parent.UpdateStatus(status);
        }
    }
}
