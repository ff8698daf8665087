// Stands in for DorneBex.Core.ReactiveSchedulers of the maker's core library: the schedulers the program's reactive pipelines run on.
using System.Reactive.Concurrency;

namespace DorneBex.Core
{
    public static class ReactiveSchedulers
    {
        /// <summary>The scheduler Throttle timers run on: the thread pool, so a throttle never waits on the UI thread.</summary>
        public static IScheduler ThrottleScheduler { get; set; } = DefaultScheduler.Instance;
    }
}
